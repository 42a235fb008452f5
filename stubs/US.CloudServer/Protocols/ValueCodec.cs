// Stand-in for the Cloud Server library (US.CloudServer), which cannot be had here.
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace US.CloudServer.Protocols
{
    internal enum RemoteObjectAccessProtocolCommands : byte
    {
        GetInterfaceDefinition = 1,
        Subscribe,
        Invoke,
        Answer,
        Event
    }

    /// <summary>
    /// Packet headers of protocol 16 and the values it carries, each a type tag then the value.
    /// </summary>
    internal static class ValueCodec
    {
        public const ushort PROTOCOL_IDENTIFIER = 16;

        enum Tag : byte
        {
            Null,
            Bool,
            Byte,
            Int,
            String,
            DateTime,
            Bytes,
            Serializable,
            Array
        }

        public static BinaryWriter GetBinaryWriter(MemoryStream ms, RemoteObjectAccessProtocolCommands command)
        {
            BinaryWriter result = new BinaryWriter(ms, Encoding.UTF8);
            result.Write(PROTOCOL_IDENTIFIER);
            result.Write((byte)command);
            return result;
        }

        public static void Write(BinaryWriter bw, object value)
        {
            switch (value)
            {
                case bool b:
                    bw.Write((byte)Tag.Bool);
                    bw.Write(b);
                    break;
                case byte b:
                    bw.Write((byte)Tag.Byte);
                    bw.Write(b);
                    break;
                case int i:
                    bw.Write((byte)Tag.Int);
                    bw.Write(i);
                    break;
                case string s:
                    bw.Write((byte)Tag.String);
                    bw.Write(s);
                    break;
                case DateTime dt:
                    bw.Write((byte)Tag.DateTime);
                    bw.Write(dt);
                    break;
                case byte[] bytes:
                    bw.Write((byte)Tag.Bytes);
                    bw.WriteBytes(bytes);
                    break;
                case ISerializable o:
                    bw.Write((byte)Tag.Serializable);
                    bw.Write(o.GetType().FullName);
                    o.SerializeOut(bw);
                    break;
                case Array a:
                    bw.Write((byte)Tag.Array);
                    bw.Write(a.GetType().GetElementType().FullName);
                    bw.Write(a.Length);
                    foreach (object item in a)
                    {
                        Write(bw, item);
                    }
                    break;
                default:
                    bw.Write((byte)Tag.Null);
                    break;
            }
        }

        public static object Read(BinaryReader br)
        {
            switch ((Tag)br.ReadByte())
            {
                case Tag.Bool:
                    return br.ReadBoolean();
                case Tag.Byte:
                    return br.ReadByte();
                case Tag.Int:
                    return br.ReadInt32();
                case Tag.String:
                    return br.ReadString();
                case Tag.DateTime:
                    return br.ReadDateTime();
                case Tag.Bytes:
                    return br.ReadBytes(br.ReadInt32());
                case Tag.Serializable:
                    ISerializable o = (ISerializable)Activator.CreateInstance(FindType(br.ReadString()));
                    o.SerializeIn(br);
                    return o;
                case Tag.Array:
                    Array a = Array.CreateInstance(FindType(br.ReadString()), br.ReadInt32());
                    for (int i = 0; i < a.Length; i++)
                    {
                        a.SetValue(Read(br), i);
                    }
                    return a;
                default:
                    return null;
            }
        }

        static Type FindType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name);
                if (type != null)
                {
                    return type;
                }
            }
            throw new TypeLoadException(name);
        }
    }
}
