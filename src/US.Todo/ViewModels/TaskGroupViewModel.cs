
/*
 * View model for one task group. It creates, inserts and lists the group's task view models, and
 * it hands deletion, member removal, invitations and member lookup to the shared controller. The
 * copy constructor clones the group's own fields but shares the member and task collections. An
 * edit window can therefore change the copied group while list changes stay visible to the
 * original.
 */
namespace US.Todo.ViewModels
{
	public class TaskGroupViewModel : BaseTaskCollectionViewModel
	{
		public TaskGroupViewModel( MyController controller, TaskGroup taskGroup )
			: base( controller, taskGroup )
		{
		}

		public TaskGroupViewModel( TaskGroupViewModel vm )
			: base( vm.Controller )
		{
			TaskGroup = new TaskGroup( vm.TaskGroup );

			// Share trackable objects to track total changes to this object vs the copy
			Members = vm.Members;
			Tasks = vm.Tasks;
		}

		/// <summary>
		/// Adds two blank tasks on the first call only; the Initialized flag stops later calls from
		/// adding more.
		/// </summary>
		public override void Initialize()
		{
			if( !Initialized )
			{
				AddNewTask();
				AddNewTask();

				Initialized = true;
			}
		}

		public override string Name { get { return TaskGroup.Name; } }

		public override void AddNewTask()
		{
			Task task = new Task(
				Controller.AccountViewModel.Account.Id,
				TaskGroup.Id,
				GetNextSortOrder(),
				0 );

			task.GroupName = TaskGroup.Name;

			// This retains the trackable Task object for comparisons, if changed.
			Tasks.Add( new TaskViewModel( this, task ) );
		}

		public void Insert( Task task )
		{
			Tasks.Insert( GetInsertIndex(), new TaskViewModel( this, task ) );
		}

		public void Delete()
		{
			Controller.Delete( this );
		}
		/// <summary>
		/// Unassigns the member's account through the controller straight away rather than on any
		/// later confirmation.
		/// </summary>
		public void Delete( MemberViewModel memberViewModel )
		{
			Controller.UnassignAccountFromTaskGroup( TaskGroup, memberViewModel.Account );
		}
		public AccountViewModel[] GetAvailableMembers()
		{
			return Controller.GetAvailableMembers( this );
		}

		public void Invite( string userName )
		{
			Controller.Invite( userName, TaskGroup );
		}
	}
}
