/*
 * Wraps a task group invitation for display and loads the invitor's account image on demand;
 * ImageSource is null until LoadImage completes, after which a change notification is raised so
 * bound views refresh.
 */
using System;
using US.OpenServer.Protocols.DatabaseAuth;

namespace US.Todo.ViewModels
{
	public class TaskGroupInvitationViewModel : BaseViewModel
	{
		public TaskGroupInvitation Invitation { get; private set; }
		public System.Windows.Media.Imaging.BitmapSource ImageSource { get; private set; }

		public TaskGroupInvitationViewModel(MyController controller, TaskGroupInvitation invitation)
			: base(controller)
		{
			Invitation = invitation;
		}

		public async void LoadImage()
		{
			this.ImageSource = await Controller.GetAccountImage(Invitation.InvitorId, Invitation.InvitorImageFileName);
			OnPropertyChanged("ImageSource");

		}
	}
}
