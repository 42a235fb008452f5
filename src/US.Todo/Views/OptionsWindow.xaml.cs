/*
 * Options dialog that keeps a local copy of the controller's PlaySoundOption, so checkbox edits
 * reach the controller only when OK writes them back. Cancel discards them.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace US.Todo.Views
{
  public partial class OptionsWindow : Window
  {
    private MyController controller;
    private bool playSound;

    public OptionsWindow(MyController controller)
    {
      this.controller = controller;
      playSound = controller.PlaySoundOption;
      DataContext = this;
      InitializeComponent();
    }

    public bool PlaySound
    {
      get { return playSound; }
      set { playSound = value; }
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        Cursor = Cursors.Wait;
        // If the setter throws, DialogResult stays unset, the dialog stays open and the error is
        // shown.
        controller.PlaySoundOption = playSound;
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
