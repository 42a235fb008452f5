/*
 * Edit dialog for one task that works on a copied task view model. Editing or removing the
 * schedule changes only the copy. OK sends the task, together with the view model's date, to the
 * controller, but only when the task is dirty; Cancel simply discards the copy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using US.Todo.ViewModels;

namespace US.Todo.Views
{
	public partial class TaskPropertiesWindow : Window
	{
		private TaskViewModel vm;

		public TaskPropertiesWindow( TaskViewModel vm )
		{
			this.vm = new TaskViewModel( vm );
			DataContext = this.vm;
			InitializeComponent();

			txtText.Focus();
		}

		private void EditSchedule( object sender, RoutedEventArgs e )
		{
			try
			{
				// The schedule is copied as well, so cancelling the schedule window leaves the
				// task's schedule as it was.
				ScheduleViewModel scheduleViewModel = new ScheduleViewModel( vm.Controller, new Schedule( vm.Task.Schedule ) );
				SchedulePropertiesWindow window = new SchedulePropertiesWindow( scheduleViewModel );
				window.Owner = this;
				if( window.ShowDialog() == true )
				{
					vm.Task.Schedule = scheduleViewModel.Schedule;
				}
			}
			catch( Exception ex )
			{
				ex.Show();
			}
			Cursor = Cursors.Arrow;
		}

		private void DeleteSchedule( object sender, RoutedEventArgs e )
		{
			try
			{
				// Clears the schedule on the copy only; nothing is saved until OK is pressed.
				vm.Task.Schedule = null;
			}
			catch( Exception ex )
			{
				ex.Show();
			}
			Cursor = Cursors.Arrow;
		}

		private void btnOK_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				txtText.GetBindingExpression( TextBox.TextProperty ).UpdateSource();
				if( Validation.GetHasError( txtText ) ) return;

				Cursor = Cursors.Wait;
				if( vm.Task.IsDirty )
				{
					vm.Controller.SetAsync( vm.Task, vm.Date );
				}
				DialogResult = true;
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
