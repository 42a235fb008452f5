/*
 * Wraps an account message for display, exposing it with its created and updated dates as short
 * strings; the sender's image stays null until LoadImage fetches it through the controller and
 * raises the change notification, and Delete hands the message to the controller.
 */
using System;



using System.Windows.Media.Imaging;

namespace US.Todo.ViewModels
{
	public class AccountMessageViewModel : BaseViewModel
	{
		private AccountMessage message;
		public BitmapSource ImageSource { get; private set; }

		public AccountMessageViewModel(MyController controller, AccountMessage message)
			: base(controller)
		{
			this.message = message;
		}

		public AccountMessage Message
		{
			get { return this.message; }
		}

		public string DateCreatedString
		{
			get {  return message.DateCreated.ToShortString(); }
		}

		public string DateUpdatedString
		{
			get { return message.DateUpdated.ToShortString(); }
		}


		public async void LoadImage()
		{
			this.ImageSource = await Controller.GetAccountImage(message.FromAccountId, message.FromImageFileName);
			OnPropertyChanged("ImageSource");
		}

		public void Delete()
		{
			Controller.Delete(message);
		}

	}
}
