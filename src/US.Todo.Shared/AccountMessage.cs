/*
 * Carries one message from one account to another, with both account names and the sender's image
 * file name alongside the ids, and reads and writes it on a binary stream. Unlike Account, it uses
 * plain auto-properties, so it raises no change events and its IsDirty flag is never set.
 */
using System;
using System.IO;

namespace US.Todo
{
    public class AccountMessage : BaseObject
    {
        public int Id { get; set; }
        public int ToAccountId { get; set; }
        public int FromAccountId { get; set; }
        public string Message { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateUpdated { get; set; }
        public string ToAccountName { get; set; }
        public string FromAccountName { get; set; }
        public string FromImageFileName { get; set; }

        public AccountMessage()
        {
        }

        /// <summary>
        /// Assigns every property as given, with no checks; null strings stay null.
        /// </summary>
        public AccountMessage(int id, int toAccountId, int fromAccountId, string message,
                              DateTime dateCreated, DateTime dateUpdated,
                              string toAccountName, string fromAccountName, string fromImageFileName)
        {
            Id = id;
            ToAccountId = toAccountId;
            FromAccountId = fromAccountId;
            Message = message;
            DateCreated = dateCreated;
            DateUpdated = dateUpdated;
            ToAccountName = toAccountName;
            FromAccountName = fromAccountName;
            FromImageFileName = fromImageFileName;
        }

        #region Serialization
        /// <summary>
        /// The field order must mirror SerializeOut exactly: id, recipient id, sender id, text, the
        /// two dates, then the three name strings.
        /// </summary>
        public override void SerializeIn(BinaryReader br)
        {
            this.Id = br.ReadInt32();
            this.ToAccountId = br.ReadInt32();
            this.FromAccountId = br.ReadInt32();
            this.Message = br.ReadString();
            this.DateCreated = br.ReadDateTime();
            this.DateUpdated = br.ReadDateTime();
            this.ToAccountName = br.ReadString();
            this.FromAccountName = br.ReadString();
            this.FromImageFileName = br.ReadString();
        }

        /// <summary>
        /// Leaves IsDirty untouched, unlike Account.SerializeOut.
        /// </summary>
        public override void SerializeOut(BinaryWriter bw)
        {
            bw.Write(this.Id);
            bw.Write(this.ToAccountId);
            bw.Write(this.FromAccountId);
            bw.WriteString(this.Message);
            bw.Write(this.DateCreated);
            bw.Write(this.DateUpdated);
            bw.WriteString(this.ToAccountName);
            bw.WriteString(this.FromAccountName);
            bw.WriteString(this.FromImageFileName);
        }
        #endregion
    }
}
