/*
 * Code-behind for a task list: it wires a drag-drop manager to the list view for reordering, opens
 * modal dialogs (assign, state, schedule, properties) placed under the clicked row, saves inline
 * text edits, and sorts the default collection view with a comparer picked by the clicked column
 * header. The assign and state handlers detach the drag-drop manager while their dialog is open
 * and reattach it in finally. Set is the shared save path: it saves the view model, moves focus to
 * the next row, and can ask the collection view model to add a task. Handler exceptions are passed
 * to ex.Show(). The sort column and its arrow adorner are kept in fields that UpdateSortDirection
 * reads and replaces on each header click.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using US.Todo.ViewModels;
using US.Todo.Views;
using US.Todo;

namespace US.Todo.Controls
{
    public partial class TaskListViewControl
    {
        /// <summary>
        /// Its ProcessDrop event is handled by ProcessDrop below, and its ListView is set to null
        /// while the assign or state dialog is open.
        /// </summary>
        private ListViewDragDropManager<TaskViewModel> dragDropManager;

        /// <summary>
        /// Set by TextBox_MouseDoubleClick; the next lvwTasks_MouseDoubleClick call clears it and
        /// returns early, so a double-click on a row's text box does not open the properties dialog
        /// a second time.
        /// </summary>
        private bool ignoreNextMouseDoubleClick;

        /// <summary>
        /// Header of the column last clicked for sorting; null until the first sort.
        /// </summary>
        private GridViewColumnHeader listViewSortCol = null;

        /// <summary>
        /// Arrow shown on listViewSortCol; its Direction decides whether the next click on the same
        /// header flips the order.
        /// </summary>
        private SortAdorner sortAdorner = null;

        public TaskListViewControl()
        {
            InitializeComponent();

            // Created after InitializeComponent, because lvwTasks exists only once the XAML has
            // been loaded.
            dragDropManager = new ListViewDragDropManager<TaskViewModel>(this.lvwTasks);
            this.dragDropManager.ProcessDrop += ProcessDrop;
        }

        private void lvwTasks_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Together with the Loaded handler, this recomputes the stretch column on first
            // display and on every resize.
            UpdateColumnsWidth(sender as ListView);
        }

        private void lvwTasks_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateColumnsWidth(sender as ListView);
        }

        /// <summary>
        /// Gives column 3 whatever width is left after the other columns' actual widths, 10 units
        /// of slack and the system vertical scroll bar width, clamped at 0. Example: a 600-wide
        /// list with the other columns totalling 300 and a 17-wide scroll bar gives 600 - 300 - 27
        /// = 273.
        /// </summary>
        private void UpdateColumnsWidth(ListView lvw)
        {
            int col = 3;

            if (lvw.ActualWidth == double.NaN)
            {
                lvw.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            }

            double width = lvw.ActualWidth;

            for (int i = 0; i < ((GridView)lvw.View).Columns.Count; ++i)
            {
                // Column 3's current width is left out, since it is the value being recomputed.
                if (i != col)
                {
                    width -= ((GridView)lvw.View).Columns[i].ActualWidth;
                }
            }

            width -= 10 + SystemParameters.VerticalScrollBarWidth;

            ((GridView)lvw.View).Columns[col].Width = (width >= 0) ? width : 0;
        }

        private void Assign(object sender, RoutedEventArgs e)
        {
            try
            {
                // Detached for the duration of the dialog; the finally block reattaches it whether
                // the dialog succeeds, is cancelled or throws.
                this.dragDropManager.ListView = null;

                TaskViewModel vm = (e.OriginalSource as FrameworkElement).DataContext as TaskViewModel;
                // The dialog is offered only when the task's group has more than one member.
                if (vm != null && vm.GroupViewModel.Members.Count > 1)
                {
                    UIElement item = this.lvwTasks.ItemContainerGenerator.ContainerFromItem(vm) as UIElement;
                    // Point (2, row height) in row coordinates is just below the row's left edge;
                    // it is mapped into this control's coordinates and then to screen coordinates
                    // so the dialog opens under the row.
                    Point origPoint = item.TranslatePoint(new Point(2, item.DesiredSize.Height), this);

                    AssignToWindow dlg = new AssignToWindow(vm);
                    dlg.Owner = Window.GetWindow(this);

                    Point p = PointToScreen(origPoint);

                    dlg.Top = p.Y;
                    dlg.Left = p.X;

                    bool? result = dlg.ShowDialog();
                    // Only an OK (true) result applies the choice; cancel leaves the task
                    // unchanged.
                    if (result.Value == true)
                    {
                        vm.SetAssingedIdAsync(dlg.AssignedId);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
            finally
            {
                this.dragDropManager.ListView = this.lvwTasks;
            }
        }

        /// <summary>
        /// Works like Assign, except there is no member-count check and the dialog is moved right
        /// to the left edge of column 4.
        /// </summary>
        private void SelectState(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.dragDropManager.ListView = null;

                TaskViewModel vm = (e.OriginalSource as FrameworkElement).DataContext as TaskViewModel;
                if (vm != null)
                {
                    UIElement item = this.lvwTasks.ItemContainerGenerator.ContainerFromItem(vm) as UIElement;
                    // Example: with columns 0 to 3 being 30, 120, 200 and 80 wide, GetColumnX
                    // returns 430 and the dialog's left edge lands 432 units into the row.
                    Point origPoint = item.TranslatePoint(new Point(2 + GetColumnX(lvwTasks, 4), item.DesiredSize.Height), this);

                    SelectStateWindow dlg = new SelectStateWindow(vm);
                    dlg.Owner = Window.GetWindow(this);

                    Point p = PointToScreen(origPoint);

                    dlg.Top = p.Y;
                    dlg.Left = p.X;

                    bool? result = dlg.ShowDialog();
                    if (result.Value == true)
                    {
                        vm.SetStateAsync(dlg.StateId);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
            finally
            {
                this.dragDropManager.ListView = this.lvwTasks;
            }
        }

        /// <summary>
        /// Sums the actual widths of the columns before columnIndex, which gives that column's left
        /// edge. Example: widths 30, 120, 200 and index 2 give 150; an index past the last column
        /// gives the total of all widths.
        /// </summary>
        private double GetColumnX(ListView lvw, int columnIndex)
        {
            GridView grv = lvw.View as GridView;

            double width = 0;

            for (int i = 0; i < ((GridView)lvw.View).Columns.Count; ++i)
            {
                if (i == columnIndex)
                {
                    return width;
                }

                width += grv.Columns[i].ActualWidth;
            }

            return width;
        }

        /// <summary>
        /// The schedule dialog edits a ScheduleViewModel built over a new Schedule made from the
        /// task's schedule; only on OK is the edited schedule put on a new TaskViewModel made from
        /// vm and saved through Set.
        /// </summary>
        private void ScheduleTask(object sender, RoutedEventArgs e)
        {
            try
            {
                TaskViewModel vm = (e.OriginalSource as FrameworkElement).DataContext as TaskViewModel;
                if (vm != null)
                {
                    ScheduleViewModel svm = new ScheduleViewModel(vm.Controller, new Schedule(vm.Task.Schedule));

                    SchedulePropertiesWindow dlg = new SchedulePropertiesWindow(svm);
                    dlg.Owner = Window.GetWindow(this);

                    bool? result = dlg.ShowDialog();
                    if (result.Value == true)
                    {
                        TaskViewModel nvm = new TaskViewModel(vm);
                        nvm.Task.Schedule = svm.Schedule;
                        Set(nvm);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        private void EditTask(object sender, RoutedEventArgs e)
        {
            try
            {
                TaskViewModel vm = (e.OriginalSource as FrameworkElement).DataContext as TaskViewModel;
                if (vm != null)
                {
                    DisplayTaskProperties(vm);
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Deletes the row's task directly, with no confirmation step.
        /// </summary>
        private void DeleteTask(object sender, RoutedEventArgs e)
        {
            try
            {
                TaskViewModel vm = (e.OriginalSource as FrameworkElement).DataContext as TaskViewModel;
                if (vm != null)
                {
                    vm.Delete();
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        private void lvwTasks_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Skips exactly one double-click, because the flag is cleared before returning.
            if (ignoreNextMouseDoubleClick == true)
            {
                ignoreNextMouseDoubleClick = false;
                return;
            }

            try
            {
                TaskViewModel vm = (e.OriginalSource as FrameworkElement).DataContext as TaskViewModel;
                if (vm != null)
                {
                    DisplayTaskProperties(vm);
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Moves keyboard focus into the text box of the newly selected row; if that row has no
        /// generated container, nothing happens.
        /// </summary>
        private void lvwTasks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListViewItem item = lvwTasks.ItemContainerGenerator.ContainerFromItem(lvwTasks.SelectedItem) as ListViewItem;
            if (item != null)
            {
                // Takes the first TextBox found in a depth-first walk of the row's visual tree.
                Visual v = GetDescendantByType(item, typeof(TextBox));
                TextBox tb = v as System.Windows.Controls.TextBox;

                // Focus is queued at Input priority on the dispatcher rather than called directly,
                // so it runs after the current selection change has finished.
                tb.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Threading.ThreadStart(delegate { tb.Focus(); }));
            }
        }

        /// <summary>
        /// Enter commits the edited text to the task and saves it through Set.
        /// </summary>
        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TaskViewModel vm = (e.OriginalSource as FrameworkElement).DataContext as TaskViewModel;
                    System.Windows.Controls.TextBox tb = (System.Windows.Controls.TextBox)e.OriginalSource;

                    vm.Task.Text = tb.Text;

                    // Set moves focus to the next row, which would make this text box lose focus
                    // and run TextBox_LostFocus, saving a second time; the handler is unhooked
                    // during Set and rehooked in finally.
                    tb.LostFocus -= TextBox_LostFocus;

                    try
                    {
                        Set(vm);
                    }
                    finally
                    {
                        tb.LostFocus += TextBox_LostFocus;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Commits and saves the text whenever the box loses focus, but returns without saving
        /// while the task's controller is not connected.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TaskViewModel vm = (e.OriginalSource as FrameworkElement).DataContext as TaskViewModel;
                if (vm != null)
                {
                    if (vm.Controller.IsConnected == false)
                    {
                        return;
                    }

                    System.Windows.Controls.TextBox tb = (System.Windows.Controls.TextBox)e.OriginalSource;
                    vm.Task.Text = tb.Text;

                    Set(vm);
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                // Keeps the collection view model's SelectedTaskItem in step with the row whose
                // text box got focus; vm is assigned as-is, even when it is null.
                BaseTaskCollectionViewModel btcvm = this.DataContext as BaseTaskCollectionViewModel;
                TaskViewModel vm = (e.OriginalSource as FrameworkElement).DataContext as TaskViewModel;

                if (btcvm != null)
                {
                    btcvm.SelectedTaskItem = vm;
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Saves the current text first, then opens the properties dialog, so the dialog sees the
        /// edited text.
        /// </summary>
        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TaskViewModel vm = (e.OriginalSource as FrameworkElement).DataContext as TaskViewModel;
                if (vm != null)
                {
                    TextBox tb = sender as TextBox;
                    if (tb != null)
                    {
                        vm.Task.Text = tb.Text;
                        Set(vm);
                    }

                    DisplayTaskProperties(vm);
                }

                // Set even when no task was found, so the list view's next double-click is skipped
                // either way.
                this.ignoreNextMouseDoubleClick = true;
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// An OldIndex of -1 means the dropped item was not already in the list, so it is inserted;
        /// otherwise it is moved. The new order is then saved through the task's controller.
        /// </summary>
        private void ProcessDrop(object sender, ProcessDropEventArgs<TaskViewModel> e)
        {
            try
            {
                if (e.OldIndex > -1)
                {
                    e.ItemsSource.Move(e.OldIndex, e.NewIndex);
                }
                else
                {
                    e.ItemsSource.Insert(e.NewIndex, e.DataItem);
                }

                e.Effects = DragDropEffects.Move;

                TaskCalendarPageViewModel cvm = this.DataContext as TaskCalendarPageViewModel;
                if (cvm == null)
                {
                    // Outside the calendar page the new index itself is stored as the sort order;
                    // it is cast to short, so the index has to fit that range.
                    e.DataItem.Task.SortOrder = (short)e.NewIndex;
                    e.DataItem.Controller.SetSortOrder(e.DataItem.Task);
                }
                else
                {
                    // On the calendar page the order is stored relative to the task now above the
                    // dropped one, with 0 meaning the top. Example: a drop at index 3 passes the
                    // Id of the task at index 2.
                    if (e.NewIndex == 0)
                    {
                        e.DataItem.Controller.SetSortOrderEx(e.DataItem.Task.Id, 0);
                    }
                    else
                    {
                        TaskViewModel vm = e.ItemsSource[e.NewIndex - 1];
                        e.DataItem.Controller.SetSortOrderEx(e.DataItem.Task.Id, vm.Task.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Opens the properties dialog modally and ignores its result.
        /// </summary>
        private void DisplayTaskProperties(TaskViewModel vm)
        {
            TaskPropertiesWindow dlg = new TaskPropertiesWindow(vm);
            dlg.Owner = Window.GetWindow(this);

            dlg.ShowDialog();
        }

        /// <summary>
        /// Depth-first search for the first visual whose runtime type equals type exactly, so
        /// subclasses do not match; returns null when none is found.
        /// </summary>
        private Visual GetDescendantByType(Visual element, System.Type type)
        {
            if (element.GetType() == type)
                return element;
            Visual foundElement = null;

            if (element is FrameworkElement)
                (element as FrameworkElement).ApplyTemplate();

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }

        private void Set(TaskViewModel vm)
        {
            // Read before Save so it reflects whether the task was new before this save.
            bool isNew = vm.Task.IsNew;

            vm.Save();

            // After saving, focus moves to the following row and it is scrolled into view.
            // Example: saving row 2 of 5 focuses row 3; saving the last row moves no focus.
            ListViewItem item = this.lvwTasks.ItemContainerGenerator.ContainerFromItem(vm) as ListViewItem;
            if (item != null)
            {
                int index = this.lvwTasks.ItemContainerGenerator.IndexFromContainer(item);
                if (index >= 0)
                {
                    index++;
                    if (this.lvwTasks.Items.Count > index)
                    {
                        ListViewItem nextItem = this.lvwTasks.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
                        if (nextItem != null)
                        {
                            nextItem.Focus();

                            this.lvwTasks.ScrollIntoView(nextItem);

                            this.lvwTasks.UpdateLayout();
                        }
                    }
                }
            }

            // Only a new task that saved successfully makes the collection view model add another
            // task.
            if (isNew == true && vm.IsSaved == true)
            {
                BaseTaskCollectionViewModel cvm = this.DataContext as BaseTaskCollectionViewModel;
                if (cvm != null)
                {
                    cvm.AddNewTask();
                }
            }
        }

        /// <summary>
        /// Removes the previous arrow, picks the direction and puts a new arrow on the clicked
        /// header. Clicking the header that is already sorted ascending gives descending; any other
        /// click, on a new header or on one sorted descending, gives ascending.
        /// </summary>
        private ListSortDirection UpdateSortDirection(object sender)
        {
            GridViewColumnHeader column = sender as GridViewColumnHeader;

            if (listViewSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(column).Remove(sortAdorner);
            }

            ListSortDirection newDir = ListSortDirection.Ascending;
            if (listViewSortCol == column && sortAdorner.Direction == newDir)
                newDir = ListSortDirection.Descending;

            listViewSortCol = column;
            this.sortAdorner = new SortAdorner(listViewSortCol, newDir);

            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(sortAdorner);

            return newDir;
        }

        private void Sort(BaseComparer comparer)
        {
            try
            {
                // CustomSort re-sorts the default view without reordering the source collection;
                // if the view is not a ListCollectionView, the cast throws and the error is shown.
                ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(lvwTasks.ItemsSource);

                lcv.CustomSort = comparer;
            }
            catch (Exception ex)
            {
                ex.Show();
            }
        }

        /// <summary>
        /// Each Sort* handler receives the clicked GridViewColumnHeader as sender, which
        /// UpdateSortDirection uses as the new sort column.
        /// </summary>
        private void SortAssignedTo(object sender, RoutedEventArgs e)
        {
            Sort(new AssignedToComparer(UpdateSortDirection(sender)));
        }

        private void SortIsComplete(object sender, RoutedEventArgs e)
        {
            Sort(new IsCompleteComparer(UpdateSortDirection(sender)));
        }

        private void SortText(object sender, RoutedEventArgs e)
        {
            Sort(new TextComparer(UpdateSortDirection(sender)));
        }

        private void SortState(object sender, RoutedEventArgs e)
        {
            Sort(new SortStateComparer(UpdateSortDirection(sender)));
        }

        /// <summary>
        /// Base for the column comparers. Saved tasks come before unsaved ones in both directions,
        /// two unsaved tasks compare equal, and only two saved tasks reach the column-specific
        /// Compare.
        /// </summary>
        public abstract class BaseComparer : System.Collections.IComparer
        {
            protected System.ComponentModel.ListSortDirection newDir;

            public BaseComparer(System.ComponentModel.ListSortDirection newDir)
            {
                this.newDir = newDir;
            }

            public int Compare(object x, object y)
            {
                TaskViewModel xvm = (TaskViewModel)x;
                TaskViewModel yvm = (TaskViewModel)y;

                int result = 0;
                // For unsaved pairs SortIsSaved already picks a sign from the direction, and the
                // flip below reverses it again. Example: descending, with x unsaved and y saved,
                // gives -1 and then 1, so x still sorts last.
                if (SortIsSaved(xvm, yvm, ref result) == false)
                {
                    result = Compare(xvm, yvm);
                    if (result == 0)
                    {
                        // Ties on the column key fall back to the task text, returned before the
                        // direction flip, so tied tasks are always in ascending text order.
                        return String.Compare(xvm.Task.Text, yvm.Task.Text);
                    }
                }

                if (newDir == ListSortDirection.Descending)
                {
                    result *= -1;
                }

                return result;
            }

            /// <summary>
            /// Compares two saved tasks on the column's key; a result of 0 hands the order to the
            /// text tie-break.
            /// </summary>
            protected abstract int Compare(TaskViewModel x, TaskViewModel y);

            protected bool SortIsSaved(TaskViewModel xvm, TaskViewModel yvm, ref int result)
            {
                if (xvm.IsSaved == false && yvm.IsSaved == false)
                {
                    result = 0;
                    return true;
                }

                if (xvm.IsSaved == false && yvm.IsSaved == true)
                {
                    result = (newDir == ListSortDirection.Ascending) ? 1 : -1;
                    return true;
                }

                if (xvm.IsSaved == true && yvm.IsSaved == false)
                {
                    result = (newDir == ListSortDirection.Ascending) ? -1 : 1;
                    return true;
                }

                return false;
            }
        }

        public class AssignedToComparer : BaseComparer
        {
            public AssignedToComparer(System.ComponentModel.ListSortDirection newDir)
                : base(newDir)
            {
            }

            /// <summary>
            /// Orders by the assigned account's user name using the culture-sensitive
            /// String.Compare, which puts a null name first.
            /// </summary>
            protected override int Compare(TaskViewModel x, TaskViewModel y)
            {
                return String.Compare(x.AssignedViewModel.Account.UserName, y.AssignedViewModel.Account.UserName);
            }
        }

        public class IsCompleteComparer : BaseComparer
        {
            public IsCompleteComparer(System.ComponentModel.ListSortDirection newDir)
                : base(newDir)
            {
            }

            protected override int Compare(TaskViewModel x, TaskViewModel y)
            {
                int result = 0;
                if (x.IsComplete != y.IsComplete)
                {
                    // Complete tasks sort ahead of incomplete ones in ascending order.
                    result = x.IsComplete == true ? -1 : 1;
                }

                return result;
            }
        }

        public class SortStateComparer : BaseComparer
        {
            public SortStateComparer(System.ComponentModel.ListSortDirection newDir)
                : base(newDir)
            {
            }

            protected override int Compare(TaskViewModel x, TaskViewModel y)
            {
                // Orders by the state's name with the culture-sensitive String.Compare.
                return String.Compare(x.State.Name, y.State.Name);
            }
        }

        public class TextComparer : BaseComparer
        {
            public TextComparer(System.ComponentModel.ListSortDirection newDir)
                : base(newDir)
            {
            }

            /// <summary>
            /// Orders by task text; the base tie-break then compares the same text again.
            /// </summary>
            protected override int Compare(TaskViewModel xvm, TaskViewModel yvm)
            {
                int result = 0;
                if (SortIsSaved(xvm, yvm, ref result) == true)
                {
                    return result;
                }

                return String.Compare(xvm.Task.Text, yvm.Task.Text);
            }
        }

        /// <summary>
        /// Arrow drawn when sorting items in a ListView
        /// </summary>
        public class SortAdorner : Adorner
        {
            /// Create an arrow to be positioned in a column header in a ListView
            private static Geometry ascGeometry =
                    Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");

            /// Create an arrow to be positioned in a column header in a ListView
            private static Geometry descGeometry =
                    Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

            /// <summary>
            /// Read by UpdateSortDirection to decide whether the next click on the same header
            /// flips the order.
            /// </summary>
            public ListSortDirection Direction { get; private set; }

            public SortAdorner(UIElement element, ListSortDirection dir)
                : base(element)
            {
                this.Direction = dir;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                // Headers narrower than 20 units get no arrow.
                if (AdornedElement.RenderSize.Width < 20)
                    return;

                // Places the 7-by-4 arrow 15 units in from the header's right edge and centers it
                // vertically. Example: a 100 by 25 header translates by (85, 10).
                TranslateTransform transform = new TranslateTransform(
                        AdornedElement.RenderSize.Width - 15,
                        (AdornedElement.RenderSize.Height - 5) / 2);

                drawingContext.PushTransform(transform);

                Geometry geometry = ascGeometry;
                if (this.Direction == ListSortDirection.Descending)
                    geometry = descGeometry;

                drawingContext.DrawGeometry(Brushes.Black, null, geometry);

                drawingContext.Pop();
            }
        }
    }
}
