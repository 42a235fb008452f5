using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using US.OpenServer;
using System.Drawing;
using US.Todo.Views;

namespace US.Todo.ViewModels
{
    /// <summary>
    /// Represents a account within the ListView class.
    /// </summary>
    public class AccountViewModel : BaseViewModel
    {
        private BitmapSource image;

        /// <summary>
        /// Initializes a new instance of the AccountViewModel class.
        /// </summary>
        public AccountViewModel(MyController controller) : base(controller)
        {
            Account = new TodoAccount();
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        public AccountViewModel(MyController controller, TodoAccount account) : base(controller)
        {
            Account = account;
            // Only this constructor subscribes to the account, so only these instances reload
            // their image when the account's image fields change.
            Account.PropertyChanged += Account_PropertyChanged;            
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        public AccountViewModel(AccountViewModel vm) : base(vm.Controller)
        {
            Account = new TodoAccount(vm.Account);
            // The account is copied, but the image object is shared with the source view model.
            image = vm.Image;
        }

        /// <summary>
        /// Generates a default avatar and assigns it to this user.
        /// </summary>
        public async void GenerateIdenticon()
        {
            Account.ImageFileName = "profile.png";
            Account.DateImageFileCreated = DateTime.Now;
            
            this.Image = await Controller.GenerateIdenticon();
        }

        /// <summary>
        /// Loads the account image.
        /// </summary>
        public async void LoadImage()
        {
            this.Image = await Controller.GetAccountImage(Account.Id, Account.ImageFileName, Account.DateImageFileCreated);
        }

        /// <summary>
        /// Updates the image when the user profile changes.
        /// </summary>
        private async void Account_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This handler is async void and has no caller to see its exceptions, so any failure
            // is shown to the user here.
            try
            {
                // The image is reloaded only when its file name or creation date changes, because
                // both are passed to GetAccountImage.
                if (e.PropertyName == "ImageFileName" || e.PropertyName == "DateImageFileCreated")
                    this.Image = await Controller.GetAccountImage(Account.Id, Account.ImageFileName, Account.DateImageFileCreated);
            }            
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
        }

        #region Properties

        public TodoAccount Account { get; private set; }

        /// <summary>
        /// Time last played
        /// </summary>
        public Dictionary<SoundTypes, DateTime> Sounds { get; set; }

        #region Image
        /// <summary>
        /// Gets/Sets the Image property.
        /// </summary>
        public BitmapSource Image
        {
            get
            {
                return image;
            }

            set
            {
                // Assigning the same reference raises no notification.
                if (image != value)
                {
                    image = value;
                    OnPropertyChanged("Image");
                }
            }
        }
        #endregion

        #endregion

        #region Overrides
        public override string ToString()
        {
            return Account.UserName;
        }
        #endregion
    }
}
