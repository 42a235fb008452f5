/*
 * Describes one sound for an account and a SoundTypes value, with an optional custom file name. It
 * is serialized as Id, AccountId, one type byte, the file name and the file's creation date.
 */
using System;
using System.IO;
using US.CloudServer;

namespace US.Todo
{
    public class SoundDetail : BaseObject
    {
        public int Id { get; private set; }
        public int AccountId { get; private set; }
        public SoundTypes Type { get; private set; }
        string fileName;
        public DateTime DateFileCreated { get; set; }

        public SoundDetail()
        {
        }

        public SoundDetail(int id, int accountId, SoundTypes type, string fileName = null)
        {
            Id = id;
            AccountId = accountId;
            Type = type;
            FileName = fileName;
        }

        /// <summary>
        /// Ids of zero or below count as theme sounds and positive ids as user sounds, so exactly
        /// one of these two properties is true.
        /// </summary>
        public bool IsThemeSound { get { return Id <= 0; } }
        public bool IsUserSound { get { return Id > 0; } }
        public string FileName
        {
            get
            {
                // A null or empty stored name falls back to the type's name; for example, NewItem
                // gives "NewItem.wav".
                if (String.IsNullOrEmpty(fileName))
                {
                    return string.Format("{0}.wav", this.Type.ToString());
                }
                return fileName;
            }
            set
            {
                if (fileName != value)
                {
                    fileName = value;
                    isDirty = true;
                    OnPropertyChanged("FileName");
                }
            }
        }

        public override void SerializeIn(System.IO.BinaryReader br)
        {
            Id = br.ReadInt32();
            AccountId = br.ReadInt32();
            Type = (SoundTypes)br.ReadByte();
            fileName = br.ReadString();
            DateFileCreated = br.ReadDateTime();
        }

        public override void SerializeOut(System.IO.BinaryWriter bw)
        {
            bw.Write(Id);
            bw.Write(AccountId);
            bw.Write((byte)Type);
            // The property is written rather than the field, so a detail with no stored name is
            // written with the derived "<Type>.wav" name and reads back with that name stored.
            bw.WriteString(FileName);
            bw.Write(DateFileCreated);
        }
    }



}
