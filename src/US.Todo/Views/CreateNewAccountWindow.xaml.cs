/*
 * Dialog for registering a new account through the controller. On load it opens the account
 * manager and makes a first identicon. If that fails, it closes the controller and rethrows. The
 * user may make a new identicon or choose an image file instead. OK forces the field bindings to
 * update, stops on validation errors or mismatched passwords, and copies the view model. It then
 * runs controller.AddAccount inside a progress dialog and closes with true only when that call did
 * not throw. Cancel closes the controller before returning false.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using US.Todo.Controls.ProgressDialogEx;
using US.Todo.ViewModels;

namespace US.Todo.Views
{
    public partial class CreateNewAccountWindow : Window
    {
        private MyController controller;
        public AccountViewModel VM { get; set; }
        public string PasswordConfirm { get; set; }

        public CreateNewAccountWindow(MyController controller)
        {
            InitializeComponent();
            this.controller = controller;

            // The view model shares the same controller as the window. DataContext is the window
            // itself, so the XAML binds through VM and PasswordConfirm.
            VM = new AccountViewModel(this.controller);
            DataContext = this;

            txtUserName.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            controller.OpenAccountManager();

            try
            {
                VM.GenerateIdenticon();
            }
            catch (Exception)
            {
                controller.Close();
                // The controller opened above is closed before the exception goes on, so a failed
                // start does not leave the account manager open.
                throw;
            }
        }
        private void GenerateIdenticon(object sender, RoutedEventArgs e)
        {
            try
            {
                VM.GenerateIdenticon();
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
        }

        private void Browse(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "Image Files (*.png, *.jpg, *.gif, *.bmp, *.ico, *.tiff, *.wmp)|*.png;*.jpg;*.gif;*.bmp;*.ico;*.tiff;*.wmp";
                if (dlg.ShowDialog() == true)
                {
                    var file = new FileInfo(dlg.FileName);
                    // Only the bare file name, without its folder, goes into the account. The
                    // image bytes are read and decoded separately into VM.Image.
                    VM.Account.ImageFileName = file.Name;
                    VM.Image = BitmapHelper.ByteArrayToBitmapImage(File.ReadAllBytes(dlg.FileName));
                }
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each field's current value is pushed into its source now, so validation runs on
                // fields the user never edited before the error checks below.
                txtUserName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                txtPassword.GetBindingExpression(US.Todo.Controls.PasswordBoxAssistant.BoundPassword).UpdateSource();
                txtPasswordConfirm.GetBindingExpression(US.Todo.Controls.PasswordBoxAssistant.BoundPassword).UpdateSource();
                txtEmail.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                if (Validation.GetHasError(txtUserName) ||
                     Validation.GetHasError(txtPassword) ||
                     Validation.GetHasError(txtPasswordConfirm) ||
                     Validation.GetHasError(txtEmail))
                    return;
                if (string.Compare(txtPassword.Password, txtPasswordConfirm.Password) != 0)
                {
                    // The confirm field is emptied before the mismatch is reported by the outer
                    // catch, so the user must type it again.
                    this.PasswordConfirm = string.Empty;
                    throw new Exception("The passwords do not match.");
                }

                // The account is added from a copy of VM, not from VM itself.
                var tmpVM = new AccountViewModel(VM);

                Exception exception = null;
                // Errors in the work are caught inside the delegate, so the progress dialog can
                // show the message as its sub-label. The error is kept in the captured exception
                // variable and checked once Execute returns. The pauses keep the outcome readable:
                // 1 second after success, 2 seconds after failure.
                US.Todo.Controls.ProgressDialogEx.ProgressDialog.Execute(this, "Creating...", () =>
                {
                    try
                    {
                        controller.AddAccount(tmpVM);
                        US.Todo.Controls.ProgressDialogEx.ProgressDialog.Current.Report("Account created");
                        Thread.Sleep(1000);
                    }
                    catch (Exception ex)
                    {
                        US.Todo.Controls.ProgressDialogEx.ProgressDialog.Current.Report(ex.Message);
                        exception = ex;
                        Thread.Sleep(2000);
                    }
                }, ProgressDialogSettings.WithSubLabel);

                // After a failure no result is set, so the user can correct the form and try
                // again.
                if (exception == null)
                {
                    MessageBoxExtensions.Show(
                         $"A verification email has been sent to '{VM.Account.Email}'.  Please check your email and complete the verification process.  Once verified you may continue.");
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                controller.Close();
                DialogResult = false;
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
        }
    }
}
