/*
 * Login dialog that binds the user name and password to a small model and runs the login through
 * the controller inside a progress dialog. The window closes with a true result only when the
 * login succeeds. Any failure inside the progress dialog is captured and checked afterwards. An
 * unverified-email error offers to resend the verification mail; other errors are already shown in
 * the progress dialog and leave the window open. The window also sends forgotten login details and
 * opens the account-creation window.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using US.OpenServer.Protocols.DatabaseAuth;
using US.Todo.Controls;

namespace US.Todo.Views
{
	public partial class LoginWindow : Window
	{
		public class MyModel
		{
			public string UserName { get; set; }
			public string Password { get; set; }
		}

		private MyController controller;
		private MyModel vm;

		public LoginWindow( MyController controller, string userName )
		{
			InitializeComponent();
			this.controller = controller;
			vm = new MyModel() { UserName = userName };
			DataContext = vm;

			// A supplied user name leaves only the password to type, so focus goes to the password
			// box.
			if( String.IsNullOrEmpty( userName ) )
			{
			  txtUserName.Focus();
			}
			else
			{
				txtPassword.Focus();
			}
		}

		private void Login( object sender, RoutedEventArgs e )
		{
			// Declared outside the try so that the unverified-email handler can resend to the same
			// user.
			string userName = null;
			try
			{
				// Pushes the current control values into the model now, so validation errors are
				// known before anything is sent.
				txtUserName.GetBindingExpression( TextBox.TextProperty ).UpdateSource();
				txtPassword.GetBindingExpression( PasswordBoxAssistant.BoundPassword ).UpdateSource();

				if( Validation.GetHasError( txtUserName ) || Validation.GetHasError( txtPassword ) ) return;
				userName = vm.UserName.Trim();

				string password = vm.Password;
				// The password moves to a local and is cleared from the model before the
				// long-running login starts.
				vm.Password = null;
				Exception exception = null;

				Controls.ProgressDialogEx.ProgressDialog.Execute( this, "Connecting...", () =>
				{
					try
					{
						controller.Login( userName, password );
						Controls.ProgressDialogEx.ProgressDialog.Current.Report( "Connected" );
						Thread.Sleep( 1000 );
					}
					catch( Exception ex )
					{
						Controls.ProgressDialogEx.ProgressDialog.Current.Report( ex.Message );
						// Stored rather than thrown because the lambda runs inside the progress
						// dialog; the pauses keep the status text on screen long enough to read.
						exception = ex;
						Thread.Sleep( 2000 );
					}
				}, Controls.ProgressDialogEx.ProgressDialogSettings.WithSubLabel );

				password = null;
				// Rethrown so the handler below can check the auth error code. Any other failure
				// was already reported in the progress dialog.
				if( exception is DatabaseAuthProtocolException ) throw exception;

				if( exception == null )
				{
					DialogResult = true;
				}
			}
			catch( DatabaseAuthProtocolException ex )
			{
				if( ex.ErrorCode == DatabaseAuthProtocolCommands.ResponseEmailUnverified )
				{
					string message = String.Format( "{0}\r\n\r\nClick Yes to resend your email verification.",
						"Your email address is pending verification.  Please check your email for instructions.  Once verified, please try again." );
					if( MessageBoxResult.Yes == message.AskQuestion() )
					{
						try
						{
							controller.SendVerificationEmail( userName );
						}
						catch( Exception ex1 )
						{
							ex1.Show();
						}
					}
				}
			}
			catch( Exception ex )
			{
				ex.Show();
			}
			Cursor = Cursors.Arrow;
		}

		private void SendLoginInfo( object sender, RoutedEventArgs e )
		{
			try
			{
				txtUserName.GetBindingExpression( TextBox.TextProperty ).UpdateSource();
				// Thrown so that the shared catch shows this message.
				if( Validation.GetHasError( txtUserName ) ) throw new Exception( "Enter your user name." );

				string userName = vm.UserName.Trim();
				Cursor = Cursors.Wait;
				controller.SendLoginInfo( userName );
				String.Format( "Your login information has been sent to the email address of '{0}'.", userName ).Show();
			}
			catch( Exception ex )
			{
				ex.Show();
			}
			Cursor = Cursors.Arrow;
		}

		private void CreateNewAccount( object sender, RoutedEventArgs e )
		{
			try
			{
				Cursor = Cursors.Wait;
				CreateNewAccountWindow window = new CreateNewAccountWindow( controller );
				window.Owner = this;
				window.ShowDialog();
			}
			catch( Exception ex )
			{
				ex.Show();
			}
			Cursor = Cursors.Arrow;
		}

		private void btnCancel_Click( object sender, RoutedEventArgs e )
		{
			DialogResult = false;
		}
	}
}
