/*
 * Supplies the calendar's All page: it shares the calendar's task group and members, starts with
 * two blank one-time tasks dated today, and accepts inserted tasks wrapped under their own group's
 * view model.
 */
using System;
using System.Windows;
using US.OpenServer.Protocols.DatabaseAuth;

namespace US.Todo.ViewModels
{
	public class TaskCalendarAllViewModel : BaseTaskCollectionViewModel
	{
		private TaskCalendarViewModel calendarViewModel;

		public TaskCalendarAllViewModel(TaskCalendarViewModel calendarViewModel)
			: base(calendarViewModel.Controller)
		{
			this.calendarViewModel = calendarViewModel;
			this.TaskGroup = calendarViewModel.TaskGroup;
			this.Members = calendarViewModel.Members;
		}



		public override string Name
		{
			get { return "All"; }
		}

		public override void Initialize()
		{
			if (!Initialized)
			{
				this.AddNewTask();
				this.AddNewTask();
				Initialized = true;
			}
		}

		public override void AddNewTask()
		{
			var task = new Task(Controller.AccountViewModel.Account.Id, TaskGroup.Id, 0, GetNextSortOrder());
			var today = DateTime.Now;
			task.GroupName = TaskGroup.Name;
			task.Schedule = new Schedule();
			task.Schedule.Type = ScheduleTypes.Once;
			task.Schedule.Date = new DateTime(today.Year, today.Month, today.Day);

			Tasks.Add(new TaskViewModel(calendarViewModel, task, null));
		}

		/// <summary>
		/// Returns one more than the highest SortOrderEx among the tasks, so an empty page gives 1
		/// and orders 3 and 7 give 8.
		/// </summary>
		public override short GetNextSortOrder()
		{
			short sortOrder = 0;
			foreach (var vm in this.Tasks)
			{
				sortOrder = Math.Max(sortOrder, vm.Task.SortOrderEx);
			}
			return ++sortOrder;
		}

		public void Insert(Task task)
		{
			// A task whose group the controller cannot resolve is not added at all.
			var vm = Controller.GetBaseTaskGroupViewModel(task.GroupId);
			if (vm != null)
				Tasks.Insert(this.GetInsertIndex(), new TaskViewModel(vm, task, null));
		}
	}
}
