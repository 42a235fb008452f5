using System;

namespace System.Windows
{
    public static class MessageBoxExtensions
    {
        /// <summary>
        /// Offers Yes, No and Cancel; callers here act only on Yes, so Cancel counts as No.
        /// </summary>
        public static MessageBoxResult AskQuestion(this string question)
        {
            return MessageBox.Show(Application.Current.MainWindow, question, "Todo", MessageBoxButton.YesNoCancel);
        }

        public static MessageBoxResult Show(this Exception ex)
        {
            return MessageBox.Show(Application.Current.MainWindow, ex.Message, "Todo");
        }

        public static MessageBoxResult Show(this string message)
        {
            return MessageBox.Show(Application.Current.MainWindow, message, "Todo");
        }
    }
}
