/*
 * Edit dialog for a task group that works on a copied view model. Name changes reach the
 * controller only when OK is pressed and the group is dirty. Member removal goes to the controller
 * at once, and Invite opens a child window on the same copy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using US.Todo.ViewModels;

namespace US.Todo.Views
{
	public partial class TaskGroupPropertiesWindow : Window
	{
		private TaskGroupViewModel vm;

		public TaskGroupPropertiesWindow( TaskGroupViewModel vm )
		{
			this.vm = new TaskGroupViewModel( vm );
			DataContext = this.vm;

			InitializeComponent();
		}

		private void btnInvite_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				new InviteWindow( vm ) { Owner = this }.ShowDialog();
			}
			catch( Exception ex )
			{
				ex.Show();
			}
		}

		private void btnDelete_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				// Takes the member from the data context of the element that raised the click. A
				// context that is not a member gives null.
				MemberViewModel memberViewModel = ((FrameworkElement)e.OriginalSource).DataContext as MemberViewModel;
				vm.Delete( memberViewModel );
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
				txtName.GetBindingExpression( TextBox.TextProperty ).UpdateSource();
				if( Validation.GetHasError( txtName ) ) return;

				Cursor = Cursors.Wait;
				if( vm.TaskGroup.IsDirty )
				{
					vm.Controller.Set( vm.TaskGroup );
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
