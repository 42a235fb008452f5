using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using US.CloudServer;

namespace US.Todo
{
    ///<summary>
    /// User assigned to a task group
    ///</summary>
    public class TaskGroupMember:BaseObject
    {
        ///<summary>
        /// User Id in the Task Group
        ///</summary>
        public int Id { get; private set; }
        /// <summary>
        /// Null means the member has been invited but has not joined.
        /// </summary>
        DateTime? dateJoined;
        
        public TaskGroupMember()
        {
        }

        public TaskGroupMember(int id, DateTime? dateJoined = null)
        {
            Id = id;
            this.dateJoined = dateJoined;
        }
        ///<summary>
        /// Constructor
        ///</summary>
        ///<param name="member">Task Group Member Object to copy</param>
        public TaskGroupMember(TaskGroupMember member)
        {
            Id = member.Id;
            this.dateJoined = member.dateJoined;

        }

        ///<summary>
        /// Represents DateTime when Assigned User was added to this task group
        ///</summary>
        public DateTime? DateJoined {
            get
            {
                return dateJoined;
            }
            // Changes raise a notification but never set isDirty.
            private set
            {
                if (dateJoined != value)
                {
                    dateJoined = value;
                    OnPropertyChanged("DateJoined");
                }
            }
        }

        ///<summary>
        /// Copys the contents of a Task Group Member into this task group member
        ///</summary>
        ///<param name="taskGroupMember">Task Group Member to copy from</param>
        public void CopyFrom(TaskGroupMember taskGroupMember)
        {
            Id = taskGroupMember.Id;
            // Goes through the setter so DateJoined is notified only when the value actually
            // differs; Id changes silently.
            this.DateJoined = taskGroupMember.dateJoined;
        }

        ///<summary>
        /// Serializes the Task Group Member and its values from a binary reader.
        ///</summary>
        ///<param name="br">Binary Reader</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public override void SerializeIn(BinaryReader br)
        {
            Id  = br.ReadInt32();
            // Must stay paired with the nullable write in SerializeOut, so a missing date survives
            // the round trip.
            this.DateJoined = br.ReadNullableDateTime();
        }
        ///<summary>
        /// Serializes the Task Group Member and its values to a binary writer
        ///</summary>
        ///<param name="bw">Binary Writer</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public override void SerializeOut(BinaryWriter bw)
        {
            bw.Write(this.Id);
            bw.Write(this.DateJoined);
        }

        public bool HasJoined
        {
            get
            {
                // A date with zero ticks (DateTime.MinValue) also counts as not joined, so a
                // default date reads as pending.
                if (dateJoined != null  && dateJoined.HasValue)
                {
                    return dateJoined.Value.Ticks > 0;
                }
                return false;
            }
        }

        public override string ToString()
        {
            if (HasJoined)
            {
                // Value is present here because HasJoined checked it; the date uses the current
                // culture's format. A pending member prints as "12 (Pending)".
                return string.Format("{0} Joined on {1}", Id, dateJoined.Value.ToString());
            }   
            else
            {
                return string.Format("{0} (Pending)", Id);
            }
        }

    }
}
