/*
 * Represents one day page of the calendar, named by the weekday of Date; like the All page it
 * starts with two blank tasks, but new tasks are dated to the page's day, and recurring-task state
 * can be attached to a task already shown.
 */
using System;
using System.Windows;
using US.OpenServer.Protocols.DatabaseAuth;

namespace US.Todo.ViewModels
{
	public class TaskCalendarPageViewModel : BaseTaskCollectionViewModel
	{
		private TaskCalendarViewModel calendarViewModel;

		public DateTime Date { get; set; }

		public TaskCalendarPageViewModel(TaskCalendarViewModel calendarViewModel, DateTime date)
			: base(calendarViewModel.Controller)
		{
			this.calendarViewModel = calendarViewModel;
			this.TaskGroup = calendarViewModel.TaskGroup;
			this.Members = calendarViewModel.Members;
			this.Date = date;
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


		public void Insert(Task task, ReaccuringTaskState rts = null)
		{
			var vm = Controller.GetBaseTaskGroupViewModel(task.GroupId);
			if (vm != null)
				Tasks.Insert(this.GetInsertIndex(), new TaskViewModel(vm, task, rts));
		}


		public override string Name
		{
			get
			{
				return Date.DayOfWeek.ToString();
			}
		}

		public override void AddNewTask()
		{
			var task = new Task(Controller.AccountViewModel.Account.Id, TaskGroup.Id, 0, GetNextSortOrder());
			task.GroupName = TaskGroup.Name;
			task.Schedule = new Schedule();
			task.Schedule.Type = ScheduleTypes.Once;
			// Only the date part is kept, so a page Date of 9:15 on the 3rd still gives a task
			// dated midnight on the 3rd.
			task.Schedule.Date = new DateTime(Date.Year, Date.Month, Date.Day);

			Tasks.Add(new TaskViewModel(calendarViewModel, task, null));
		}

		public override short GetNextSortOrder()
		{
			short sortOrder = 0;
			foreach (var vm in this.Tasks)
			{
				sortOrder = Math.Max(sortOrder, vm.Task.SortOrderEx);
			}
			return ++sortOrder;
		}

		public void AddReaccuringTaskState(Task task, ReaccuringTaskState rts)
		{
			// Only the first task with a matching Id gets the state; if none matches, nothing
			// changes.
			foreach (var vm in this.Tasks)
			{
				if (vm.Task.Id == task.Id)
				{
					vm.ReaccuringTaskState = rts;
					return;
				}
			}
		}
	}
}
