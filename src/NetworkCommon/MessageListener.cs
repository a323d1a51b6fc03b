/*
 * Dispatches network commands to handler methods on one wrapped IMessageListener. The constructor
 * calls _GenerateMethodForm and registers the listener with the SessionManager singleton. Callers
 * fetch a command's handler table with GetMethodList or GetRelayMethodList, where each RmiID maps
 * to handlers ordered by eMethodSequence, then pass each MethodForm to Invoke. AddListener,
 * RemoveListener and Finalization change the SessionManager registration afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using Nettention.Proud;

namespace NetworkCommon
{
    public partial class MessageListener
    {
        /// <summary>
        /// Handler lookup by command; the inner SortedDictionary keeps several handlers for one
        /// command ordered by eMethodSequence, so enumerating it yields them in that key order.
        /// </summary>
        private Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>> _methods;

        /// <summary>
        /// Relay handlers with the same shape; GetRelayMethodList treats a null table as having no
        /// handlers.
        /// </summary>
        private Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>> _relayMethods;

        private IMessageListener _listener;

        public MessageListener(IMessageListener listener)
        {
            Initialize(listener);
        }
        public IMessageListener Listener
        {
            get { return _listener; }
        }

        /// <summary>
        /// Throws if a listener is already set, so one instance wraps one listener;
        /// _GenerateMethodForm runs before the listener is registered with SessionManager.
        /// </summary>
        private void Initialize(IMessageListener listener)
        {
            if (_listener != null) throw new InvalidOperationException();
            _listener = listener;

            _GenerateMethodForm(_listener);
            SessionManager.Instance.AddListener(_listener);
        }

        /// <summary>
        /// Returns quietly when no listener is set, unlike RemoveListener, and goes through
        /// SessionManager.Instance rather than Instance_noneCreate.
        /// </summary>
        public void Finalization()
        {
            if (_listener == null) return;
            SessionManager.Instance.RemoveListener(_listener);
        }

        public void AddListener()
        {
            if (_listener == null) throw new NullReferenceException();
            SessionManager.Instance.AddListener(_listener);
        }

        public void RemoveListener()
        {
            if (_listener == null) throw new NullReferenceException();
            // Removal is skipped when Instance_noneCreate returns null.
            if (SessionManager.Instance_noneCreate != null)
                SessionManager.Instance_noneCreate.RemoveListener(_listener);
        }

        /// <summary>
        /// When cmd has no entry this returns false with method set to null, as
        /// Dictionary.TryGetValue does.
        /// </summary>
        public bool GetMethodList(RmiID cmd, out SortedDictionary<eMethodSequence, MethodForm> method)
        {
            return _methods.TryGetValue(cmd, out method);
        }

        public bool GetRelayMethodList(RmiID cmd, out SortedDictionary<eMethodSequence, MethodForm> method)
        {
            if (_relayMethods == null)
            {
                method = null;
                return false;
            }

            return _relayMethods.TryGetValue(cmd, out method);
        }

        public Message InvokeMessage { get; private set; }

        /// <summary>
        /// Records the message in InvokeMessage, which is never cleared afterwards, then calls the
        /// handler on the wrapped listener.
        /// </summary>
        public void Invoke(RmiID command, MethodForm method, Message message, object[] objects)
        {
            InvokeMessage = message;

            try
            {
                ProtocolMethodAttribute protocolMethodAttr = null;
                MethodParameterAttribute argumentTypeAttr = null;

                // Keeps the first MethodParameterAttribute and the first ProtocolMethodAttribute
                // among attributes that implement ICustomAttribute.
                foreach (var attr in method.Method.GetCustomAttributes(typeof(ICustomAttribute), true))
                {
                    if (argumentTypeAttr == null)
                        argumentTypeAttr = attr as MethodParameterAttribute;

                    if (protocolMethodAttr == null)
                        protocolMethodAttr = attr as ProtocolMethodAttribute;
                }

                // Without MethodParameterAttribute, or when it says Receive, the handler gets the
                // decoded objects; any other argument type invokes it with no arguments, so such a
                // handler must take no parameters or MethodInfo.Invoke throws a parameter count
                // mismatch.
                if (argumentTypeAttr == null || (argumentTypeAttr != null && argumentTypeAttr.ArgumentType == ePackableArgumentType.Receive))
                {
                    try
                    {
                        // An exception thrown inside the handler arrives wrapped in
                        // TargetInvocationException, as MethodInfo.Invoke reports it.
                        method.Method.Invoke(_listener, objects);
                    }
                    catch (Exception err)
                    {
                        throw err;
                    }
                    
                }
                else
                {
                    method.Method.Invoke(_listener, null);
                }

            }
            catch (Exception e)
            {
                throw;
            }
        }
    }
}
