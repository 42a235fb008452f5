/*
 * Holds the state of one occurrence of a recurring task: the assigned account, a TaskStates value
 * and a date, identified by its own Id and the TaskId it belongs to. The public setters mark the
 * object dirty and raise change notifications only when the value actually differs. SerializeIn
 * assigns the fields directly, so reading raises no notifications. SerializeOut clears the dirty
 * flag once the fields are written. The binary layout is Id, TaskId, assignedId, one state byte,
 * then the date.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using US.CloudServer;

namespace US.Todo
{
    ///<summary>
    ///Tracks the state of a reaccuring task
    ///</summary>
    public class ReaccuringTaskState : BaseObject
    {
        /// <summary>
        /// Id and TaskId have private setters, so after construction only CopyFrom and SerializeIn
        /// change them, and neither marks the object dirty for these two.
        /// </summary>
        public int Id { get; private set; }
        public int TaskId { get; private set; }
        int assignedId; 
        /// <summary>
        /// Defaults to New, so a default-constructed state that is never read or set reports New
        /// rather than None.
        /// </summary>
        TaskStates state = TaskStates.New;
        DateTime date;

        ///<summary>
        /// Default Constructor
        ///</summary>
        public ReaccuringTaskState()
        {
        }

        /// <summary>
        /// All fields are set directly, so a freshly built instance is not dirty and raises no
        /// notifications.
        /// </summary>
        public ReaccuringTaskState(int id, int taskId, int accountId, TaskStates state, DateTime date)
        {
            this.Id = id;
            this.TaskId = taskId;
            this.assignedId = accountId;
            this.state = state;
            this.date = date;
        }

        /// <summary>
        /// Reads the source's private fields, so the copy takes the same values without triggering
        /// any setter logic.
        /// </summary>
        public ReaccuringTaskState(ReaccuringTaskState rts)
        {
            this.Id = rts.Id;
            this.TaskId = rts.TaskId;
            this.assignedId = rts.assignedId;
            this.state = rts.state;
            this.date = rts.date;
        }


        ///<summary>
        ///User ID of Person assigned to this task
        ///</summary>
        public int AssignedId
        {
            get { return assignedId; }
            set
            {
                if (assignedId != value)
                {
                    assignedId = value;
                    isDirty = true;
                    OnPropertyChanged("AssignedId");

                }
            }
        }

        ///<summary>
        ///Task State
        ///</summary>
        public TaskStates State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    isDirty = true;
                    OnPropertyChanged("State");
                    // A state change can flip IsComplete too, so both notifications are raised.
                    OnPropertyChanged("IsComplete");
                }
            }
        }

        ///<summary>
        ///TaskState as Int 
        ///</summary>
        public int StateId
        {
            // Returns the enum's byte value widened to int; for example, Complete gives 4.
            get { return (byte)state; }
            set
            {
                // Both sides are cut to their low byte in the default unchecked context, so a
                // value of 260 compares equal to 4. Setting 260 while InProgress stores Complete.
                if ((byte)state != (byte)value)
                {
                    State = (TaskStates)(byte)value;
                }
            }
        }

        ///<summary>
        ///Task state as bool 
        ///</summary>
        public bool IsComplete
        {
            get { return (state == TaskStates.Complete); }
            set
            {
                // Setting true while already Complete, or false while not Complete, changes
                // nothing.
                if (value)
                {
                    if (state != TaskStates.Complete)
                    {
                        state = TaskStates.Complete;
                        isDirty = true;
                        OnPropertyChanged("State");
                        OnPropertyChanged("IsComplete");
                    }
                }
                else if (state == TaskStates.Complete)
                {
                    // Clearing completion always falls back to Assigned, whatever state the task
                    // held before it was completed.
                    state = TaskStates.Assigned;
                    isDirty = true;
                    OnPropertyChanged("State");
                    OnPropertyChanged("IsComplete");
                }
            }
        }

        public DateTime Date
        {
            get { return date; }
            set
            {
                if (date != value)
                {
                    date = value;
                    isDirty = true;
                    OnPropertyChanged("Date");
                }
            }
        }


        /// <summary>
        /// This function is used to copy a reaccuring task state object
        /// </summary>
        /// <param name="rts">Reaccuring task state to copy values from</param>
        public void CopyFrom(ReaccuringTaskState rts)
        {
            // Id and TaskId are copied without dirty tracking. The other three go through their
            // setters, so the object becomes dirty only if one of those differs.
            this.Id = rts.Id;
            this.TaskId = rts.TaskId;
            this.AssignedId = rts.assignedId;
            this.State = rts.state;
            this.Date = rts.date;
        }

        ///<summary>
        /// Serializes a Reaccuring Task state and its values to a binary reader
        ///</summary>
        ///<param name="br">Binary Reader to serialize task from</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public override void SerializeIn(BinaryReader br)
        {
            this.Id = br.ReadInt32();
            this.TaskId = br.ReadInt32();
            this.assignedId = br.ReadInt32();
            // Exactly one byte is read for the state, matching the byte cast used when writing.
            this.state = (TaskStates)br.ReadByte();
            this.date = br.ReadDateTime();
        }

        /// <summary>
        /// Serializes a  reaccuring Task state and its values to a binary write
        /// </summary>
        /// <param name="bw">Binary Writer to serialize task to.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public override void SerializeOut(BinaryWriter bw)
        {
            bw.Write(this.Id);
            bw.Write(this.TaskId);
            bw.Write(assignedId);
            bw.Write((byte)state);
            bw.Write(date);

            // Writing marks the current values as the saved baseline; SerializeIn leaves isDirty
            // unchanged.
            this.isDirty = false;
        }

    }
}
