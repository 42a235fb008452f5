/*
 * Abstract base for a task group view, with a member list, the TaskGroup model and derived display
 * values. When a group is renamed, every group held by the controller re-evaluates
 * DuplicateGroupOwnerImage, since a new name can create or remove a clash anywhere in the list.
 * Subclasses supply the name, membership test and delete handling.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace US.Todo.ViewModels
{
    /// <summary>
    /// Contains the methods and properties to support a single task group.
    /// </summary>
    public abstract class BaseTaskGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// Initializes a new instance of the BaseTaskGroupViewModel class.
        /// </summary>
        protected BaseTaskGroupViewModel(MyController controller) : base(controller)
        {
            Members = new ObservableCollection<MemberViewModel>();            
        }

        /// <summary>
        /// Copy Constructor. Updates the DuplicateGroupOwnerImage property when the group name changes.
        /// </summary>
        protected BaseTaskGroupViewModel(MyController controller, TaskGroup taskGroup) : this(controller)
        {
            TaskGroup = taskGroup;                        
            // Only groups built with a TaskGroup subscribe; with the other constructor TaskGroup
            // is null and the properties that read it throw.
            TaskGroup.PropertyChanged += TaskGroup_PropertyChanged;
        }

        #region Abstract Members
        public abstract string Name { get; }

        public abstract bool Contains(Task task);

        public abstract void OnTaskDeleted(int taskId);
        #endregion

        #region Event Handlers
        /// <summary>
        /// One rename can change the duplicate state of other groups, so every group in
        /// Controller.ListViewModels is notified, not just this one.
        /// </summary>
        private void TaskGroup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Name")
            {
                foreach (BaseTaskGroupViewModel tgvm in Controller.ListViewModels)
                    tgvm.OnPropertyChanged("DuplicateGroupOwnerImage");
            }
        }
        #endregion          

        #region Properties
        /// <summary>
        /// Gets/Sets the Members property.
        /// </summary>
        public ObservableCollection<MemberViewModel> Members { get; set; }
        
        /// <summary>
        /// Gets/Sets the TaskGroup property.
        /// </summary>
        public TaskGroup TaskGroup { get; protected set; }

        public AccountViewModel AccountViewModel
        {
            get { return Controller.GetAccountViewModel(TaskGroup.AccountId); }
        }

        /// <summary>
        /// Returns this group's owner image only when some other group (by Id) has the same name,
        /// so users can tell duplicates apart. string.Compare here is case-sensitive, so "Work" and
        /// "work" are not duplicates. Otherwise it returns null.
        /// </summary>
        public BitmapSource DuplicateGroupOwnerImage
        {
            get
            {
                foreach (BaseTaskGroupViewModel tgvm in Controller.ListViewModels)
                    if (tgvm.TaskGroup.Id != TaskGroup.Id && string.Compare(tgvm.TaskGroup.Name, TaskGroup.Name) == 0)
                        return Controller.GetAccountViewModel(TaskGroup.AccountId).Image;

                return null;
            }
        }

        public string DateCreatedString
        {
            get { return TaskGroup.DateCreated.ToShortString(); }
        }

        public string DateUpdatedString
        {
            get { return TaskGroup.DateUpdated.ToShortString(); }
        }

        /// <summary>
        /// Left for subclasses to track whether Initialize has run.
        /// </summary>
        protected bool Initialized { get; set; }

        public virtual void Initialize()
        {

        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }
}
