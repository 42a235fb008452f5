/*
 * Wraps a Task, and optionally a ReaccuringTaskState for one dated occurrence, for binding: state,
 * assignee and completion are read from the occurrence when one is present and from the Task
 * otherwise. IsComplete and the Set...Async methods leave both wrapped objects as they are; they
 * build a new Task with the changed value and pass it to Controller.SetAsync with the occurrence
 * Date. Task_PropertyChanged re-raises the wrapped objects' change events under this view model's
 * property names, so bindings refresh when those objects change. Save stores a new task
 * synchronously and an existing task asynchronously.
 */
using System;
using System.Windows;
using US.Todo.Controls;

namespace US.Todo.ViewModels
{
  #region TaskViewModel
  public class TaskViewModel : BaseViewModel, ICanDrag
  {
    /// <summary>
    /// Also backs CanDrag, so a task that has not been saved cannot be dragged.
    /// </summary>
    private bool isSaved;
    /// <summary>
    /// Null for a plain task; reads then fall back to the Task.
    /// </summary>
    private ReaccuringTaskState rts;

    public BaseTaskGroupViewModel GroupViewModel { get; private set; }
    public Task Task { get; private set; }
    public DateTime? Date { get; private set; }

    /// <summary>
    /// Subscribes the same handler to both the Task and the occurrence, so a change on either
    /// raises this view model's properties.
    /// </summary>
    public TaskViewModel(BaseTaskGroupViewModel groupViewModel, Task task, ReaccuringTaskState rts = null)
      : base(groupViewModel.Controller)
    {
      GroupViewModel = groupViewModel;

      Task = task;
      Task.PropertyChanged += Task_PropertyChanged;

      if (rts != null)
      {
        rts.PropertyChanged += Task_PropertyChanged;
        Date = rts.Date;
        this.rts = rts;
      }

      // An Id of 0 or below counts as not stored, so a new task with Id 0 starts with IsSaved and
      // CanDrag false.
      isSaved = task.Id > 0;
    }

    /// <summary>
    /// Builds new Task and ReaccuringTaskState objects from vm's through their constructors, while
    /// sharing vm's group view model.
    /// </summary>
    public TaskViewModel(TaskViewModel vm)
      : this(
        vm.GroupViewModel,
        new Task(vm.Task),
        vm.ReaccuringTaskState == null ? null : new ReaccuringTaskState(vm.ReaccuringTaskState)) { }

    public void SetAssingedIdAsync(int value)
    {
      try
      {
        // The two branches differ only in which current assignee is compared; both send a new Task
        // plus Date to the controller.
        if (rts == null)
        {
          if (Task.AssignedId != value)
          {
            Task task = new Task(Task) { AssignedId = value };
            Controller.SetAsync(task, Date);
          }
        }
        else
        {
          if (rts.AssignedId != value)
          {
            Task task = new Task(Task) { AssignedId = value };
            Controller.SetAsync(task, Date);
          }
        }
      }
      catch (Exception ex)
      {
        ex.Show();
      }
    }

    public bool IsComplete
    {
      get
      {
        if (ReaccuringTaskState != null)
          return ReaccuringTaskState.IsComplete;

        return Task.IsComplete;
      }

      set
      {
        // Neither the Task nor the occurrence changes here, so the getter returns the old value
        // until one of them changes.
        try
        {
          if (ReaccuringTaskState == null)
          {
            if (Task.IsComplete != value)
            {
              Task task = new Task(Task) { IsComplete = value };
              Controller.SetAsync(task, Date);
            }
          }
          else
          {
            if (ReaccuringTaskState.IsComplete != value)
            {
              Task task = new Task(Task) { IsComplete = value };
              Controller.SetAsync(task, Date);
            }
          }
        }
        catch (Exception ex)
        {
          ex.Show();
        }
      }
    }

    public string IsCompleteString
    {
      get { return IsComplete ? "Completed" : "Todo"; }
    }

