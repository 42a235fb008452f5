// Stand-in for the Cloud Server library (US.CloudServer), which cannot be had here.
namespace US.CloudServer
{
    /// <summary>
    /// The name, method names and event names of an object a server offers for remote access.
    /// </summary>
    public class ObjectInterfaceDefinition
    {
        public string Name { get; set; }
        public string[] MethodNames { get; set; }
        public string[] EventNames { get; set; }
    }
}
