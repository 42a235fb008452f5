/*
 * A read-only id and name for a task state, written as an Int32 id followed by a string name.
 * ToString returns the name for display.
 */
using US.CloudServer;
using System.IO;
using System.Threading.Tasks;

namespace US.Todo
{
    ///<summary>
    /// Task state
    ///</summary>
    public class TaskState : BaseObject
    {
        int id;
        string name;

        public TaskState()
        {
        }

        public TaskState(int id, string name)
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
        /// Uses only the id's low byte, so id 4 maps to Complete, and 260 does too.
        /// </summary>
        public TaskStates State { get { return (TaskStates)(byte)id; } }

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

        public override string ToString()
        {
            return name; 

        }
    }
}
