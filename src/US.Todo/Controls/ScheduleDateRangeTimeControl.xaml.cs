/*
 * Code-behind for a user control with two click handlers that clear the start date or the end date
 * of the ScheduleViewModel set as its DataContext, sending any exception to its Show extension
 * instead of letting it leave the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using US.Todo.ViewModels;

namespace US.Todo.Controls
{
  public partial class ScheduleDateRangeTimeControl : UserControl
  {
    public ScheduleDateRangeTimeControl()
    {
      InitializeComponent();
    }

    private void ClearStartDate(object sender, RoutedEventArgs e)
    {
      try
      {
        // If the DataContext is of another type, the cast throws, and the catch below reports the
        // error.
        ScheduleViewModel vm = (ScheduleViewModel)DataContext;
        vm.Schedule.StartDate = null;
      }
      catch (Exception ex)
      {
        ex.Show();
      }
    }

    private void ClearEndDate(object sender, RoutedEventArgs e)
    {
      try
      {
        ScheduleViewModel vm = (ScheduleViewModel)DataContext;
        // Clears through the view model's own EndDate property, not through Schedule as
        // ClearStartDate does.
        vm.EndDate = null;
      }
      catch (Exception ex)
      {
        ex.Show();
      }
    }
  }
}
