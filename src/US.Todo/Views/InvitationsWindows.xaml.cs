/*
 * Lists pending task-group invitations and lets the user accept or decline each one. Every
 * invitation is wrapped in a view model sharing the controller, and the images load once the
 * window has loaded. A reply goes to the controller, the invitation is taken off the list, and the
 * window closes when no invitations remain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using US.Todo.ViewModels;

namespace US.Todo.Views
{
    /// <summary>
    /// Interaction logic for InvitationsWindow.xaml
    /// </summary>
    public partial class InvitationsWindows : Window
    {
        MyController controller;
        public ObservableCollection<TaskGroupInvitationViewModel> Invitations { get; set; }

        public InvitationsWindows(MyController controller, TaskGroupInvitation[] invitations)
        {
            this.controller = controller;
            this.Invitations = new ObservableCollection<TaskGroupInvitationViewModel>();
            foreach (var i in invitations)
                this.Invitations.Add(new TaskGroupInvitationViewModel(controller, i));

            DataContext = this;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // All images load inside one try, so the first failure stops the rest of the
                // images from loading and is shown once.
                foreach (var i in this.Invitations)
                    i.LoadImage();
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
        }

        private void Accept(object sender, RoutedEventArgs e)
        {
            try
            {
                ResponseToTaskGroupInvitiation(e, true);
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
        }

        private void Decline(object sender, RoutedEventArgs e)
        {
            try
            {
                ResponseToTaskGroupInvitiation(e, false);
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
        }

        private void ResponseToTaskGroupInvitiation(RoutedEventArgs e, bool accept)
        {
            // The clicked element's DataContext identifies the list item, since each row's buttons
            // inherit that row's view model.
            TaskGroupInvitationViewModel invitation = ((FrameworkElement)e.OriginalSource).DataContext as TaskGroupInvitationViewModel;
            controller.RespondToTaskGroupInvitation(invitation.Invitation.TaskGroup, accept);
            // Removal happens only after the controller call returns. If the call throws, the
            // invitation stays listed and the error is shown by the caller.
            this.Invitations.Remove(invitation);
            if (this.Invitations.Count == 0)
                this.Close();
        }
    }
}