    /// <summary>
    /// StateId is 1-based: StateId 1 maps to TaskStates[0]. A StateId of 0, or one above the array
    /// length, throws.
    /// </summary>
    public TaskState State { get { return Controller.TaskStates[(rts == null ? Task.StateId : rts.StateId) - 1]; } }

    public int StateId
    {
      get { return rts == null ? Task.StateId : rts.StateId; }
      // Unlike SetStateAsync, this writes straight into the wrapped object and does not call the
      // controller.
      set
      {
        if (rts == null)
          Task.StateId = value;
        else
          rts.StateId = value;
      }
    }

    public void SetStateAsync(int value)
    {
      try
      {
        if (rts == null)
        {
          if (Task.StateId != value)
          {
            Task task = new Task(Task) { StateId = value };
            Controller.SetAsync(task, Date);
          }
        }
        else
        {
          if (rts.StateId != value)
          {
            Task task = new Task(Task) { StateId = value };
            Controller.SetAsync(task, Date);
          }
        }
      }
      catch (Exception ex)
      {
        ex.Show();
      }
    }

    public ReaccuringTaskState ReaccuringTaskState
    {
      get { return rts; }
      // Moves the PropertyChanged subscription from the old occurrence to the new one, so a
      // replaced occurrence no longer raises events here. It then raises the properties that read
      // from it. Assigning null turns the view model back into a plain task with a null Date.
      set
      {
        if (rts != null)
          rts.PropertyChanged -= Task_PropertyChanged;
        rts = value;
        if (rts != null)
          rts.PropertyChanged += Task_PropertyChanged;
        Date = value?.Date;
        OnPropertyChanged("State");
        OnPropertyChanged("StateId");
        OnPropertyChanged("IsComplete");
        OnPropertyChanged("IsCompleteString");
      }
    }
    
    public bool IsSaved { get { return isSaved; } set { if (isSaved != value) { isSaved = value; OnPropertyChanged("IsSaved"); } } }
    public bool CanDrag { get { return isSaved; } }
    
    public AccountViewModel OwnerViewModel { get { return Controller.GetAccountViewModel(Task.OwnerId); } }
    public AccountViewModel AssignedViewModel { get { return Controller.GetAccountViewModel(rts == null ? Task.AssignedId : rts.AssignedId); } }
    public TaskState[] States { get { return Controller.TaskStates; } }
    public string DateCreatedString { get { return Task.DateCreated.ToShortString(); } }
    public string DateUpdatedString { get { return Task.DateUpdated.ToShortString(); } }
    public string DateStateUpdatedString { get { return Task.DateStateUpdated.ToShortString(); } }

    /// <summary>
    /// A change on either wrapped object raises the same names here: AssignedId becomes
    /// AssignedViewModel, IsComplete also refreshes IsCompleteString, and other names are ignored.
    /// </summary>
    private void Task_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "AssignedId":
          OnPropertyChanged("AssignedViewModel");
          break;
        case "State":
        case "StateId":
          OnPropertyChanged(e.PropertyName);
          break;
        case "IsComplete":
          OnPropertyChanged(e.PropertyName);
          OnPropertyChanged("IsCompleteString");
          break;
      }
    }

    public void Delete()
    {
      Controller.Delete(Task);
    }

    /// <summary>
    /// Works on a new Task built from Task. Empty text deletes a task that is already stored and
    /// drops a new one without setting IsSaved.
    /// </summary>
    public void Save()
    {
      if (!Task.IsDirty)
        return;

      Task task = new Task(Task);
      if (string.IsNullOrEmpty(task.Text))
      {
        if (!task.IsNew)
          Delete();
        return;
      }

      if (task.IsNew)
      {
        // Copies the controller's returned task into Task before AddToSchema runs, so the schema
        // receives Task after the copy.
        Task.CopyFrom(Controller.Set(task, Date));
        Controller.AddToSchema(Task);
      }
      else
        Controller.SetAsync(task, Date);
      // Set on both paths, including the asynchronous update of an existing task.
      IsSaved = true;
    }

    public override string ToString()
    {
      return Task.Text;
    }
  }
  #endregion TaskViewModel
}
