// Stand-in for the Cloud Server library (US.CloudServer), which cannot be had here.
using System;

namespace US.CloudServer
{
    public delegate void OnCompleteDelegate(int commandId, object returnValue, Exception ex);

    public delegate void EventTriggeredHandler(ObjectInterfaceDefinition oid, Event e, object[] parameters);
}
