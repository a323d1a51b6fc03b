/*
 * Serializes payload classes by reflection. Packable.GetMessage writes a command id and then field
 * values: either every instance field not marked IsNoneLayer, or, for a nonzero layer, a layer
 * byte and only the fields whose layer attribute falls within that layer. SetMessage reads the
 * layer byte back and fills the same layered list. Field lists are built once per type, or per
 * type and layer, and kept in static dictionaries; only values travel, so reader and writer must
 * walk the same fields in the same order.
 */
using Nettention.Proud;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace NetworkCommon
{
    /// <summary>
    /// Field list chosen for one type and layer; PackableCache fills it when the cache entry is
    /// created.
    /// </summary>
    public class PackableFieldInfo
    {
        List<FieldInfo> _Fields = new List<FieldInfo>();
        public PackableFieldInfo() { }
        public List<FieldInfo> Fields { get { return _Fields; } }
    }

    public class PackableCache
    {
        public PackableCache(){}
        /// <summary>
        /// Static, so every Packable shares one entry per type and layer for the life of the
        /// process.
        /// </summary>
        static Dictionary<KeyValuePair<Type, ePackableLayer>, PackableFieldInfo> _packetableReflections = new Dictionary<KeyValuePair<Type, ePackableLayer>, PackableFieldInfo>();

        /// <summary>
        /// Returns the cached field list and builds it on the first request; layer Last throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void GetPackableReflection(Type type, ePackableLayer layer, out PackableFieldInfo reflection)
        {
            if (layer.Equals(ePackableLayer.Last))
            {
                throw new IndexOutOfRangeException();
            }

            var key = new KeyValuePair<Type, ePackableLayer>(type, layer);

            if (false == _packetableReflections.TryGetValue(key, out reflection))
            {
                var newReflection = new PackableFieldInfo();

                int defaultLayerCount = 0;
                bool flag;
                // Fields without an IPackableLayer attribute never match, so layered messages
                // leave them out.
                FieldInfo[] layerField = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (var field in layerField)
                {
                    flag = false;
                    foreach(var attribute in field.GetCustomAttributes(typeof(IPackableLayer), true))
                    {
                        var layerattr = attribute as IPackableLayer;
                        if (null == layerattr)
                        {
                            continue;
                        }

                        // Keeps the attribute only if its layer bits lie within the requested
                        // ones: attribute 2 against request 6 gives 2 & 6 = 2 and matches; against
                        // 5, 2 & 5 = 0 and it is skipped.
                        if (false == (layerattr.Layer).Equals((ePackableLayer)((byte)layerattr.Layer & (byte)layer)))
                        {
                            continue;
                        }

                        flag = true;

                        // Counts Default matches across the whole type; a second one throws before
                        // anything is cached, so the failure repeats on every call.
                        if (layerattr.Layer == ePackableLayer.Default)
                        {
                            defaultLayerCount++;

                            if (1 < defaultLayerCount) throw new NotSupportedException("Default Layer Allowed Just 1Row");
                        }
                    }

                    // The field is added once even when several of its attributes match.
                    if (true == flag)
                    {
                        newReflection.Fields.Add(field);
                    }
                }

                 AddPackableReflection(type, layer, newReflection);
                 reflection = newReflection;
            }
        }

        static void AddPackableReflection(Type type, ePackableLayer layer, PackableFieldInfo reflection)
        {
            if (layer.Equals(ePackableLayer.Last))
            {
                throw new IndexOutOfRangeException();
            }

            var key = new KeyValuePair<Type, ePackableLayer>(type, layer);

            if (false == _packetableReflections.ContainsKey(key))
            {
                _packetableReflections.Add(key, reflection);
            }
        }
    }

    /// <summary>
    /// Unlayered field arrays per type, used by Packable.GetMessage(RmiID).
    /// </summary>
    internal class PackableFieldInfoCache
    {
        public PackableFieldInfoCache() { }
        static Dictionary<Type, FieldInfo[]> _FieldReflectionContainer = new Dictionary<Type, FieldInfo[]>();

        public static bool GetFieldRefelction(Type type, out FieldInfo[] fields)
        {
            return _FieldReflectionContainer.TryGetValue(type, out fields);
        }

        /// <summary>
        /// Drops fields marked IsNoneLayer, then stores and returns the rest; if type is already
        /// cached, the argument comes back as given, but GetMessage only calls this after a lookup
        /// miss.
        /// </summary>
        public static FieldInfo[] AddFieldReflection(Type type, FieldInfo[] fields)
        {
            if (false == _FieldReflectionContainer.ContainsKey(type))
            {
                List<FieldInfo> newFields = new List<FieldInfo>();
                bool flag = true;
                foreach (var field in fields)
                {
                    flag = true;

                    foreach (IsNoneLayerAttribute attribute in field.GetCustomAttributes(typeof(IsNoneLayerAttribute), true))
                    {
                        flag = false;
                        break;
                    }

                    if (flag) newFields.Add(field);
                }

                FieldInfo[] validFields = newFields.ToArray();
                _FieldReflectionContainer.Add(type, validFields);
                return validFields;
            }
            return fields;
        }
    }
    
    
    public static class PackableUtil
    {
        /// <summary>
        /// Reads the Default-layer key from a layered message without decoding the rest. Offset 3
        /// skips the command, which ends at offset 2 as SetMessage shows, and the layer byte.
        /// Single throws unless the Default layer resolves to exactly one field. ReadOffset is left
        /// just past the key.
        /// </summary>
        public static object GetDefaultKey(this Message message, Type type)
        {
            message.ReadOffset = 3;
            object key = null;
            PackableFieldInfo reflection;
            PackableCache.GetPackableReflection(type, ePackableLayer.Default, out reflection);
            FieldInfo field = reflection.Fields.Single();
            key = PacketHelper.ToPacket(field.FieldType, message);
            return key;
        }
        
    }

    public class Packable : IPacket
    {
        public Packable() { }

        /// <summary>
        /// Unlayered form: the command, then every kept field, with no layer byte; a null member is
        /// replaced by PacketConverter.EmptyValue so each field still writes a value.
        /// </summary>
        public Message GetMessage(RmiID command)
        {
            Type type = this.GetType();

            Message message = new Message();
            message.Write(command);

            FieldInfo[] fields;
            if (!PackableFieldInfoCache.GetFieldRefelction(type, out fields))
            {
                fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                fields = PackableFieldInfoCache.AddFieldReflection(type, fields);
            }

            Object member = null;
            foreach (var field in fields)
            {
                member = field.GetValue(this) ?? PacketConverter.EmptyValue(field.FieldType);
                PacketConverter.ToMessage(member, message);
            }
            return message;
        }
        /// <summary>
        /// Layer 0 falls back to the unlayered form. Otherwise a layer byte follows the command and
        /// only that layer's fields are written, and a null field throws instead of being replaced.
        /// </summary>
        public Message GetMessage(RmiID command, ePackableLayer layer)
        {
            if ((byte)layer == 0) return this.GetMessage(command);

            Type type = this.GetType();

            Message message = new Message();
            message.Write(command);
            message.Write(Convert.ToByte(layer));

            PackableFieldInfo reflection;
            PackableCache.GetPackableReflection(type, layer, out reflection);

            Object member = null;
            foreach (var field in reflection.Fields)
            {
                member = field.GetValue(this);
                if (member == null) throw new NullReferenceException(string.Format("Packable GetMessage NullReference Not Allowed Check this [object : {0}][filed : {1}]", type.Name, field.Name));
                PacketConverter.ToMessage(member, message);
            }
            return message;
        }

        /// <summary>
        /// Needs a layered message with a nonzero layer: it rewinds to offset 2, just past the
        /// command, so it reparses the header however much was read before.
        /// </summary>
        public void SetMessage(Message message)
        {
            message.ReadOffset = 2;
            byte layer;
            message.Read(out layer);
            SetMessage((ePackableLayer)layer, message);
        }

        /// <summary>
        /// Reads from the current ReadOffset in cached field order, decoding each value by its
        /// field type alone; fields outside the layer keep their values.
        /// </summary>
        public void SetMessage(ePackableLayer layer, Message message)
        {
            Type type = this.GetType();
            PackableFieldInfo reflection;
            PackableCache.GetPackableReflection(type, layer, out reflection);

            foreach (var field in reflection.Fields)
            {
                field.SetValue(this, PacketHelper.ToPacket(field.FieldType, message));
            }
        }
    }
}
