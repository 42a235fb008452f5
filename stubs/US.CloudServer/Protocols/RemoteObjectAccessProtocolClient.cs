// Stand-in for the Cloud Server library (US.CloudServer), which cannot be had here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using US.OpenServer.Protocols;

namespace US.CloudServer.Protocols
{
    public class RemoteObjectAccessProtocolClient : ProtocolBase
    {
        const int TIMEOUT = 60000;
        const string CLOSED = "The connection is closed.";

        int lastCommandId;
        bool closed;
        readonly Dictionary<int, TaskCompletionSource<object>> pending = new Dictionary<int, TaskCompletionSource<object>>();
        readonly ConcurrentDictionary<string, Action<Event, object[]>> subscriptions = new ConcurrentDictionary<string, Action<Event, object[]>>();

        public ObjectInterfaceDefinition GetInterfaceDefinition(string name)
        {
            object[] names = (object[])Call(RemoteObjectAccessProtocolCommands.GetInterfaceDefinition, name, "", null);
            return new ObjectInterfaceDefinition { Name = name, MethodNames = (string[])names[0], EventNames = (string[])names[1] };
        }

        public void Subscribe(ObjectInterfaceDefinition oid, string[] eventNames, EventTriggeredHandler handler)
        {
            subscriptions[oid.Name] = (e, parameters) => handler(oid, e, parameters);
            Call(RemoteObjectAccessProtocolCommands.Subscribe, oid.Name, "", eventNames);
        }

        public object InvokeMethod(ObjectInterfaceDefinition oid, string methodName, object[] args)
        {
            return Call(RemoteObjectAccessProtocolCommands.Invoke, oid.Name, methodName, args);
        }

        public int InvokeMethod(ObjectInterfaceDefinition oid, string methodName, OnCompleteDelegate onComplete, object[] args)
        {
            int commandId = Interlocked.Increment(ref lastCommandId);
            Request(commandId, RemoteObjectAccessProtocolCommands.Invoke, oid.Name, methodName, args).ContinueWith(
                t => onComplete(commandId, t.IsFaulted ? null : t.Result, t.IsFaulted ? t.Exception.InnerException : null),
                TaskScheduler.Default);
            return commandId;
        }

        object Call(RemoteObjectAccessProtocolCommands command, string objectName, string memberName, object value)
        {
            Task<object> task = Request(Interlocked.Increment(ref lastCommandId), command, objectName, memberName, value);
            if (Task.WaitAny(new Task[] { task }, TIMEOUT) < 0)
            {
                throw new TimeoutException(string.Format("No answer from the server to {0} {1}.", objectName, memberName));
            }
            return task.GetAwaiter().GetResult();
        }

        Task<object> Request(int commandId, RemoteObjectAccessProtocolCommands command, string objectName, string memberName, object value)
        {
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
            lock (pending)
            {
                if (closed)
                {
                    throw new Exception(CLOSED);
                }
                pending.Add(commandId, tcs);
            }

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = ValueCodec.GetBinaryWriter(ms, command);
            bw.Write(commandId);
            bw.Write(objectName);
            bw.Write(memberName);
            ValueCodec.Write(bw, value);
            Session.Send(ms);
            return tcs.Task;
        }

        public override void OnPacketReceived(BinaryReader br)
        {
            if ((RemoteObjectAccessProtocolCommands)br.ReadByte() == RemoteObjectAccessProtocolCommands.Answer)
            {
                int commandId = br.ReadInt32();
                TaskCompletionSource<object> tcs;
                lock (pending)
                {
                    tcs = pending[commandId];
                    pending.Remove(commandId);
                }
                if (br.ReadBoolean())
                {
                    tcs.SetResult(ValueCodec.Read(br));
                }
                else
                {
                    tcs.SetException(new Exception(br.ReadString()));
                }
            }
            else
            {
                Action<Event, object[]> raise = subscriptions[br.ReadString()];
                Event e = new Event(br.ReadString());
                object[] parameters = (object[])ValueCodec.Read(br);
                ThreadPool.QueueUserWorkItem(state => raise(e, parameters));
            }
        }

        public override void Close()
        {
            lock (pending)
            {
                closed = true;
                foreach (TaskCompletionSource<object> tcs in pending.Values)
                {
                    tcs.SetException(new Exception(CLOSED));
                }
                pending.Clear();
            }
            base.Close();
        }
    }
}
