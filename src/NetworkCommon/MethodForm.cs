/*
 * Binds a command id to a reflected handler method and its parameter types; MessageListener.Invoke
 * calls through Method. All three values are set in the constructor and exposed through getters
 * only, with ParamTypes returning the stored array itself.
 */
using System;
using System.Reflection;
using Nettention.Proud;

namespace NetworkCommon
{
    public class MethodForm
    {
        private RmiID _Key;
        private MethodInfo _Method;
        private Type[] _ParamTypes;

        public MethodForm(RmiID key, MethodInfo method, Type[] paramTypes)
        {
            _Key = key;
            _Method = method;
            _ParamTypes = paramTypes;
        }

        public MethodInfo Method
        {
            get { return _Method; }
        }

        public Type[] ParamTypes
        {
            get { return _ParamTypes; }
        }

        public RmiID Key
        {
            get { return _Key; }
        }
    }
}
