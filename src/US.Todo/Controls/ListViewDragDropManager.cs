/*
 * Lets the user reorder a ListView's rows by dragging. Tunnelling handlers record the pressed row
 * and start a Move drag once the mouse passes the system drag distance. They accept data of type T
 * while dragging over the list and, on drop, compute the old and new index in the bound
 * ObservableCollection. A ProcessDrop subscriber decides what to do with the drop; without one the
 * item is moved, or inserted if it came from elsewhere. Rows implementing ICanDrag with CanDrag
 * false cannot be dragged, and drops on or below them land after the last draggable row.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace US.Todo.Controls
{
    /// <summary>
    /// Items that do not implement this interface can always be dragged.
    /// </summary>
    public interface ICanDrag
    {
        bool CanDrag { get; }
    }

    public class ProcessDropEventArgs<T> : EventArgs
    {
        public ProcessDropEventArgs(ObservableCollection<T> itemsSource, T dataItem, int oldIndex, int newIndex)
        {
            ItemsSource = itemsSource;
            DataItem = dataItem;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public ObservableCollection<T> ItemsSource { get; private set; }
        public T DataItem { get; private set; }
        public int OldIndex { get; private set; }
        public int NewIndex { get; private set; }
        /// <summary>
        /// Set by a ProcessDrop handler and reported as the drop's effect; if left unset it is
        /// None.
        /// </summary>
        public DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// Reorders the items of a ListView bound to an ObservableCollection by drag and drop.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        private ListView listView;
        private T dragItem;
        private Point dragStart;

        public event EventHandler<ProcessDropEventArgs<T>> ProcessDrop;

        public ListViewDragDropManager(ListView listView)
        {
            ListView = listView;
        }

        public ListView ListView
        {
            get
            {
                return listView;
            }
            set
            {
                // Detaches from the previous ListView before attaching to the new one; null only
                // detaches.
                if (listView != null)
                {
                    listView.PreviewMouseLeftButtonDown -= listView_PreviewMouseLeftButtonDown;
                    listView.PreviewMouseMove -= listView_PreviewMouseMove;
                    listView.PreviewDragOver -= listView_PreviewDragOver;
                    listView.PreviewDrop -= listView_Drop;
                }

                listView = value;
                dragItem = null;

                if (listView != null)
                {
                    listView.AllowDrop = true;
                    listView.PreviewMouseLeftButtonDown += listView_PreviewMouseLeftButtonDown;
                    listView.PreviewMouseMove += listView_PreviewMouseMove;
                    listView.PreviewDragOver += listView_PreviewDragOver;
                    listView.PreviewDrop += listView_Drop;
                }
            }
        }

        private T ItemAt(object element)
        {
            // Finds the row container holding the clicked element; a press outside any row, or an
            // item not of type T, gives null.
            DependencyObject container = ItemsControl.ContainerFromElement(listView, (DependencyObject)element);
            return container == null ? null : listView.ItemContainerGenerator.ItemFromContainer(container) as T;
        }

        private void listView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragItem = ItemAt(e.OriginalSource);
            if (!CanDrag(dragItem))
            {
                dragItem = null;
            }
            dragStart = e.GetPosition(listView);
        }

        private void listView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (dragItem == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Vector moved = e.GetPosition(listView) - dragStart;
            // Below the threshold on both axes, the press is still a click.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            T item = dragItem;
            // Cleared first so that a single press starts at most one drag; DoDragDrop blocks
            // until the drop ends.
            dragItem = null;
            DragDrop.DoDragDrop(listView, new DataObject(typeof(T), item), DragDropEffects.Move);
        }

        // Tunnelling, so that a row's TextBox, which takes only text, does not refuse the item.
        private void listView_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(T)))
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }

        private static bool CanDrag(T item)
        {
            return !(item is ICanDrag canDrag) || canDrag.CanDrag;
        }

        private void listView_Drop(object sender, DragEventArgs e)
        {
            ObservableCollection<T> itemsSource = listView.ItemsSource as ObservableCollection<T>;
            T data = e.Data.GetData(typeof(T)) as T;
            // Drops of other data, or onto a list not bound to an ObservableCollection<T>, are
            // left unhandled.
            if (itemsSource == null || data == null)
            {
                return;
            }

            // On or below rows that cannot be dragged: after the last row that can.
            T target = ItemAt(e.OriginalSource);
            int oldIndex = itemsSource.IndexOf(data);
            int last = itemsSource.Count - 1;
            // Finds the last draggable row, or -1 if there is none.
            while (last >= 0 && !CanDrag(itemsSource[last]))
            {
                last--;
            }
            // Example: rows A, B, C, X with X not draggable give last 2. Dropping A on X gives
            // Move(0, 2), so the order becomes B, C, A, X. An item from another list (oldIndex -1)
            // dropped there is inserted at 3, before X.
            int newIndex = target == null || !CanDrag(target) ? last + (oldIndex < 0 ? 1 : 0) : itemsSource.IndexOf(target);
            // A drop in place does nothing and leaves the event unhandled.
            if (oldIndex == newIndex)
            {
                return;
            }

            ProcessDropEventArgs<T> args = new ProcessDropEventArgs<T>(itemsSource, data, oldIndex, newIndex);
            if (ProcessDrop != null)
            {
                ProcessDrop(this, args);
            }
            else
            {
                // oldIndex -1 means the item is not in this collection yet.
                if (oldIndex > -1)
                {
                    itemsSource.Move(oldIndex, newIndex);
                }
                else
                {
                    itemsSource.Insert(newIndex, data);
                }
                args.Effects = DragDropEffects.Move;
            }

            e.Effects = args.Effects;
            e.Handled = true;
        }
    }
}
