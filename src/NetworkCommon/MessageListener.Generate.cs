using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nettention.Proud;

namespace NetworkCommon
{
    public partial class MessageListener
    {
        /// <summary>
        /// Builds the handler tables of the listener's type once (ClientMethodFormCache keeps them):
        /// [ProtocolMethod] methods by Command, [RelayMethod] methods by their inner RelayCommand,
        /// each ordered by Sequence. Base-class handlers count too, private ones included.
        /// </summary>
        private void _GenerateMethodForm(IMessageListener listener)
        {
            Type type = listener.GetType();
            if (ClientMethodFormCache.GetMethodsForm(type, out _methods, out _relayMethods))
                return;

            _methods = new Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>>();
            _relayMethods = new Dictionary<RmiID, SortedDictionary<eMethodSequence, MethodForm>>();

            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (var method in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    foreach (ProtocolMethodAttribute attr in method.GetCustomAttributes(typeof(ProtocolMethodAttribute), true))
                    {
                        var relay = attr as RelayMethodAttribute;
                        var table = relay != null ? _relayMethods : _methods;
                        RmiID key = relay != null ? (RmiID)relay.RelayCommand : attr.Command;
                        Type[] paramTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();

                        SortedDictionary<eMethodSequence, MethodForm> forms;
                        if (!table.TryGetValue(key, out forms))
                        {
                            forms = new SortedDictionary<eMethodSequence, MethodForm>();
                            table.Add(key, forms);
                        }
                        // A derived class's handler is met first and keeps its place.
                        if (!forms.ContainsKey(attr.Sequence))
                            forms.Add(attr.Sequence, new MethodForm(key, method, paramTypes.Length > 0 ? paramTypes : null));
                    }
                }
            }

            ClientMethodFormCache.AddMethodsForm(type, _methods, _relayMethods);
        }
    }
}
