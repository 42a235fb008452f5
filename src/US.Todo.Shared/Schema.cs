/*
 * Holds a full snapshot of accounts, task groups, members per group, tasks and recurring task
 * states, each keyed by id. Members are keyed first by group id and then by member Id. SerializeIn
 * adds into the existing dictionaries without recreating them, so a reused schema should be
 * cleared first. The stream order is accounts, groups, member blocks, tasks, then states, and each
 * section starts with an Int32 count. CopyFrom builds new dictionaries but keeps references to the
 * same contained objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using US.CloudServer;

namespace US.Todo
{
    ///<summary>
    /// Defines a Groups schema
    ///</summary>
    public class Schema : ISerializable
    {
        ///<summary>
        ///Accounts
        ///</summary>
        public Dictionary<int, TodoAccount> Accounts { get; set; }

        ///<summary>
        ///Defines a List of Task Groups in a Schema
        ///</summary>
        public Dictionary<int, TaskGroup> Groups { get; set; }

        ///<summary>
        ///Defines a List of Members in a Schema
        ///</summary>
        public Dictionary<int, Dictionary<int, TaskGroupMember>> Members { get; set; }

        ///<summary>
        ///Defines a List of Tasks in a Schema
        ///</summary>
        public Dictionary<int, Task> Tasks { get; set; }

        ///<summary>
        ///Defines a List of Reaccuring tasks states in a Schema
        ///</summary>
        public Dictionary<int, ReaccuringTaskState> ReaccuringTaskStates { get; set; }

        ///<summary>
        ///Constructor
        ///</summary>
        public Schema()
        {
            // All five dictionaries must exist before SerializeIn runs, because it adds to them
            // without creating them.
            Accounts = new Dictionary<int, TodoAccount>();
            Groups = new Dictionary<int, TaskGroup>();
            Members = new Dictionary<int, Dictionary<int, TaskGroupMember>>();
            Tasks = new Dictionary<int, Task>();
            ReaccuringTaskStates = new Dictionary<int, ReaccuringTaskState>();
        }

        ///<summary>
        /// Clears out a Task Schema
        ///</summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public void Clear()
        {
            // The existing dictionary objects are emptied in place, so any other holder of these
            // references also sees them empty.
            Accounts.Clear();
            Groups.Clear();
            Members.Clear();
            Tasks.Clear();
            ReaccuringTaskStates.Clear();
        }

        ///<summary>
        /// Copys the contents of a schema into this schema
        ///</summary>
        ///<param name="schema">Schema to copy from</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2225:OperatorOverloadsHaveNamedAlternates")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "Everyone should have read/write access")]
        public void CopyFrom(Schema schema)
        {
            Clear();
            Accounts = new Dictionary<int, TodoAccount>(schema.Accounts);
            Groups = new Dictionary<int, TaskGroup>(schema.Groups);
            // Members is copied two levels deep. Each group's inner dictionary is new, so adding a
            // member here leaves the source untouched, but the member objects are still shared.
            Members = schema.Members.ToDictionary(kv => kv.Key, kv => new Dictionary<int, TaskGroupMember>(kv.Value));
            Tasks = new Dictionary<int, Task>(schema.Tasks);
            this.ReaccuringTaskStates = new Dictionary<int, ReaccuringTaskState>(schema.ReaccuringTaskStates);
        }

        ///<summary>
        /// Serializes a Task Schema to a binary reader
        ///</summary>
        ///<param name="br">Binary Reader</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public void SerializeIn(BinaryReader br)
        {
            //Accounts
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                TodoAccount account = new TodoAccount();
                account.SerializeIn(br);
                // Add throws ArgumentException on a duplicate Id, including an Id left over from
                // an earlier read into a schema that was not cleared.
                Accounts.Add(account.Id, account);
            }

            //Groups
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                TaskGroup group = new TaskGroup();
                group.SerializeIn(br);
                Groups.Add(group.Id, group);
            }

            //Members
            count = br.ReadInt32();
            // Each block carries its own group id and member count. For example, a count of 2
            // followed by (7, 3, three members) and (9, 0) gives group 7 with three members and
            // group 9 with an empty dictionary.
            for (int i = 0; i < count; i++)
            {
                int groupId = br.ReadInt32();
                int memberCount = br.ReadInt32();
                Dictionary<int, TaskGroupMember> members = new Dictionary<int, TaskGroupMember>();
                for (int j = 0; j < memberCount; j++)
                {
                    TaskGroupMember member = new TaskGroupMember();
                    member.SerializeIn(br);
                    members.Add(member.Id, member);
                }
                // A group id repeated in the stream makes Add throw ArgumentException.
                Members.Add(groupId, members);
            }
            
            //Tasks
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                Task task = new Task();
                task.SerializeIn(br);
                Tasks.Add(task.Id, task);
            }

            //Reaccuring Task State
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ReaccuringTaskState state = new ReaccuringTaskState();
                state.SerializeIn(br);
                // States are keyed by their own Id, not by TaskId, so several occurrences of one
                // task can be stored together.
                ReaccuringTaskStates.Add(state.Id, state);
            }
        }

        ///<summary>
        /// Serializes a Task Schema to a binary writer
        ///</summary>
        ///<param name="bw">Binary Writer</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public void SerializeOut(BinaryWriter bw)
        {
            //Accounts
            bw.Write(Accounts.Count);

            // Dictionary keys are not written; the reader rebuilds each key from the object's Id.
            foreach (TodoAccount account in Accounts.Values)
                account.SerializeOut(bw);

            //Groups
            bw.Write(Groups.Count);
            foreach (TaskGroup group in Groups.Values)
            {
                group.SerializeOut(bw);
            }

            //Members
            bw.Write(Members.Count);
            // A member does not carry its group id, so the group key and inner count are written
            // before each group's members, matching the nested loop in SerializeIn.
            foreach(KeyValuePair<int, Dictionary<int, TaskGroupMember>> kv in Members)
            {
                bw.Write(kv.Key);
                bw.Write(kv.Value.Count);
                foreach(TaskGroupMember member in kv.Value.Values)
                {
                    member.SerializeOut(bw);
                }
            }

            //Tasks
            bw.Write(Tasks.Count);
            foreach (Task task in Tasks.Values)
            {
                task.SerializeOut(bw);
            }

            //Reaccuring task states
            bw.Write(ReaccuringTaskStates.Count);
            // Each state's SerializeOut also resets that state's isDirty flag.
            foreach (ReaccuringTaskState state in ReaccuringTaskStates.Values)
            {
                state.SerializeOut(bw);
            }
        }
    }
}
