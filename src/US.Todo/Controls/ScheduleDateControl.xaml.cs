/*
 * Code-behind for a control whose data context must be a ScheduleViewModel; its one handler clears
 * the schedule's time of day, and any failure, including a data context of another type, is shown
 * in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using US.Todo.ViewModels;

namespace US.Todo.Controls
{
    /// <summary>
    /// Interaction logic for ScheduleDateControl.xaml
    /// </summary>
    public partial class ScheduleDateControl : UserControl
    {
        public ScheduleDateControl()
        {
            InitializeComponent();
        }

        private void ClearTimeOfDay(object sender, RoutedEventArgs e)
        {
            try
            {
                var vm = (ScheduleViewModel)DataContext;
                // Setting Time to null leaves the schedule with a date but no time of day.
                vm.Schedule.Time = null;
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.Show(ex);
            }
        }
    }
}
