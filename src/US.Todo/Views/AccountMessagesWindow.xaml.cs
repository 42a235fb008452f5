/*
 * Shows account messages, each wrapped in an AccountMessageViewModel, and loads their images after
 * the window has loaded. Messages are deleted one at a time through the controller, and the window
 * closes itself once none are left.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using US.Todo.ViewModels;

namespace US.Todo.Views
{
  public partial class AccountMessagesWindow : Window
  {
    private MyController controller;
    public ObservableCollection<AccountMessageViewModel> Messages { get; set; }

    public AccountMessagesWindow(MyController controller, AccountMessage[] messages)
    {
      this.controller = controller;
      Messages = new ObservableCollection<AccountMessageViewModel>();
      foreach (AccountMessage message in messages)
        Messages.Add(new AccountMessageViewModel(controller, message));
      DataContext = this;
      InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // The first image load that throws stops the loop, so later messages keep no image.
        foreach (AccountMessageViewModel vm in Messages)
          vm.LoadImage();
      }
      catch (Exception ex)
      {
        ex.Show();
      }
    }

    private void DeleteMessage(object sender, RoutedEventArgs e)
    {
      try
      {
        // The clicked element's DataContext identifies the message row. A DataContext of another
        // type makes vm null, and the next line then throws into the catch.
        AccountMessageViewModel vm = ((FrameworkElement)e.OriginalSource).DataContext as AccountMessageViewModel;
        // The controller deletes first, so if Delete throws, the row stays in the list.
        controller.Delete(vm.Message);
        Messages.Remove(vm);
        if (Messages.Count == 0)
          Close();
      }
      catch (Exception ex)
      {
        ex.Show();
      }
    }
  }
}
