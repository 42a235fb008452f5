using System;
using System.Threading.Tasks;

namespace US.Todo
{
    ///<summary>
    /// Defines the state of a task.
    ///</summary>
    public enum TaskStates : byte
    {
        ///<summary>
        /// No state - error
        ///</summary>
        None = 0,
        ///<summary>
        /// Task is new.
        ///</summary>
        New,
        ///<summary>
        /// Task has been assigned to User
        ///</summary>
        Assigned,
        ///<summary>
        /// Task is in Progress
        ///</summary>
        InProgress,
        ///<summary>
        /// Task is complete
        ///</summary>
        Complete
    }

    ///<summary>
    /// Defines the types of Schedules.
    ///</summary>
    public enum ScheduleTypes : byte
    {
        ///<summary>
        /// No Schedule - error
        ///</summary>
        None = 0,
        ///<summary>
        /// Schedule that runs once.
        ///</summary>
        Once,
        ///<summary>
        /// Schedule thats runs daily.
        ///</summary>
        Daily,
        ///<summary>
        /// Schedule that runs weekly.
        ///</summary>
        Weekly,
        ///<summary>
        /// Schedule that runs monthly.
        ///</summary>
        Monthly,
        ///<summary>
        /// Schedule that runs yearly.
        ///</summary>
        Yearly
    }

    ///<summary>
    /// Defines the types of sounds.
    ///</summary>
    public enum SoundTypes : byte
    {
        /// <summary>
        /// Values are spelled out because SoundType.State casts its stored int id to this enum
        /// through a byte, so each number here must equal the id of the matching sound type record.
        /// Renumbering or inserting members would remap existing ids.
        /// </summary>
        None = 0,
        Online = 1,
        Offline = 2,
        NewMessage = 3,
        NewInvitiation = 4,
        NewItem = 5,
        ItemUpdated = 6,
        ItemComplete = 7,
        ItemDeleted = 8
    }
}
