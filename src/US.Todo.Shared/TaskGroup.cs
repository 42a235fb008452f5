using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using US.CloudServer;

namespace US.Todo
{
    ///<summary>
    /// Defines a group to which tasks belong to
    ///</summary>
    public class TaskGroup : BaseObject
    {
        ///<summary>
        ///Identification Number
        ///</summary>
        public int Id { get; private set; }
        int accountId;
        string name;
        DateTime dateCreated;
        DateTime dateUpdated;

        ///<summary>
        ///Constructor
        ///</summary>
        public TaskGroup()
        {
        }

        ///<summary>
        ///Constructor
        ///</summary>
        ///<param name="group">Task Group to copy</param>
        public TaskGroup(TaskGroup group)
        {
            // Fields are copied directly, so the copy raises no notifications and isDirty keeps
            // its default.
            Id = group.Id;
            this.accountId = group.accountId;
            this.name = group.name;
            this.dateCreated = group.dateCreated;
            this.dateUpdated = group.dateUpdated;
        }

        ///<summary>
        ///Constructor
        ///</summary>
        ///
        ///<param name="id">Task group id</param>
        ///<param name="accountId">Account id</param>
        ///<param name="name">Task group name</param>
        ///<param name="dateCreated">Date Created</param>
        ///<param name="dateUpdated">Date Updated</param>
        public TaskGroup(int id,
            int accountId,
            string name,
            DateTime dateCreated, 
            DateTime dateUpdated)
        {
            Id = id;
            this.accountId = accountId;
            this.name = name;
            this.dateCreated = dateCreated;
            this.dateUpdated = dateUpdated;
        }

        ///<summary>
        /// Identifies account that defined this Task Group
        ///</summary>
        public int AccountId
        {
            get { return accountId; }
            set
            {
                if (accountId != value)
                {
                    accountId = value;
                    isDirty = true;
                    OnPropertyChanged("AccountId");

                }
            }
        }

        ///<summary>
        /// Task Group Name/Title
        ///</summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Strings compare by value, so assigning an equal string, or null over null,
                // neither marks the group dirty nor notifies.
                if (name != value)
                {
                    name = value;
                    isDirty = true;
                    OnPropertyChanged("Name");
                }
            }
        }
        ///<summary>
        ///Represents DateTime when group was created
        ///</summary>
        public DateTime DateCreated { 
            get
            {
                return dateCreated;
            }
            set
            {
                if(dateCreated!= value)
                {
                    dateCreated = value;
                    isDirty = true;
                    OnPropertyChanged("DateCreated");
                }
            }
        }

        ///<summary>
        ///Represents DateTime when group was updated
        ///</summary>
        public DateTime DateUpdated
        {
            get
            {
                return dateUpdated;
            }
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

        /// <summary>
        /// This function is used to copy task group object
        /// </summary>
        /// <param name="group">Group to copy values from</param>
        public void CopyFrom(TaskGroup group)
        {

            // Id has a private setter and raises no notification; the rest go through their
            // setters and notify only when a value differs.
            this.Id = group.Id;
            this.AccountId = group.accountId;
            this.Name = group.name;
            this.DateCreated = group.dateCreated;
            this.DateUpdated = group.dateUpdated;
            // The setters above may have set isDirty; clearing it last means the group reports no
            // pending changes after a copy.
            this.isDirty = false;
        }

        ///<summary>
        /// Serializes a Task Group and it's values from a binary reader
        ///</summary>
        ///<param name="br">Binary Reader</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public override void SerializeIn(BinaryReader br)
        {
            // Order must mirror SerializeOut: Id, account, name, created, updated. Fields are
            // assigned directly, so no notifications are raised and isDirty is left as it was.
            this.Id  = br.ReadInt32();
            this.accountId = br.ReadInt32();
            this.name = br.ReadString();
            this.dateCreated = br.ReadDateTime();
            this.dateUpdated = br.ReadDateTime();
        }

        ///<summary>
        /// Serializes a Task Group and it's values to a binary writer
        ///</summary>
        ///<param name="bw">Binary writer.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public override void SerializeOut(BinaryWriter bw)
        {
            bw.Write(this.Id);
            bw.Write(this.accountId);
            bw.WriteString(this.name);
            bw.Write(dateCreated);
            bw.Write(dateUpdated);
            // Writing counts as saving, so pending changes are cleared.
            this.isDirty = false;
        }

        public override string ToString()
        {
            // Returns null if no name has been set.
            return name;
        }

        public static String CALENDAR = "Calendar";
    }
}
