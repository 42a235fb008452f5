using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using US.CloudServer;

namespace US.Todo
{
    ///<summary>
    /// Defines a object containing a Task Group invitation.
    /// Used by Task receiver to acept invitations.
    ///</summary>
    public class TaskGroupInvitation : BaseObject
    {
        ///<summary>
        ///ID of the user inviting.
        ///</summary>
        public int InvitorId { get; set; }
        ///<summary>
        ///Name of the user inviting.
        ///</summary>
        public String Invitor { get; set; }
        ///<summary>
        /// Image file name of the user inviting. 
        ///</summary>
        public String InvitorImageFileName { get; set; }
        ///<summary>
        /// Date the invitation was received.
        ///</summary>
        public DateTime DateInvited { get; set; }

        ///<summary>
        /// Task Group the user has been invited to.
        ///</summary>
        public TaskGroup TaskGroup { get; set; }
        ///<summary>
        ///Constructor
        ///</summary>
        public TaskGroupInvitation()
        {
        }
        ///<summary>
        ///Constructor
        ///</summary>
        ///<param name="invitorId">ID of inviting.</param>
        ///<param name="invitor">Name of Inviting.</param>
        ///<param name="invitorImageFileName">Image of inviting.</param>
        ///<param name="dateInvited">Date inviting was sent.</param>
        ///<param name="taskGroup">Task Group the user is invited to.</param>
        public TaskGroupInvitation(int invitorId, String invitor, String invitorImageFileName, DateTime dateInvited, TaskGroup taskGroup)
        {
            // The group is stored by reference, so later edits to it show through this invitation.
            this.InvitorId = invitorId;
            this.Invitor = invitor;
            this.InvitorImageFileName = invitorImageFileName;
            this.DateInvited = dateInvited;
            this.TaskGroup = taskGroup;

        }

        ///<summary>
        ///Serializes the Task Group Invitation and its values from a binary reader
        ///</summary>
        ///<param name="br">Binary Reader</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2118:ReviewSuppressUnmanagedCodeSecurityUsage")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public override void SerializeIn(BinaryReader br)
        {
            // Order must mirror SerializeOut: inviter id, name, image file name, date, then the
            // group's own fields.
            this.InvitorId = br.ReadInt32();
            this.Invitor = br.ReadString();
            this.InvitorImageFileName = br.ReadString();
            this.DateInvited = br.ReadDateTime();

            // A new TaskGroup replaces any earlier one on every read and consumes its fields from
            // the same stream, directly after the invitation's own values.
            this.TaskGroup = new TaskGroup();
            this.TaskGroup.SerializeIn(br);

        }
        ///<summary>
        ///Serializes the Task Group Invitation and its values to a  binary writer
        ///</summary>
        ///<param name="bw">Binary Writer</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes", MessageId = "0#", Justification = "This is mutable object")]
        public override void SerializeOut(BinaryWriter bw)
        {
            bw.Write(this.InvitorId);
            bw.WriteString(this.Invitor);
            bw.WriteString(this.InvitorImageFileName);
            bw.Write(this.DateInvited);

            // TaskGroup must be set before writing; if it is null the exception comes after the
            // first four values are already in the stream. Unlike the group itself, this method
            // clears no dirty flag here.
            this.TaskGroup.SerializeOut(bw);
        }
    }
}
