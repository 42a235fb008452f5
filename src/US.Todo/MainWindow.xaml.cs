using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using US.Todo.Views;
using US.Todo.ViewModels;

namespace US.Todo
{
    public partial class MainWindow : WindowBase, System.Windows.Interop.IWin32Window
    {
        #region Fields.

        #region Error Messages.

        private const string ERROR_NO_TASK_SELECTED = "Please select a todo item.";
        private const string ERROR_NO_TAB_SELECTED = "Please select a list.";
        /// <summary>
        /// The {0} placeholders in these messages receive the selected BaseTaskGroupViewModel
        /// through string.Format, so its ToString text names the view in the message.
        /// </summary>
        private const string ERROR_TASK_VIEW_DELETE = "The '{0}' view can't be removed.";
        private const string ERROR_TASK_VIEW_EDIT = "The '{0}' view can't be modified.";
        private const string ERROR_TASK_VIEW_ADD = "Todo items can't be added directly to the '{0}' view.";
        private const string ERROR_TASK_VIEW_INVITE = "Users can't be invited to the '{0}' view.";

        #endregion

        #region Variables.

        //Account controller (that is, the MVC 'C'):
        MyController controller = null;
        /// <summary>
        /// Last user name read from or written to the "UserName" setting; it is null after a user
        /// switch until the next login succeeds.
        /// </summary>
        string userName;

        #endregion

        #endregion


