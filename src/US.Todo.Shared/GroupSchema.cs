/*
 * Packages one shared task group for a binary stream: the group itself, its members keyed by
 * member Id, its tasks and its recurring task states. SerializeOut writes them in that order, with
 * an Int32 count before each collection, and SerializeIn reads the same layout back, so the two
 * methods must change together. The constructor creates only Members and ReaccuringTaskStates.
 * Group and Tasks stay null until they are assigned or filled by SerializeIn, and SerializeOut
 * needs both set.
 */
using US.CloudServer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace US.Todo
{
    public class GroupSchema : ISerializable
    {
        ///<summary>
        /// Task Group being shared
        ///</summary>
        public TaskGroup Group { get; set; }

        ///<summary>
        /// Group Members
        ///</summary>
        public Dictionary<int, TaskGroupMember> Members { get; set; }

        ///<summary>
        /// Group Tasks
        ///</summary>
        public Task[] Tasks { get; set; }

        ///<summary>
        /// Reaccuring Task States
        ///</summary>
        public List<ReaccuringTaskState> ReaccuringTaskStates { get; set; }

        ///<summary>
        ///Constructor
        ///</summary>
        public GroupSchema()
        {
            Members = new Dictionary<int, TaskGroupMember>();
            ReaccuringTaskStates = new List<ReaccuringTaskState>();
        }

        ///<summary>
        /// Serializes a Task Group Schema to a binary reader
        ///</summary>
        ///<param name="br">Binary Reader</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public void SerializeIn(BinaryReader br)
        {
            //Group
            Group = new TaskGroup();
            Group.SerializeIn(br);

            //Members
            int count = br.ReadInt32();
            // A new dictionary replaces any existing one, so reading into a reused instance
            // discards earlier members instead of merging with them.
            Members = new Dictionary<int, TaskGroupMember>();
            for (int i = 0; i < count; i++)
            {
                TaskGroupMember member = new TaskGroupMember();
                member.SerializeIn(br);
                // Dictionary.Add throws ArgumentException if two serialized members share an Id,
                // which stops the read partway through the stream.
                Members.Add(member.Id, member);
            }

            //Tasks
            count = br.ReadInt32();
            // The array is sized from the count just read, so a count of 0 gives an empty array
            // rather than null.
            Tasks = new Task[count];
            for (int i = 0; i < count; i++)
            {
                Task task = new Task();
                task.SerializeIn(br);
                Tasks[i] = task;
            }

            // Reaccuring task states
            count = br.ReadInt32();
            // As with members, a fresh list is created, so earlier states on a reused instance are
            // dropped.
            ReaccuringTaskStates = new List<ReaccuringTaskState>();
            for (int i = 0; i < count; i++)
            {
                ReaccuringTaskState state = new ReaccuringTaskState();
                state.SerializeIn(br);
                ReaccuringTaskStates.Add(state);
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
            //Group
            Group.SerializeOut(bw);

            //Members
            bw.Write(Members.Count);
            // Members go out in dictionary enumeration order; the reader rebuilds the dictionary
            // by each member's Id, so the order does not affect lookups.
            foreach (TaskGroupMember member in Members.Values)
            {
                member.SerializeOut(bw);
            }

            //Tasks
            bw.Write(Tasks.Length);
            foreach (Task task in Tasks)
            {
                task.SerializeOut(bw);
            }

            //Reaccuring Task States
            bw.Write(ReaccuringTaskStates.Count);
            foreach(ReaccuringTaskState state in ReaccuringTaskStates)
            {
                state.SerializeOut(bw);
            }
        }

    }
}
