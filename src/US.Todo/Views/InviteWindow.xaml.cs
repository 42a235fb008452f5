/*
 * Dialog for inviting a user into a task group. It offers the group's available members by user
 * name and preselects the only one when exactly one exists. On OK it takes the combo box text, so
 * a name typed by hand works as well. A wait cursor shows while TaskGroupViewModel.Invite runs,
 * and the dialog closes with true once the invite succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using US.Todo.ViewModels;

namespace US.Todo.Views
{
    /// <summary>
    /// Interaction logic for InviteWindow.xaml
    /// </summary>
    public partial class InviteWindow: Window
    {
        TaskGroupViewModel vm;

        public AccountViewModel[] Members { get; private set; }

        public string[] MemberUserNames { get; private set; }
        public string Invitee { get; set; }

        public InviteWindow(TaskGroupViewModel vm)
        {
            this.vm = vm;
            Members = vm.GetAvailableMembers();
            // MemberUserNames runs parallel to Members, with index i in one matching index i in
            // the other.
            this.MemberUserNames = new string[Members.Length];
            for (int i = 0; i < Members.Length; i++)
                MemberUserNames[i] = Members[i].Account.UserName;
            if (this.MemberUserNames.Length == 1)
                Invitee = this.MemberUserNames[0];

            this.DataContext = this;
            InitializeComponent();
            cbxMembers.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the raw combo text, trimmed, so both a picked and a typed name are
                // accepted. An empty or blank entry is reported as "No username specified."
                string userName = cbxMembers.Text.Trim();
                if(string.IsNullOrEmpty(userName))
                    throw new Exception("No username specified.");

                Cursor = Cursors.Wait;
                vm.Invite(userName);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
            // The arrow cursor comes back whether the invite succeeded or failed, because this
            // runs after the try/catch.
            Cursor = Cursors.Arrow;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
