/*
 * Builds fixed model objects for tests, each with every serialized value set and all dates offset
 * from one fixed moment, so two calls give equal values. Schema and GroupSchema put together the
 * account, group, member, task and recurring-state builders, keyed by the ids those builders were
 * given. Tests compare a fresh sample against one that went through serialization or copying.
 */
using System;
using System.Collections.Generic;
using US.Todo;

namespace Todo.Tests.Shared
{
    /// <summary>
    /// Model objects with every serialized value set.
    /// </summary>
    static class Samples
    {
        /// <summary>
        /// Fields are set from different offsets of this moment (plus one or two days, plus one or
        /// two hours), so date values that get swapped during a round trip no longer match.
        /// </summary>
        static readonly DateTime Day = new DateTime(2026, 5, 3, 9, 30, 0);

        public static TodoAccount Account(int id)
        {
            var account = new TodoAccount(new Account(id, "user" + id, "secret", -300, "u.png", "u@mail.test", "code", true, true, Day, Day.AddDays(1), true, true), "Forest");
            account.DateImageFileCreated = Day.AddDays(2);
            // The two sound entries cover both shapes: this one has an id, a file name and a file
            // date, and the next has id 0 and no file.
            account.SoundDetails.Add(SoundTypes.ItemComplete, new SoundDetail(7, id, SoundTypes.ItemComplete, "done.wav") { DateFileCreated = Day });
            account.SoundDetails.Add(SoundTypes.Online, new SoundDetail(0, id, SoundTypes.Online));
            return account;
        }

        public static TaskGroup Group(int id)
        {
            return new TaskGroup(id, 1, "List " + id, Day, Day.AddHours(1));
        }

        public static Dictionary<int, TaskGroupMember> Members()
        {
            // Member 1 has a date and member 2 has none, so both forms of member are written.
            return new Dictionary<int, TaskGroupMember> { { 1, new TaskGroupMember(1, Day) }, { 2, new TaskGroupMember(2) } };
        }

        public static Task[] Tasks(int groupId)
        {
            // Task 11 has no schedule. Task 12 carries a monthly schedule whose second day is the
            // last-day marker, so both the plain and the scheduled task forms are written.
            var plain = new Task(11, 1, 2, groupId, TaskStates.InProgress, "plain", 1, 2, Day, Day.AddHours(1), Day.AddHours(2)) { GroupName = "List" };
            var scheduled = new Task(12, 1, 1, groupId, TaskStates.Complete, "scheduled", 2, 0, Day, Day, Day) { GroupName = "List" };
            scheduled.Schedule = new Schedule
            {
                Type = ScheduleTypes.Monthly, Date = Day.Date, Time = new TimeSpan(9, 0, 0), Day = 1,
                Day2 = DayOfMonth.LAST_DAY_OF_MONTH, StartDate = Day.Date, EndDate = Day.Date.AddYears(1)
            };
            return new[] { plain, scheduled };
        }

        public static ReaccuringTaskState State()
        {
            return new ReaccuringTaskState(5, 12, 2, TaskStates.InProgress, Day.Date);
        }

        public static Schema Schema()
        {
            var schema = new Schema();
            schema.Accounts.Add(1, Account(1));
            schema.Accounts.Add(2, Account(2));
            schema.Groups.Add(3, Group(3));
            schema.Groups.Add(4, Group(4));
            schema.Members.Add(3, Members());
            // Group 4 gets an empty member dictionary, so a nested empty collection is part of the
            // round trip.
            schema.Members.Add(4, new Dictionary<int, TaskGroupMember>());
            // Tasks are keyed by their own ids, 11 and 12, and both belong to group 3.
            foreach (Task task in Tasks(3))
            {
                schema.Tasks.Add(task.Id, task);
            }
            // The key 5 matches the id passed as the state's first constructor argument.
            schema.ReaccuringTaskStates.Add(5, State());
            return schema;
        }

        public static GroupSchema GroupSchema()
        {
            var groupSchema = new GroupSchema { Group = Group(3), Members = Members(), Tasks = Tasks(3) };
            groupSchema.ReaccuringTaskStates.Add(State());
            return groupSchema;
        }
    }
}
