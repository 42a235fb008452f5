/*
 * A read-only id and name for a sound type, written as an Int32 id followed by a string name.
 */
using US.CloudServer;
using System.IO;

namespace US.Todo
{
    ///<summary>
    /// Sound type
    ///</summary>
    public class SoundType : BaseObject
    {
        int id;
        string name;

        public SoundType()
        {
        }

        public SoundType(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int Id
        {
            get { return id; }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Uses only the id's low byte; for example, id 3 gives NewMessage.
        /// </summary>
        public SoundTypes State { get { return (SoundTypes)(byte)id; } }

        public override void SerializeIn(System.IO.BinaryReader br)
        {
            id = br.ReadInt32();
            name = br.ReadString();
        }

        public override void SerializeOut(System.IO.BinaryWriter bw)
        {
            bw.Write(id);
            bw.WriteString(name);
        }


    }
}
