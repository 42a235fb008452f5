/*
 * A read-only id and name for a schedule type, serialized as an Int32 id followed by a string
 * name. Type exposes the id as a ScheduleTypes value.
 */
using System;
using System.IO;
using US.CloudServer;

namespace US.Todo
{
    ///<summary>
    /// Schedule type
    ///</summary>
    public class ScheduleType : BaseObject
    {
        int id;
        string name;

        public ScheduleType()
        {
        }

        public ScheduleType(int id, string name)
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
        /// Only the id's low byte is kept before the cast, so ids 2 and 258 both give Daily.
        /// </summary>
        public ScheduleTypes Type { get { return (ScheduleTypes)(byte)id; } }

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
