/*
 * Backs the calendar's Search page, whose tasks are reloaded from the controller whenever a
 * different Date is set, and which appends inserted tasks at the end rather than at an insert
 * index.
 */
using System;
using System.Windows;
using US.OpenServer.Protocols.DatabaseAuth;

namespace US.Todo.ViewModels
{
	public class TaskCalendarSearchViewModel : BaseTaskCollectionViewModel
	{
		private TaskCalendarViewModel calendarViewModel;
		private DateTime? date;

		public TaskCalendarSearchViewModel(TaskCalendarViewModel calendarViewModel)
			: base(calendarViewModel.Controller)
		{
			this.calendarViewModel = calendarViewModel;
			this.TaskGroup = calendarViewModel.TaskGroup;
			this.Members = calendarViewModel.Members;
		}



		public override string Name
		{
			get { return "Search"; }
		}


		public DateTime? Date
		{
			get { return this.date; }
			set
			{
				// Setting the same value keeps the list; setting null clears it and loads nothing.
				// Loaded tasks span Date to one day later.
				if (date != value)
				{
					this.date = value;
					this.Tasks.Clear();
					if (date.HasValue)
						foreach (var vm in Controller.GetTasks(this.Date.Value, this.Date.Value.AddDays(1)))
						{
							Tasks.Add(vm);
						}
				}
			}
		}


		public void Insert(Task task, ReaccuringTaskState rts = null)
		{
			var vm = Controller.GetBaseTaskGroupViewModel(task.GroupId);
			if (vm != null)
			{
				Tasks.Add(new TaskViewModel(vm, task, rts));
			}
		}

		public void AddReaccuringTaskState(Task task, ReaccuringTaskState rts)
		{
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
