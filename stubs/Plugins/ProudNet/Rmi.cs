// Stand-in replacement for the ProudNet library: proxies send messages through the host they are
// attached to; stubs get each received message from the host's FrameMove on the caller's thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Nettention.Proud
{
    public class ReceivedMessage
    {
        internal ReceivedMessage(HostID remote, Message message)
        {
            RemoteHostID = remote;
            ReadOnlyMessage = message;
        }

        public HostID RemoteHostID { get; private set; }
        public Message ReadOnlyMessage { get; private set; }
    }

    public class RmiProxy
    {
        public bool enableNotifySendByProxy;
        internal RmiHost host;

        public virtual RmiID[] GetRmiIDList()
        {
            return new RmiID[0];
        }

        /// <summary>Sends the message as written (it already starts with its RmiID).</summary>
        public bool RmiSend(HostID[] remotes, RmiContext rmiContext, Message msg, string rmiName, RmiID rmiID)
        {
            return host != null && host.Send(remotes, msg);
        }
    }

    public class RmiStub
    {
        public bool enableNotifyCallFromStub;
        public bool enableStubProfiling;

        public virtual RmiID[] GetRmiIDList
        {
            get { return new RmiID[0]; }
        }

        /// <summary>Returns true when the message was handled; later stubs then don't see it.</summary>
        public virtual bool ProcessReceivedMessage(ReceivedMessage pa, object hostTag)
        {
            return false;
        }

        public void ShowUnknownHostIDWarning(HostID remote)
        {
            Console.Error.WriteLine("ProudNet: message from unknown host " + remote);
        }
    }

    /// <summary>What NetClient and NetServer share: attached proxies and stubs and the event queue
    /// that network threads fill and FrameMove empties on the caller's thread.</summary>
    public abstract class RmiHost
    {
        public Action<HostID, Exception> ExceptionHandler;

        readonly List<RmiStub> _stubs = new List<RmiStub>();
        readonly ConcurrentQueue<Action> _events = new ConcurrentQueue<Action>();

        public void AttachProxy(RmiProxy proxy)
        {
            proxy.host = this;
        }

        public void AttachStub(RmiStub stub)
        {
            _stubs.Add(stub);
        }

        public virtual void FrameMove()
        {
            Action action;
            while (_events.TryDequeue(out action))
                action();
        }

        internal abstract bool Send(HostID[] remotes, Message msg);

        internal void Post(Action action)
        {
            _events.Enqueue(action);
        }

        internal void PostMessage(HostID remote, byte[] data)
        {
            Post(() =>
            {
                var received = new ReceivedMessage(remote, new Message(data));
                foreach (var stub in _stubs)
                {
                    try
                    {
                        if (stub.ProcessReceivedMessage(received, null))
                            break;
                    }
                    catch (Exception e) when (ExceptionHandler != null)
                    {
                        ExceptionHandler(remote, e);
                    }
                }
            });
        }
    }
}