        #region Constructor.
        //Class constructor:
        public MainWindow()
        {
            //Create the controler.
            controller = new MyController();

            //Set the view model for the data context.
            DataContext = controller;

            //Initialize the various UI elements.
            InitializeComponent();

            LoadWindowState();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Builds a new WindowInteropHelper on every read, so the value follows the window's native
        /// handle; it is IntPtr.Zero until that handle has been created.
        /// </summary>
        public IntPtr Handle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        #endregion

        #region Window event handlers.
        //Window loaded:  Validate the user by logging in and load the tasks.
        protected void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Login runs only if the update check returns normally; if the check throws, the error
            // is shown and the window stays open with no one logged in.
            try
            {
                //Check for update:
                controller.CheckForUpdate(false);

                //Log in and at that point the auth token will be available.
                //After this call the auth token will be passed in 
                //all subsequent requests to the service:
                Login();
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        //Window closing:  Tear down the connection:
        protected override void Window_Closing(object sender, CancelEventArgs e)
        {
            // The base handler runs first, so its closing work happens even if closing the
            // controller fails below.
            base.Window_Closing(sender, e);

            // Errors here are swallowed so a failing disconnect never blocks closing; if Close
            // throws, though, SaveUserName is skipped and the name is not written again.
            try
            {
                //Close the connection:
                controller.Close();

                SaveUserName();
            }
            catch (Exception) { }
        }

        //Switch users
        private void SwitchUsers(object sender, RoutedEventArgs e)
        {
            // Passing true makes Login ignore the saved name, so the dialog opens empty;
            // cancelling it closes this window.
            try
            {
                //Close the current connection:
                controller.Close();

                //Reprompt the user to log in:
                Login(true);
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        // Account properties:
        private void AccountProperties(object sender, RoutedEventArgs e)
        {
            try
            {
                // Dialogs are modal and owned by this window, so the main window is blocked until
                // they close.
                AccountWindow dlg = new AccountWindow(controller.AccountViewModel);
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ex.Show();
            }

            // The cursor is reset to the arrow after the dialog, whether it succeeded or threw.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        //About:
        private void About(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                AboutWindow dlg = new AboutWindow();
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        //Check for update:
        private void CheckForUpdate(object sender, RoutedEventArgs e)
        {
            try
            {
                // The update check is called with true here and with false at window load.
                controller.CheckForUpdate(true);
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        //Contents:
        private void Contents(object sender, System.Windows.RoutedEventArgs e)
        {
            new NotImplementedException().Show();
        }

        //Options:
        private void Options(object sender, RoutedEventArgs e)
        {
            try
            {
                DisplayOptions();
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        //Exit:
        private void Exit(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                controller.Close();
                // Shutdown is reached only if controller.Close returns normally; if Close throws,
                // the error is shown and the application keeps running.
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        //Selection changed:
        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        // View messages:
        private void ViewMessages(object sender, RoutedEventArgs e)
        {
            try
            {
                var messages = controller.GetAccountMessages();

                // A null array and an empty one are treated alike; the thrown exception goes to
                // the catch below, so the user sees it as an ordinary message.
                if (messages == null || messages.Length == 0)
                {
                    throw new Exception("You don't have any messages.");
                }

                DisplayMessages(messages);
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        #region Task Groups.

        //Add task group:
        private void AddTaskGroup(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                DisplayTaskGroupAdd();
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        //Edit task group:
        private void EditTaskGroup(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                //Get the current task group (task tab):
                BaseTaskGroupViewModel bvm = GetSelectedBaseTaskGroupViewModel();

                // The base view model is fetched first so that, with no tab selected, the call
                // above throws ERROR_NO_TAB_SELECTED; if a tab is selected but is not a
                // TaskGroupViewModel, vm is null and the edit error names that view.
                TaskGroupViewModel vm = GetSelectedTaskGroupViewModel();

                if (vm == null)
                {
                    throw new Exception(string.Format(ERROR_TASK_VIEW_EDIT, bvm));
                }

                DisplayTaskGroupProperties(vm);
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        //Delete task group:
        private void DeleteTaskGroup(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                BaseTaskGroupViewModel bvm = GetSelectedBaseTaskGroupViewModel();
                TaskGroupViewModel vm = GetSelectedTaskGroupViewModel();

                if (vm == null)
                {
                    // Same two checks as EditTaskGroup: no selection gives the no-list error, a
                    // non-editable view gives this delete error.
                    throw new Exception(string.Format(ERROR_TASK_VIEW_DELETE, bvm));
                }

                // The list is deleted only on Yes; any other answer leaves it untouched.
                if (MessageBoxExtensions.AskQuestion(string.Format("Are you sure you want to delete the '{0}' list?", vm)) == MessageBoxResult.Yes)
                {
                    vm.Delete();
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        #endregion

        #region Invite
        //Invite users to a list:
        private void Invite(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                BaseTaskGroupViewModel bvm = GetSelectedBaseTaskGroupViewModel();
                TaskGroupViewModel vm = GetSelectedTaskGroupViewModel();

                if (vm == null)
                {
                    // Users can be invited only to a TaskGroupViewModel; other views are refused
                    // with this message.
                    throw new Exception(string.Format(ERROR_TASK_VIEW_INVITE, bvm));
                }

                InviteWindow dlg = new InviteWindow(vm);
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        #endregion

        #region View Invitations

        //Invitations:
        private void ViewInvitations(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                var invitations = controller.GetInvitations();

                // As with messages, null and empty both mean nothing to show and are reported
                // through the catch.
                if (invitations == null || invitations.Length == 0)
                {
                    throw new Exception("You don't have any pending invitations.");
                }

                DisplayInvitiations(invitations);
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        #endregion

        #endregion

        #region Methods.

        //Save and Load the user name:
        private void SaveUserName()
        {
            // Writes whatever userName holds, including null after a cancelled user switch.
            SaveSetting("UserName", userName);
        }

        //Login:
        void Login(bool clearUserName = false)
        {
            //Load the user name from the properties.
            userName = clearUserName ? null : LoadSetting("UserName");

            //Bring up the log in dialog:
            LoginWindow dlg = new LoginWindow(controller, userName);
            // The dialog is modal, so the code below runs only after it has closed.
            dlg.Owner = this;
            dlg.ShowDialog();

            // DialogResult is null when the dialog closes without setting it; both null and false
            // count as a cancelled login, so this window is closed and nothing else is loaded.
            if (dlg.DialogResult == null || !(dlg.DialogResult.Value))
            {
                this.Close();
                return;
            }

            // The name is taken from the logged-in account, not from the value the dialog started
            // with, so a name typed into the dialog is the one saved.
            userName = controller.AccountViewModel.Account.UserName;
            SaveUserName();

            //Get any pendng invitations:
            TaskGroupInvitation[] invitations = controller.GetInvitations();

            // Once logged in, pending invitations and then account messages are each shown only
            // when there is at least one; unlike the menu commands, empty results raise no
            // message.
            if (invitations != null && invitations.Length > 0)
            {
                DisplayInvitiations(invitations);
            }

            AccountMessage[] messages = controller.GetAccountMessages();

            if (messages != null && messages.Length > 0)
            {
                DisplayMessages(messages);
            }
        }

        /// <summary>
        /// Retrieve the current taks tab of a given task group.
        /// </summary>
        /// <returns>Task tab</returns>
        BaseTaskGroupViewModel GetSelectedBaseTaskGroupViewModel()
        {
            // The as-cast yields null both when nothing is selected and when the item is some
            // other type; both cases end in the no-list error.
            BaseTaskGroupViewModel vm = tab.SelectedItem as BaseTaskGroupViewModel;

            if (vm == null)
            {
                throw new Exception(ERROR_NO_TAB_SELECTED);
            }

            return vm;
        }

        /// <summary>
        /// Get the selected view model (If there is one.)
        /// </summary>
        /// <returns>The task group or NULL.</returns>
        TaskGroupViewModel GetSelectedTaskGroupViewModel()
        {
            // Returns null rather than throwing for built-in views or when nothing is selected;
            // callers check for null themselves.
            return tab.SelectedItem as TaskGroupViewModel;
        }

        void DisplayMessages(AccountMessage[] messages)
        {
            // The messages window gets the controller along with the fetched array.
            AccountMessagesWindow dlg = new AccountMessagesWindow(controller, messages);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        void DisplayInvitiations(TaskGroupInvitation[] invitations)
        {
            // Invitations already fetched by the caller are passed in together with the
            // controller.
            InvitationsWindows dlg = new InvitationsWindows(controller, invitations);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        //Add task group:
        void DisplayTaskGroupAdd()
        {
            // Only the controller is passed; the selected tab plays no part in adding a list.
            AddTaskGroupWindow dlg = new AddTaskGroupWindow(controller);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        //Display task properties:
        void DisplayTaskProperties(TaskViewModel vm)
        {
            TaskPropertiesWindow dlg = new TaskPropertiesWindow(vm);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        void DisplayTaskGroupProperties(TaskGroupViewModel vm)
        {
            // Receives the selected TaskGroupViewModel, which EditTaskGroup has already checked is
            // not null.
            TaskGroupPropertiesWindow dlg = new TaskGroupPropertiesWindow(vm);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        //Display options:
        void DisplayOptions()
        {
            // Options are shown modally over this window, with the controller passed in.
            OptionsWindow dlg = new OptionsWindow(controller);
            dlg.Owner = this;
            dlg.ShowDialog();
        }


        #endregion
    }
}
