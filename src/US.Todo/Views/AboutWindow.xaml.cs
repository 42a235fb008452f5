/*
 * Code-behind for an About dialog that binds to itself to show the executing assembly's version,
 * opens clicked links through Process.Start and closes with a true DialogResult on OK.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;

namespace US.Todo.Views
{
  public partial class AboutWindow : Window
  {
    public AboutWindow()
    {
      DataContext = this;
      InitializeComponent();
    }

    public String Version
    {
      get
      {
        Assembly assembly = Assembly.GetExecutingAssembly();
        Version version = assembly.GetName().Version;
        return version.ToString();
      }
    }

    private void RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // Process.Start hands the absolute URI to a new process. Setting Handled keeps the hyperlink
      // from navigating on its own.
      Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
      e.Handled = true;
    }
    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }
  }
}
