/*
 * Base for task groups that hold their tasks in an observable list. Id matching drives lookup and
 * removal, new tasks take the next sort order, and GetInsertIndex places new items after the saved
 * ones. AddNewTask does nothing here and is meant to be overridden.
 */
using System;
using System.Collections.ObjectModel;

namespace US.Todo.ViewModels
{
    /// <summary>
    /// Represents a task group that holds a list of tasks.
    /// </summary>
    public abstract class BaseTaskCollectionViewModel : BaseTaskGroupViewModel
    {
        protected TaskViewModel selectedTaskItem;

        protected BaseTaskCollectionViewModel(MyController controller) : base(controller)
        {
            Tasks = new ObservableCollection<TaskViewModel>();
        }

        public BaseTaskCollectionViewModel(MyController controller, TaskGroup taskGroup) : base(controller, taskGroup)
        {
            Tasks = new ObservableCollection<TaskViewModel>();
        }

        public ObservableCollection<TaskViewModel> Tasks { get; set; }

        public TaskViewModel SelectedTaskItem
        {
            get { return selectedTaskItem; }
            set
            {
                if (selectedTaskItem != value)
                {
                    selectedTaskItem = value;
                    OnPropertyChanged("SelectedTaskItem");
                }
            }
        }

        /// <summary>
        /// Takes the largest SortOrder plus one. Orders 3 and 7 give 8; an empty list, or one with
        /// only negative orders, gives 1 because the search starts at 0.
        /// </summary>
        public virtual short GetNextSortOrder()
        {
            short sortOrder = 0;

            foreach (TaskViewModel tvm in Tasks)
                sortOrder = Math.Max(sortOrder, tvm.Task.SortOrder);

            return ++sortOrder;
        }

        public virtual void AddNewTask() { }

        /// <summary>
        /// Returns true if the task is contained in this task group.
        /// </summary>
        public override bool Contains(Task task)
        {
            foreach (TaskViewModel tvm in Tasks)
                if (tvm.Task.Id == task.Id)
                    return true;

            return false;
        }

        /// <summary>
        /// The break right after Remove is needed, because continuing the foreach over the changed
        /// collection would throw. Only the first task with a matching Id is removed.
        /// </summary>
        public override void OnTaskDeleted(int taskId)
        {
            foreach (TaskViewModel tvm in Tasks)
            {
                if (tvm.Task.Id == taskId)
                {
                    Tasks.Remove(tvm);

                    break;
                }
            }
        }

        /// <summary>
        /// Returns the position just after the last saved task. For saved, unsaved, saved, unsaved
        /// it returns 3; with no saved tasks it returns 0.
        /// </summary>
        protected int GetInsertIndex()
        {
            int insertIndex = 0;

            for (int i = 0; i < Tasks.Count; i++)
                if (Tasks[i].IsSaved)
                    insertIndex = i + 1;

            return insertIndex;
        }

        public void Remove(Task task)
        {
            foreach (TaskViewModel tvm in Tasks)
            {
                if (tvm.Task.Id == task.Id)
                {
                    Tasks.Remove(tvm);
                    break;
                }
            }
        }
    }
}
