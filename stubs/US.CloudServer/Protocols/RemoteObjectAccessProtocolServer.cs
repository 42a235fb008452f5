// Stand-in for the Cloud Server library (US.CloudServer), which cannot be had here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using US.OpenServer;
using US.OpenServer.Protocols;

namespace US.CloudServer.Protocols
{
    /// <summary>
    /// Calls the objects in Configuration.Settings (an IDictionary&lt;string, object&gt; by name) for
    /// the client of its session, one request at a time, and sends it the events it subscribed to.
    /// </summary>
    public class RemoteObjectAccessProtocolServer : ProtocolBase
    {
        readonly HashSet<string> subscriptions = new HashSet<string>();

        public static void TriggerEvent(Session session, string objectName, string eventName, params object[] args)
        {
            ProtocolBase protocol;
            if (!session.IsConnected || !session.Protocols.TryGetValue(ValueCodec.PROTOCOL_IDENTIFIER, out protocol))
            {
                return;
            }
            HashSet<string> subscriptions = ((RemoteObjectAccessProtocolServer)protocol).subscriptions;
            lock (subscriptions)
            {
                if (!subscriptions.Contains(objectName + "." + eventName))
                {
                    return;
                }
            }

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = ValueCodec.GetBinaryWriter(ms, RemoteObjectAccessProtocolCommands.Event);
            bw.Write(objectName);
            bw.Write(eventName);
            ValueCodec.Write(bw, args);
            session.Send(ms);
        }

        public override void OnPacketReceived(BinaryReader br)
        {
            RemoteObjectAccessProtocolCommands command = (RemoteObjectAccessProtocolCommands)br.ReadByte();
            int commandId = br.ReadInt32();
            object result = null;
            string error = null;
            try
            {
                result = Execute(command, br.ReadString(), br.ReadString(), br);
            }
            catch (TargetInvocationException ex)
            {
                error = ex.InnerException.Message;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = ValueCodec.GetBinaryWriter(ms, RemoteObjectAccessProtocolCommands.Answer);
            bw.Write(commandId);
            bw.Write(error == null);
            if (error == null)
            {
                ValueCodec.Write(bw, result);
            }
            else
            {
                bw.Write(error);
            }
            Session.Send(ms);
        }

        object Execute(RemoteObjectAccessProtocolCommands command, string objectName, string memberName, BinaryReader br)
        {
            object value = ValueCodec.Read(br);
            object obj;
            if (!((IDictionary<string, object>)Configuration.Settings).TryGetValue(objectName, out obj))
            {
                throw new Exception(string.Format("Unknown object {0}.", objectName));
            }
            IEnumerable<MethodInfo> methods = obj.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(m => !m.IsSpecialName);

            switch (command)
            {
                case RemoteObjectAccessProtocolCommands.GetInterfaceDefinition:
                    return new object[] { methods.Select(m => m.Name).Distinct().ToArray(), obj.GetType().GetEvents().Select(e => e.Name).ToArray() };

                case RemoteObjectAccessProtocolCommands.Subscribe:
                    lock (subscriptions)
                    {
                        foreach (string eventName in (string[])value)
                        {
                            subscriptions.Add(objectName + "." + eventName);
                        }
                    }
                    return null;

                default:
                    object[] args = (object[])value ?? new object[0];
                    MethodInfo method = methods.FirstOrDefault(m => m.Name == memberName && m.GetParameters().Length == args.Length);
                    if (method == null)
                    {
                        throw new Exception(string.Format("Unknown method {0}.{1} with {2} arguments.", objectName, memberName, args.Length));
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (parameters[i].ParameterType == typeof(Session))
                        {
                            args[i] = Session;
                        }
                        else if (args[i] == null && parameters[i].ParameterType.IsValueType)
                        {
                            throw new Exception(string.Format("{0}.{1}: {2} may not be null.", objectName, memberName, parameters[i].Name));
                        }
                    }
                    return method.Invoke(obj, args);
            }
        }
    }
}
