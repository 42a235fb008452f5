/*
 * Drives a calendar view of a task group as nine pages: seven day pages from today, an All page
 * and a Search page. Update keeps the pages in step with an edited task by removing it where its
 * schedule no longer lands on a page's date, then inserting it where it now does. RunMidnightTasks
 * rolls the week forward by a day, and Initialize, Contains and OnTaskDeleted fan out to every
 * page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using US.OpenServer.Protocols.DatabaseAuth;

namespace US.Todo.ViewModels
{
	public class TaskCalendarViewModel : BaseTaskGroupViewModel
	{
		public TaskCalendarViewModel(MyController controller, TaskGroup taskGroup)
			: base(controller, taskGroup)
		{

			PageViewModels = new ObservableCollection<BaseTaskCollectionViewModel>();
			var today = DateTime.Now;
			var pageDate = new DateTime(today.Year, today.Month, today.Day);
			var nextDay = pageDate.AddDays(1);

			for (var i = 0; i < 7; i++)
			{
				PageViewModels.Add(new TaskCalendarPageViewModel(this, pageDate));
				pageDate = nextDay;
				nextDay = nextDay.AddDays(1);
			}

			// Day pages must occupy indexes 0 to 6 ahead of All and Search, because
			// RunMidnightTasks removes index 0 and inserts at 6.
			this.PageViewModels.Add(new TaskCalendarAllViewModel(this));
			this.PageViewModels.Add(new TaskCalendarSearchViewModel(this));
			this.SelectedPageViewModel = PageViewModels[0];

		}


		public override void Initialize()
		{
			foreach (var vm in this.PageViewModels)
			{
				vm.Initialize();
			}
		}



		public ObservableCollection<BaseTaskCollectionViewModel> PageViewModels { get;  set; }

		public override string Name
		{
			get { return this.TaskGroup.Name; }
		}

		public BaseTaskCollectionViewModel SelectedPageViewModel { get; set; }

		public override bool Contains(Task task)
		{
			foreach (var vm in this.PageViewModels)
			{
				if (vm.Contains(task))
					return true;
			}
			return false;
		}

		public override void OnTaskDeleted(int taskId)
		{
			foreach (var vm in this.PageViewModels)
			{
				vm.OnTaskDeleted(taskId);
			}
		}

		public override string ToString()
		{
			return TaskGroup.Name;
		}

		public void Update(Task task)
		{
			// Remove runs first so pages the task no longer belongs to drop it; pages where it
			// stays may then only get its recurring-task state.
			this.Remove(task);
			this.Insert(task);
		}

		private void Insert(Task task)
		{
			// A task with no schedule, or of type None, is placed on no page, not even All.
			if (task.Schedule != null && task.Schedule.Type != ScheduleTypes.None)
			{
				foreach (var plvm in this.PageViewModels)
				{
					
					var vm = plvm as TaskCalendarPageViewModel;
					if (vm != null)
					{
						ReaccuringTaskState rts = Controller.GetReaccuringTaskState(task, vm.Date);
						if (!vm.Contains(task))
						{
							// Example: if the next scheduled time from the page's date is 14:30 on
							// that same day, truncating it to midnight matches Date and the task
							// is inserted; a time on a later day does not.
							var scheduledTime = task.Schedule.GetNextScheduledTime(vm.Date);
							if (scheduledTime != null && scheduledTime.HasValue)
							{
								var scheduledDate = new DateTime(scheduledTime.Value.Year, scheduledTime.Value.Month, scheduledTime.Value.Day);
								if (scheduledDate == vm.Date)
									vm.Insert(task, rts);
							}
						}
						else
						{
							if (rts != null && rts.Date == vm.Date)
							{
								vm.AddReaccuringTaskState(task, rts);
							}
						}
					}



					var svm = plvm as TaskCalendarSearchViewModel;
					if (svm != null)
					{
						ReaccuringTaskState rts = null;
						// While the Search page has no date, the task is neither inserted there
						// nor given state.
						if (svm.Date != null && svm.Date.HasValue)
						{
							rts = Controller.GetReaccuringTaskState(task, svm.Date.Value);
						}

						if (!svm.Contains(task))
						{
							if(svm.Date != null && svm.Date.HasValue)
							{
								var scheduledTime = task.Schedule.GetNextScheduledTime(svm.Date.Value);
								if (scheduledTime != null && scheduledTime.HasValue)
								{
									var scheduledDate = new DateTime(scheduledTime.Value.Year, scheduledTime.Value.Month, scheduledTime.Value.Day);
									if (scheduledDate == svm.Date)
										svm.Insert(task, rts);
								}
							}
						}
						else
						{
							if (rts != null && rts.Date == svm.Date)
							{
								svm.AddReaccuringTaskState(task, rts);
							}
						}
					}


					var avm = plvm as TaskCalendarAllViewModel;
					if (avm != null && !avm.Contains(task))
						avm.Insert(task);
				}
			}
		}

		private void Remove(Task task)
		{
			foreach (var plvm in this.PageViewModels)
			{
				var vm = plvm as TaskCalendarPageViewModel;
				if (vm != null && vm.Contains(task))
				{
					// A task stays on a day page only while its next scheduled time from that
					// page's date still falls on that date; a missing schedule or no next time
					// removes it.
					if (task.Schedule != null)
					{
						var scheduledTime = task.Schedule.GetNextScheduledTime(vm.Date);
						if (scheduledTime != null && scheduledTime.HasValue)
						{
							var scheduledDate = new DateTime(scheduledTime.Value.Year, scheduledTime.Value.Month, scheduledTime.Value.Day);
							if (scheduledDate != vm.Date)
								vm.Remove(task);
						}
						else
						{
							vm.Remove(task);
						}
					}
					else
					{
						vm.Remove(task);
					}
				}


				var svm = plvm as TaskCalendarSearchViewModel;
				if (svm != null && svm.Contains(task))
				{
					if (task.Schedule != null)
					{
						if (svm.Date != null && svm.Date.HasValue)
						{
							var scheduledTime = task.Schedule.GetNextScheduledTime(svm.Date.Value);
							if (scheduledTime != null && scheduledTime.HasValue)
							{
								var scheduledDate = new DateTime(scheduledTime.Value.Year, scheduledTime.Value.Month, scheduledTime.Value.Day);
								if (scheduledDate != svm.Date)
									svm.Remove(task);
							}
							else
							{
								svm.Remove(task);
							}
						}
						else
						{
							svm.Remove(task);
						}
					}
					else
					{
						svm.Remove(task);
					}
				}
			}
		}


		public void RunMidnightTasks()
		{
			// Runs only when the first page is a day page; the new page is dated seven days after
			// the removed one, filled from the controller and initialized, then inserted at index
			// 6 just ahead of All.
			if (PageViewModels[0] is TaskCalendarPageViewModel)
			{
				var date = ((TaskCalendarPageViewModel)this.PageViewModels[0]).Date;
				date = date.AddDays(7);

				PageViewModels.RemoveAt(0);
				var page = new TaskCalendarPageViewModel(this, date);
				foreach (var vm in Controller.GetTasks(date, date.AddDays(1)))
					page.Tasks.Add(vm);
				page.Initialize();
				PageViewModels.Insert(6, page);
			}
		}
	}
}
