/*
 * Checks the completion and state logic shared by Task and ReaccuringTaskState by running the same
 * test body against both through dynamic. It also covers when TaskGroupMember counts as joined,
 * DayOfMonth ordinal display, and the contents of the day-of-month and time-of-day choice lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using US.Todo;
using Xunit;

namespace Todo.Tests.Shared
{
    public class StateTests
    {
        [Theory]
        [InlineData(false, TaskStates.New, true, TaskStates.Complete)]
        [InlineData(false, TaskStates.Complete, false, TaskStates.Assigned)]
        [InlineData(false, TaskStates.InProgress, false, TaskStates.InProgress)]
        [InlineData(false, TaskStates.Complete, true, TaskStates.Complete)]
        [InlineData(true, TaskStates.New, true, TaskStates.Complete)]
        [InlineData(true, TaskStates.Complete, false, TaskStates.Assigned)]
        [InlineData(true, TaskStates.InProgress, false, TaskStates.InProgress)]
        [InlineData(true, TaskStates.Complete, true, TaskStates.Complete)]
        public void CompletingSetsStateAndTellsOnlyOnChange(bool reaccuring, TaskStates state, bool complete, TaskStates expected)
        {
            // The cast to BaseObject gives both branches of the conditional one type. Dynamic then
            // lets the same IsComplete, State and IsDirty calls reach either class.
            dynamic item = reaccuring ? new ReaccuringTaskState(1, 2, 3, state, DateTime.Today) : (BaseObject)new Task(1, 2, 3, 4, state, "t", 0, 0, DateTime.Today, DateTime.Today, DateTime.Today);
            var changed = new List<string>();
            ((BaseObject)item).PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Rows expect that setting true from any state gives Complete, that setting false from
            // Complete gives Assigned, and that setting false from another state leaves it as it
            // was.
            item.IsComplete = complete;

            Assert.Equal(expected, (TaskStates)item.State);
            Assert.Equal(expected == TaskStates.Complete, (bool)item.IsComplete);
            // IsDirty and change events are expected only when the state really changed. When it
            // does, the events must come as State first and then IsComplete.
            Assert.Equal(state != expected, (bool)item.IsDirty);
            Assert.Equal(state != expected ? new[] { "State", "IsComplete" } : new string[0], changed);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StateIdSetsState(bool reaccuring)
        {
            dynamic item = reaccuring ? new ReaccuringTaskState() : (BaseObject)new Task();
            // StateId is expected to be the integer form of State, and InProgress is 3.
            item.StateId = (int)TaskStates.InProgress;
            Assert.Equal(TaskStates.InProgress, (TaskStates)item.State);
            Assert.Equal(3, (int)item.StateId);
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData(0L, false)]
        [InlineData(1L, true)]
        public void MemberHasJoinedOnceDated(long? ticks, bool joined)
        {
            // Ticks 0 gives DateTime.MinValue, which is expected not to count as joined. Only a
            // later date, here 1 tick, counts.
            DateTime? date = ticks.HasValue ? new DateTime(ticks.Value) : (DateTime?)null;
            Assert.Equal(joined, new TaskGroupMember(1, date).HasJoined);
        }

        [Theory]
        [InlineData(0, "")]
        [InlineData(1, "1st")]
        [InlineData(2, "2nd")]
        [InlineData(3, "3rd")]
        [InlineData(11, "11th")]
        [InlineData(21, "21st")]
        [InlineData(22, "22nd")]
        [InlineData(23, "23rd")]
        [InlineData(DayOfMonth.LAST_DAY_OF_MONTH, "Last")]
        public void DayOfMonthDisplay(byte value, string display)
        {
            // Expected suffixes: 1st, 2nd and 3rd, 11th rather than 11st, 21st, 22nd and 23rd. 0
            // displays as empty and the last-day marker as "Last".
            Assert.Equal(display, new DayOfMonth() { Value = value }.Display);
        }

        [Fact]
        public void DayOfMonthListIsNoneThenDaysThenLast()
        {
            // Expects 0 through 28 followed by the last-day marker, so 29, 30 and 31 are not
            // offered.
            var expected = Enumerable.Range(0, 29).Select(i => (byte)i).Append(DayOfMonth.LAST_DAY_OF_MONTH);
            Assert.Equal(expected, DayOfMonthHelper.DayOfMonths.Select(d => d.Value));
        }

        [Fact]
        public void TimesOfDayAreNoneThenQuarterHours()
        {
            // Index 0 is the empty choice. The 96 entries after it step by 15 minutes from 00:00
            // to 23:45.
            Assert.Null(TimeOfDayHelper.TimesOfDay[0]);
            var expected = Enumerable.Range(0, 96).Select(i => (TimeSpan?)TimeSpan.FromMinutes(15 * i));
            Assert.Equal(expected, TimeOfDayHelper.TimesOfDay.Skip(1).Select(t => t.Value));
        }
    }
}
