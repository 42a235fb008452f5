/*
 * Keeps an attached string property and a PasswordBox's Password in step both ways, so a binding
 * can reach the password. Typed text flows from a class-wide PasswordChanged handler into
 * BoundPassword. A bound value flows from the property's change callback into the box, and an
 * equality check there stops the two from feeding each other.
 */
using System.Windows;
using System.Windows.Controls;

namespace US.Todo.Controls
{
    /// <summary>
    /// Attached property BoundPassword that follows a PasswordBox's Password both ways.
    /// </summary>
    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// Two-way by default, so a plain binding also writes typed text back to its source.
        /// </summary>
        public static readonly DependencyProperty BoundPassword = DependencyProperty.RegisterAttached(
            "BoundPassword",
            typeof(string),
            typeof(PasswordBoxAssistant),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBoundPasswordChanged));

        static PasswordBoxAssistant()
        {
            // Registered once in the static constructor, so the handler runs for every PasswordBox
            // in the application, whether or not BoundPassword is used on it.
            EventManager.RegisterClassHandler(typeof(PasswordBox), PasswordBox.PasswordChangedEvent, new RoutedEventHandler(OnPasswordChanged));
        }

        public static string GetBoundPassword(DependencyObject d)
        {
            return (string)d.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject d, string value)
        {
            d.SetValue(BoundPassword, value);
        }

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Attaching the property to anything but a PasswordBox makes this cast throw when the
            // value changes.
            PasswordBox box = (PasswordBox)d;
            string password = (string)e.NewValue ?? string.Empty;

            // The box already holds it when the change came from OnPasswordChanged.
            if (box.Password != password)
            {
                box.Password = password;
            }
        }

        private static void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = (PasswordBox)sender;
            // This set raises OnBoundPasswordChanged, which finds the box already equal and leaves
            // it alone.
            SetBoundPassword(box, box.Password);
        }
    }
}
