/*
 * Attributes that tag handler methods with a command and call order, and tag fields with a
 * serialization layer. ProtocolMethodAttribute and MethodParameterAttribute implement
 * ICustomAttribute, which MessageListener.Invoke scans for; the four layer attributes implement
 * IPackableLayer, which PackableCache tests against a requested layer.
 */
using System;
using Nettention.Proud;

namespace NetworkCommon
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ProtocolMethodAttribute : Attribute, ICustomAttribute
    {
        /// <summary>
        /// command is taken as object so an enum can be passed; the (int) unbox succeeds only for a
        /// boxed int or an int-based enum and throws InvalidCastException otherwise. Sequence
        /// defaults to First.
        /// </summary>
        public ProtocolMethodAttribute(object command, eMethodSequence sequence = eMethodSequence.First)
        {
            Command = (RmiID)(int)command;
            Sequence = sequence;
        }

        public RmiID Command { get; private set; }

        public eMethodSequence Sequence { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RelayMethodAttribute : ProtocolMethodAttribute
    {
        /// <summary>
        /// Every relay handler reports command 2099 through Command, with its relay protocol held
        /// in RelayCommand.
        /// </summary>
        public RelayMethodAttribute(CommonDefines.RelayProtocol command, eMethodSequence sequence = eMethodSequence.First)
            : base((RmiID)2099, sequence)
        {
            RelayCommand = command;
        }

        public CommonDefines.RelayProtocol RelayCommand { get; private set; }
    }

    /// <summary>
    /// ProtocolMethodAttribute에 추가 정보가 필요한 경우 사용합니다.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MethodParameterAttribute : Attribute, ICustomAttribute
    {
        public MethodParameterAttribute(ePackableArgumentType type)
        {
            ArgumentType = type;
        }

        public ePackableArgumentType ArgumentType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field)]
    public class IsDefaultLayerAttribute : Attribute, IPackableLayer
    {
        public IsDefaultLayerAttribute() { }

        public ePackableLayer Layer { get { return ePackableLayer.Default; } }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field)]
    public class IsSimpleLayerAttribute : Attribute, IPackableLayer
    {
        public IsSimpleLayerAttribute() { }

        public ePackableLayer Layer { get { return ePackableLayer.Simple; } }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field)]
    public class IsDetailLayerAttribute : Attribute, IPackableLayer
    {
        public IsDetailLayerAttribute() { }

        public ePackableLayer Layer { get { return ePackableLayer.Detail; } }
    }

    /// <summary>
    /// The unlayered GetMessage skips fields carrying this attribute; its Layer value still enters
    /// the layered subset test like the others.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field)]
    public class IsNoneLayerAttribute : Attribute, IPackableLayer
    {
        public IsNoneLayerAttribute() { }

        public ePackableLayer Layer { get { return ePackableLayer.None; } }
    }
}
