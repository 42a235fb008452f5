using System.ComponentModel;
using US.OpenServer;
using US.Todo.Views;

namespace US.Todo.ViewModels
{
    /// <summary>
    /// The base class for all view models.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the BaseViewModel class.
        /// </summary>
        protected BaseViewModel(MyController controller)
        {
            // The controller is set once here and cannot be replaced afterwards.
            Controller = controller;
        }

        /// <summary>
        /// Gets the Controller property.
        /// </summary>
        public MyController Controller { get; private set; }

        #region INotifyPropertyChanged Implementations
        /// <summary>
        /// Notifies the UI that a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the UI that a property has changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null while nothing is subscribed, so it is checked before it is
            // raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
