/*
 * Popup list for choosing who a task is assigned to. It sizes itself to the group's member count
 * and captures the mouse for its whole subtree, so a click outside its bounds still reaches it. A
 * release over the list closes it with true, while deactivation or an outside click closes it with
 * false; _Close makes sure only the first of these sets the result.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using US.Todo.ViewModels;

namespace US.Todo.Views
{
    public partial class AssignToWindow : Window
    {
        private const int TOTAL_PADDING = 4;
        private const int ITEM_HEIGHT = 28;

        private double posX;
        private double posY;

        public TaskViewModel VM { get; set; }
        public int AssignedId { get; set; }

        public AssignToWindow(TaskViewModel vm)
        {
            VM = vm;
            // No current assignee gives 0.
            AssignedId = vm.AssignedViewModel?.Account.Id ?? 0;
            // Set before InitializeComponent so the XAML bindings to VM and AssignedId resolve as
            // it loads.
            DataContext = this;
            InitializeComponent();
            int visibleItemCount = Math.Min(vm.GroupViewModel.Members.Count, 6);
            // The list shows at most six rows. For example, 10 members gives 4 + 6 * 28 = 172, and
            // 2 members gives 4 + 2 * 28 = 60.
            Height = TOTAL_PADDING + visibleItemCount * ITEM_HEIGHT;
        }

        private void ListBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _Close(true);
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            Mouse.Capture(this, CaptureMode.SubTree);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            _Close(false);
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // posX and posY hold the last position from Window_MouseMove. Because of the capture,
            // a press outside the window lands here with coordinates outside 0..Width and
            // 0..Height.
            if (posX < 0 ||posX > Width ||posY < 0 ||posY > Height)
            {
                _Close(false);
            }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            Point pos = e.GetPosition(this);
            posX = pos.X;
            posY = pos.Y;
        }

        private void _Close(bool result)
        {
            // Setting DialogResult closes a dialog. The guard stops a later event, such as
            // Deactivated firing while the window closes, from setting it a second time.
            if (!DialogResult.HasValue)
            {
                DialogResult = result;
            }
        }
    }
}
