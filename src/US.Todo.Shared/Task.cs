using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using US.CloudServer;

namespace US.Todo
{
    /// <summary>
    /// Defines a task for a user
    /// </summary>
    public class Task : BaseObject
    {
        int id;
        int ownerId;
        int assignedId;
        int groupId;
        TaskStates state = TaskStates.New;
        string text;
        short sortOrder;
        short sortOrderEx;
        DateTime dateCreated;
        DateTime dateUpdated;
        DateTime dateStateUpdated;
        Schedule schedule;

        public Task()
        {
        }

        /// <summary>
        /// The task must not be null. Schedule is copied through its own copy constructor, so edits
        /// to the new task's schedule do not reach the source.
        /// </summary>
        public Task(Task task)
        {
            this.id = task.id;
            this.ownerId = task.ownerId;
            this.assignedId = task.assignedId;
            this.groupId = task.groupId;
            this.state = task.state;
            this.text = task.text;
            this.sortOrder = task.sortOrder;
            this.sortOrderEx = task.sortOrderEx;
            this.dateCreated = task.dateCreated;
            this.dateUpdated = task.dateUpdated;
            this.dateStateUpdated = task.dateStateUpdated;
            this.GroupName = task.GroupName;

            if (task.schedule != null)
            {
                this.schedule = new Schedule(task.schedule);
            }
        }
        /// <summary>
        /// Constructor to create a new task from a schema
        /// </summary>
        /// <param name="ownerId">Owner of a task, also assigned task</param>
        /// <param name="groupId">Task group</param>
        /// <param name="sortOrder"> Sqlite always sort data by row id,  we need to explicitly define sort order</param>
        /// <param name="sortOrderEx">We also need ability to sort it down the road</param>
        public Task(int ownerId, int groupId, short sortOrder, short sortOrderEx)
            : this(0,
                ownerId,
                ownerId,
                groupId,
                TaskStates.Assigned,
                String.Empty,
                sortOrder,
                sortOrderEx,
                DateTime.Now,
                DateTime.Now,
                DateTime.Now)
        {
        }

        /// <summary>
        /// Fields are set directly, so no change notifications are raised and isDirty is untouched.
        /// Schedule stays null and so does GroupName.
        /// </summary>
        public Task(int id,
            int ownerId,
            int assignedId,
            int groupId,
            TaskStates state,
            string text,
            short sortOrder,
            short sortOrderEx,
            DateTime dateCreated,
            DateTime dateUpdated,
            DateTime dateStateUpdated)
        {
            this.id = id;
            this.ownerId = ownerId;
            this.assignedId = assignedId;
            this.groupId = groupId;
            this.state = state;
            this.text = text;
            this.sortOrder = sortOrder;
            this.sortOrderEx = sortOrderEx;
            this.dateCreated = dateCreated;
            this.dateUpdated = dateUpdated;
            this.dateStateUpdated = dateStateUpdated;
        }
        ///<summary>
        ///True when the task has no identification number yet
        ///</summary>
        public bool IsNew
        {
            // The owner/group constructor passes 0 as the id, so tasks built that way report IsNew
            // until an Id is assigned.
            get { return (id == 0); }
        }

