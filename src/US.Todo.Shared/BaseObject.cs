/*
 * Common base for the shared data types: a dirty flag that subclasses set, a change-notification
 * helper for data binding, and abstract binary read and write methods.
 */
using System.ComponentModel;
using System.IO;
using US.CloudServer;

namespace US.Todo
{
	public abstract class BaseObject : ISerializable, INotifyPropertyChanged
    {
		#region Property changed
		protected bool isDirty;
		public bool IsDirty { get { return isDirty; } }

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		public abstract void SerializeIn(BinaryReader br);
		public abstract void SerializeOut(BinaryWriter bw);
	}
}
