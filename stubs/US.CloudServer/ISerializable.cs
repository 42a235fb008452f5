// Stand-in for the Cloud Server library (US.CloudServer), which cannot be had here.
using System.IO;

namespace US.CloudServer
{
    /// <summary>
    /// An object that writes itself to and reads itself from a binary stream, so it can travel
    /// as an argument, a return value or an event parameter of a remote object.
    /// </summary>
    public interface ISerializable
    {
        void SerializeIn(BinaryReader br);
        void SerializeOut(BinaryWriter bw);
    }
}
