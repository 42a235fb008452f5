using System;
using US.OpenServer.Client.Protocols.DatabaseAuth;
using US.Todo.Shared;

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

		}
	}
}
