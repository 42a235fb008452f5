/*
 * Runs an action on a new thread while a modal window shows a label, an indeterminate progress bar
 * and an optional sub-label. Any exception the action threw is rethrown on the caller's thread.
 * Execute builds the window, starts the worker from Loaded and blocks in ShowDialog. The worker
 * closes the window through the dispatcher when the action ends. While the dialog is open, Current
 * refers to it, so the action can call Report to update the sub-label.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace US.Todo.Controls.ProgressDialogEx
{
    public class ProgressDialogSettings
    {
        public static readonly ProgressDialogSettings WithSubLabel = new ProgressDialogSettings { ShowSubLabel = true };

        public bool ShowSubLabel { get; set; }
    }

    /// <summary>
    /// A modal dialog showing a label while an action runs on a worker thread.
    /// </summary>
    public class ProgressDialog : Window
    {
        private TextBlock subLabel = new TextBlock();

        /// <summary>
        /// Set only while ShowDialog runs and reset to null in the finally block; a nested Execute
        /// overwrites it and leaves it null when it returns.
        /// </summary>
        public static ProgressDialog Current { get; private set; }

        public static void Execute(Window owner, string label, Action action, ProgressDialogSettings settings)
        {
            ProgressDialog dialog = new ProgressDialog
            {
                Owner = owner,
                Title = "Todo",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false
            };

            StackPanel panel = new StackPanel { Margin = new Thickness(10), MinWidth = 250 };
            panel.Children.Add(new TextBlock { Text = label });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 15, Margin = new Thickness(0, 5, 0, 0) });
            dialog.subLabel.Margin = new Thickness(0, 5, 0, 0);
            // settings must not be null.
            dialog.subLabel.Visibility = settings.ShowSubLabel ? Visibility.Visible : Visibility.Collapsed;
            panel.Children.Add(dialog.subLabel);
            dialog.Content = panel;

            Exception error = null;
            bool done = false;
            // Closing is cancelled until the worker sets done, so the user cannot dismiss the
            // dialog while the action runs.
            dialog.Closing += (s, e) => e.Cancel = !done;
            // Starting the worker from Loaded means it cannot try to close a window that is not
            // yet shown.
            dialog.Loaded += (s, e) => new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                // Invoke sets done and calls Close on the UI thread in that order, so the Closing
                // handler sees done as true and lets the window close.
                dialog.Dispatcher.Invoke(() =>
                {
                    done = true;
                    dialog.Close();
                });
            }).Start();

            Current = dialog;
            try
            {
                dialog.ShowDialog();
            }
            finally
            {
                Current = null;
            }

            if (error != null)
            {
                // Rethrows with the worker's original stack trace kept, after ShowDialog has
                // returned.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Shows text under the label; callable from any thread.
        /// </summary>
        public void Report(string text)
        {
            // Invoke blocks a worker thread until the UI thread has set the text; called on the UI
            // thread, it runs at once.
            Dispatcher.Invoke(() => subLabel.Text = text);
        }
    }
}