        ///<summary>
        ///Identification Number
        ///</summary>
        public int Id
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    isDirty = true;
                    OnPropertyChanged("Id");
                }
            }
        }
        ///<summary>
        /// User which owns the task
        /// When a task is being created - assigned is the same as owner Id
        ///</summary>
        public int OwnerId
        {
            get { return ownerId; }
            set
            {
                if (ownerId != value)
                {
                    ownerId = value;
                    isDirty = true;
                    OnPropertyChanged("OwnerId");

                }
            }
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
                    // IsComplete is derived from State, so bindings to it are notified as well.
                    OnPropertyChanged("IsComplete");
                }
            }
        }

        ///<summary>
        ///TaskState as Int 
        ///</summary>
        public int StateId
        {
            // Values pass through a byte cast, so out-of-range ints wrap; e.g. 257 becomes 1.
            // Setting 257 while the state is 1 is treated as no change.
            get { return (byte)state; }
            set
            {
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
            get { return (state == TaskStates.Complete ); }  
            set
            {
                // Setting false only moves a Complete task back to Assigned. Any other state is
                // left unchanged.
                if (value)
                    State =  TaskStates.Complete ;
                else if (state == TaskStates.Complete)
                {
                    State = TaskStates.Assigned;
                }
            }
        }

        ///<summary>
        ///Task Group ID
        ///</summary>
        public int GroupId
        {
            get { return groupId; }
            set
            {
                if (groupId != value)
                {
                    groupId = value;
                    isDirty = true;
                    OnPropertyChanged("GroupId");
                }
            }
        }

        ///<summary>
        ///Name of the task group
        ///</summary>
        public string GroupName { get; set; }

        ///<summary>
        ///Actual task text content/body
        ///</summary>
        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;
                    isDirty = true;
                    OnPropertyChanged("Text");
                }
            }
        }

        ///<summary>
        ///Sql lite always sorts by row id - we have no control of it
        ///SortOrder defines order
        ///</summary>
        public short SortOrder
        {
            get { return sortOrder; }
            set
            {
                if (sortOrder != value)
                {
                    sortOrder = value;
                    isDirty = true;
                    OnPropertyChanged("SortOrder");
                }
            }
        }

        ///<summary>
        ///Sql lite always sorts by row id - we have no control of it
        ///SortOrderEx defines extended order (sub-tasks)
        ///</summary>
        public short SortOrderEx
        {
            get { return sortOrderEx; }
            set
            {
                if (sortOrderEx != value)
                {
                    sortOrderEx = value;
                    isDirty = true;
                    OnPropertyChanged("SortOrderEx");
                }
            }
        }

        ///<summary>
        ///Represents DateTime when task was created
        ///</summary>
        public DateTime DateCreated
        {
            get { return dateCreated; }
            set
            {
                if (dateCreated != value)
                {
                    dateCreated = value;
                    isDirty = true;
                    OnPropertyChanged("DateCreated");
                }
            }
        }

        public DateTime DateUpdated
        {
            get { return dateUpdated; }
            set
            {
                if (dateUpdated != value)
                {
                    dateUpdated = value;
                    isDirty = true;
                    OnPropertyChanged("DateUpdated");
                }
            }
        }

        ///<summary>
        ///Represents DateTime when task state was updated
        ///</summary>
        public DateTime DateStateUpdated
        {
            get { return dateStateUpdated; }
            set
            {
                if (dateStateUpdated != value)
                {
                    dateStateUpdated = value;
                    isDirty = true;
                    OnPropertyChanged("DateStateUpdated");
                }
            }
        }

        public Schedule Schedule
        {
            get { return schedule; }
            set
            {
                // This compares references. Assigning a different instance with equal values still
                // marks the task dirty. ScheduleString is derived, so it is notified too.
                if (schedule != value)
                {
                    schedule = value;
                    isDirty = true;
                    this.OnPropertyChanged("Schedule");
                    this.OnPropertyChanged("ScheduleString");
                }
            }
        }

        /// <summary>
        /// Shown in place of a description when there is no schedule.
        /// </summary>
        public string ScheduleString
        {
            get
            {
                if (schedule != null)
                {
                    return schedule.ShortDescription;
                }
                else
                {
                    return "Not scheduled";
                }
            }
        }

        /// <summary>
        /// This function is used to copy task object
        /// </summary>
        /// <param name="task"></param>
        public void CopyFrom(Task task)
        {
            // Copies go through the setters so bindings receive change notifications; isDirty is
            // reset afterwards. The Schedule instance is shared with the source, unlike in the
            // copy constructor. GroupName raises no notification.
            this.Id = task.id;
            this.OwnerId = task.ownerId;
            this.AssignedId = task.assignedId;
            this.GroupId = task.groupId;
            this.State = task.state;
            this.Text = task.text;
            this.SortOrder = task.sortOrder;
            this.SortOrderEx = task.sortOrderEx;
            this.DateCreated = task.dateCreated;
            this.DateUpdated = task.dateUpdated;
            this.DateStateUpdated = task.dateStateUpdated;
            this.Schedule = task.schedule;
            this.GroupName = task.GroupName;

            //copied values come from an already stored task, so they are not pending changes
            this.isDirty = false;
        }

        ///<summary>
        /// Serializes a Task and its values to a binary reader
        ///</summary>
        ///<param name="br">Binary Reader to serialize task from</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public override void SerializeIn(BinaryReader br)
        {
            // The read order must match SerializeOut exactly, ending with GroupName, then a
            // schedule flag and the schedule itself.
            this.id = br.ReadInt32();
            this.ownerId = br.ReadInt32();
            this.assignedId = br.ReadInt32();
            this.groupId = br.ReadInt32();
            this.state = (TaskStates)br.ReadByte();
            this.text = br.ReadString();
            this.sortOrder = br.ReadInt16();
            this.sortOrderEx = br.ReadInt16();
            this.dateCreated = br.ReadDateTime();
            this.dateUpdated = br.ReadDateTime();
            this.dateStateUpdated = br.ReadDateTime();
            this.GroupName = br.ReadString();
            Boolean hasSchedule = br.ReadBoolean();
            // When the flag is false, any schedule already on this instance is kept. A new Task
            // stays unscheduled.
            if (hasSchedule)
            {
                this.schedule = new Schedule();
                this.schedule.SerializeIn(br);
            }
        }
        /// <summary>
        /// Serializes a task and its values to a binary write
        /// </summary>
        /// <param name="bw">Binary Writer to serialize task to.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public override void SerializeOut(BinaryWriter bw)
        {
            bw.Write(id);
            bw.Write(ownerId);
            bw.Write(assignedId);
            bw.Write(groupId);
            bw.Write((byte)state);
            bw.WriteString(text);
            bw.Write(sortOrder);
            bw.Write(sortOrderEx);
            bw.Write(dateCreated);
            bw.Write(dateUpdated);
            bw.Write(dateStateUpdated);
            bw.WriteString(GroupName);
            // The boolean flag lets the reader know whether schedule bytes follow.
            if (schedule == null)
            {
                bw.Write(false);
            }
            else
            {
                bw.Write(true);
                schedule.SerializeOut(bw);
            }
            // Writing marks the task as saved, as Schedule.SerializeOut does.
            this.isDirty = false;
        }
        
        public override string ToString()
        {
            // Returns the text for display. It is null when Text was never set.
            return text;
        }
    }
}
