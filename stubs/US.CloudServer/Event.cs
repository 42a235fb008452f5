// Stand-in for the Cloud Server library (US.CloudServer), which cannot be had here.
namespace US.CloudServer
{
    public class Event
    {
        internal Event(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
