/*
 * Dialog that asks for a task group name. On OK it pushes the text box binding, trims the name and
 * stops on a validation error; otherwise it adds a new TaskGroup through the controller and closes
 * with true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace US.Todo.Views
{
  public partial class AddTaskGroupWindow : Window
  {
    private MyController controller;
    public string TaskGroupName { get; set; }

    public AddTaskGroupWindow(MyController controller)
    {
      this.controller = controller;
      TaskGroupName = string.Empty;
      DataContext = this;
      InitializeComponent();
      txtName.Focus();
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        txtName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        // Trimming comes after UpdateSource, so validation checks the untrimmed text. For example,
        // "  Home " passes as typed and is added as "Home".
        TaskGroupName = TaskGroupName.Trim();
        if (Validation.GetHasError(txtName))
          return;
        // The wait cursor covers the synchronous Add and is reset after the try block, whether Add
        // succeeds or throws.
        Cursor = Cursors.Wait;
        controller.Add(new TaskGroup { Name = TaskGroupName } );
        DialogResult = true;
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
