/*
 * Edits a ScheduleViewModel bound as the data context. OK accepts the edits only when the
 * schedule's Validate call does not throw; otherwise it shows the error and the dialog stays open.
 * Cancel closes with false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using US.Todo.ViewModels;

namespace US.Todo.Views
{
    /// <summary>
    /// Interaction logic for SchedulePropertiesWindow.xaml
    /// </summary>
    public partial class SchedulePropertiesWindow : Window
    {
        ScheduleViewModel vm;
        public SchedulePropertiesWindow(ScheduleViewModel vm)
        {
            this.vm = vm;
            this.DataContext = vm;
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When Validate throws, DialogResult stays unset and the message is shown, so the
                // user can correct the fields.
                vm.Schedule.Validate();
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
