using System;

namespace US.OpenServer.Protocols
{
    public class ProtocolConfiguration
    {
        public ProtocolConfiguration(ushort id, Type type)
        {
            Id = id;
            Type = type;
        }

        public ushort Id { get; }
        /// <summary>
        /// Must derive from ProtocolBase and have a public parameterless constructor, because
        /// Session creates it with Activator.CreateInstance.
        /// </summary>
        public Type Type { get; }

        /// <summary>What the hosting program hands the protocols created from this configuration.</summary>
        public object Settings { get; set; }
    }
}
