/*
 * Account edit dialog bound to a new AccountViewModel built from the one passed in. The user can
 * pick an image file or generate an identicon. On OK it validates the user name and e-mail, plus
 * both password boxes when a password was entered, then sends the account and the image bytes to
 * the controller. DialogResult is true only when the account was dirty and was sent.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using US.Todo.Controls;
using US.Todo.ViewModels;

namespace US.Todo.Views
{
  public partial class AccountWindow : Window
  {
    private MyController controller;
    
    public AccountViewModel VM { get; set; }
    public string PasswordConfirm { get; set; }

    public AccountWindow(AccountViewModel vm)
    {
      InitializeComponent();
      controller = vm.Controller;
      // Bindings target this new view model rather than vm.
      VM = new AccountViewModel(vm);
      // Sound theme names are downloaded only while the controller has none, so opening the dialog
      // again does not fetch them again.
      if (vm.Controller.SoundThemeNames == null)
        vm.Controller.DownloadSoundThemeNames();
      DataContext = this;
    }

    private void GenerateIdenticon(object sender, RoutedEventArgs e)
    {
      try
      {
        VM.GenerateIdenticon();
      }
      catch (Exception ex)
      {
        ex.Show();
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
          FileInfo file = new FileInfo(dlg.FileName);
          // Only the file name, not its path, goes on the account. The bytes are decoded into
          // VM.Image, which btnOK_Click turns back into bytes for SetAsync.
          VM.Account.ImageFileName = file.Name;
          VM.Account.DateImageFileCreated = DateTime.Now;
          VM.Image = BitmapHelper.ByteArrayToBitmapImage(File.ReadAllBytes(dlg.FileName));
        }
      }
      catch (Exception ex)
      {
        ex.Show();
      }
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Bindings are pushed explicitly before the Validation state is read, so the rules run on
        // the current text.
        txtUserName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        txtEmail.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        if (Validation.GetHasError(txtUserName) || Validation.GetHasError(txtEmail))
          return;
        // Password boxes are checked only when a password is set. An empty password skips both
        // their validation and the confirm match.
        if (!string.IsNullOrEmpty(VM.Account.Password))
        {
          txtPassword.GetBindingExpression(PasswordBoxAssistant.BoundPassword).UpdateSource();
          txtPasswordConfirm.GetBindingExpression(PasswordBoxAssistant.BoundPassword).UpdateSource();
          if (Validation.GetHasError(txtPassword) || Validation.GetHasError(txtPasswordConfirm))
            return;
          // Any difference, including case, counts as a mismatch. The confirm field is cleared,
          // and the thrown message goes to ex.Show while the dialog stays open.
          if (string.Compare(VM.Account.Password, PasswordConfirm) != 0)
          {
            PasswordConfirm = string.Empty;
            throw new Exception("The passwords do not match.");
          }
        }

        // An unchanged account closes with false, and nothing is sent.
        if (VM.Account.IsDirty)
        {
          VM.Controller.SetAsync(VM.Account, BitmapHelper.BitmapSourceToByteArray(VM.Image));
          DialogResult = true;
        }
        else
        {
          DialogResult = false;
        }
      }
      catch (Exception ex)
      {
        ex.Show();
      }
      Cursor = Cursors.Arrow;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

  }
}
