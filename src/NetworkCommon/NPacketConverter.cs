/*
 * Turns object graphs into a Proud Message by reflection and rebuilds them from one, with
 * PacketHelper as the public entry that puts an RmiID in front. On writing, ToMessage sorts each
 * runtime type with GetInternalType and sends it down a branch: classes and structs field by
 * field, arrays and List or Dictionary collections as a count followed by their items, strings and
 * DateTime ticks directly, and primitives and enums through a table of per-type writers filled by
 * the static constructor. Reading walks the same branches from a declared Type, and nothing on the
 * wire names the type that comes next, so the reader must ask for exactly the types, in exactly
 * the order, that were written. Nulls inside a graph are replaced through EmptyValue so that each
 * slot still takes its bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Nettention.Proud;

namespace NetworkCommon
{
    public static class PacketConverter
    {
        /// <summary>
        /// Writes one boxed primitive; each writer unboxes to the exact type it is registered
        /// under, so it is only reached through a lookup keyed by that type.
        /// </summary>
        delegate void ConvertToMessageFunc(object obj, Message message);
        /// <summary>
        /// Keyed by exact Type, filled once by the static constructor and only read afterwards; a
        /// type with no entry makes the indexer in ConvertToMessage throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<Type, ConvertToMessageFunc> _convertToMessageFuncs
            = new Dictionary<Type, ConvertToMessageFunc>();

        /// <summary>
        /// Reads one primitive from the message's current position and returns it boxed.
        /// </summary>
        delegate object ConvertToPacketFunc(Message message);
        /// <summary>
        /// Read-side twin of _convertToMessageFuncs over the same twelve types; ConvertToPacket
        /// checks it with ContainsKey before using it.
        /// </summary>
        private static Dictionary<Type, ConvertToPacketFunc> _convertToPacketFuncs
            = new Dictionary<Type, ConvertToPacketFunc>();

        /// <summary>
        /// A static constructor runs before first use of any member, so both tables are full before
        /// any conversion starts.
        /// </summary>
        static PacketConverter()
        {
            Initialize();
        }

        private static void Initialize()
        {
            _convertToMessageFuncs.Add(typeof(bool), ObjectToBool);
            _convertToMessageFuncs.Add(typeof(byte), ObjectToByte);
            _convertToMessageFuncs.Add(typeof(sbyte), ObjectToSingleByte);
            _convertToMessageFuncs.Add(typeof(char), ObjectToChar);
            _convertToMessageFuncs.Add(typeof(float), ObjectToFloat);
            _convertToMessageFuncs.Add(typeof(double), ObjectToDouble);
            _convertToMessageFuncs.Add(typeof(short), ObjectToShort);
            _convertToMessageFuncs.Add(typeof(int), ObjectToInt);
            _convertToMessageFuncs.Add(typeof(long), ObjectToLong);
            _convertToMessageFuncs.Add(typeof(ushort), ObjectToUShort);
            _convertToMessageFuncs.Add(typeof(uint), ObjectToUInt);
            _convertToMessageFuncs.Add(typeof(ulong), ObjectToULong);

            _convertToPacketFuncs.Add(typeof(bool), MessageToBool);
            _convertToPacketFuncs.Add(typeof(byte), MessageToByte);
            _convertToPacketFuncs.Add(typeof(sbyte), MessageToSByte);
            _convertToPacketFuncs.Add(typeof(char), MessageToChar);
            _convertToPacketFuncs.Add(typeof(float), MessageToFloat);
            _convertToPacketFuncs.Add(typeof(double), MessageToDouble);
            _convertToPacketFuncs.Add(typeof(short), MessageToShort);
            _convertToPacketFuncs.Add(typeof(int), MessageToInt);
            _convertToPacketFuncs.Add(typeof(long), MessageToLong);
            _convertToPacketFuncs.Add(typeof(ushort), MessageToUShort);
            _convertToPacketFuncs.Add(typeof(uint), MessageToUInt);
            _convertToPacketFuncs.Add(typeof(ulong), MessageToULong);
        }

        private static void ObjectToBool(object o, Message m)
        {
            m.Write((bool)o);
        }

        private static void ObjectToByte(object o, Message m)
        {
            m.Write((byte)o);
        }

        private static void ObjectToSingleByte(object o, Message m)
        {
            m.Write((sbyte)o);
        }

        private static void ObjectToChar(object o, Message m)
        {
            // A char goes out as its UTF-16 code unit in a ushort, e.g. 'A' as 65; MessageToChar
            // reads the ushort back and turns it into a char.
            m.Write((ushort)(char)o);
        }

        private static void ObjectToFloat(object o, Message m)
        {
            m.Write((float)o);
        }

        private static void ObjectToDouble(object o, Message m)
        {
            m.Write((double)o);
        }

        private static void ObjectToShort(object o, Message m)
        {
            m.Write((short)o);
        }

        private static void ObjectToInt(object o, Message m)
        {
            m.Write((int)o);
        }

        private static void ObjectToLong(object o, Message m)
        {
            m.Write((long)o);
        }

        private static void ObjectToUShort(object o, Message m)
        {
            m.Write((UInt16)o);
        }

        private static void ObjectToUInt(object o, Message m)
        {
            m.Write((UInt32)o);
        }

        private static void ObjectToULong(object o, Message m)
        {
            m.Write((UInt64)o);
        }

        /// <summary>
        /// Each reader declares a local of the wire type, fills it through Message.Read and returns
        /// it boxed as object.
        /// </summary>
        private static object MessageToBool(Message m)
        {
            bool val;
            m.Read(out val);
            return val;
        }

        private static object MessageToByte(Message m)
        {
            byte val;
            m.Read(out val);
            return val;
        }

        private static object MessageToSByte(Message m)
        {
            sbyte val;
            m.Read(out val);
            return val;
        }

        private static object MessageToChar(Message m)
        {
            ushort val;
            m.Read(out val);
            return Convert.ToChar(val);
        }

        private static object MessageToFloat(Message m)
        {
            float val;
            m.Read(out val);
            return val;
        }

        private static object MessageToDouble(Message m)
        {
            double val;
            m.Read(out val);
            return val;
        }

        private static object MessageToShort(Message m)
        {
            short val;
            m.Read(out val);
            return val;
        }

        private static object MessageToInt(Message m)
        {
            int val;
            m.Read(out val);
            return val;
        }

        private static object MessageToLong(Message m)
        {
            long val;
            m.Read(out val);
            return val;
        }

        private static object MessageToUShort(Message m)
        {
            ushort val;
            m.Read(out val);
            return val;
        }

        private static object MessageToUInt(Message m)
        {
            uint val;
            m.Read(out val);
            return val;
        }

        private static object MessageToULong(Message m)
        {
            ulong val;
            m.Read(out val);
            return val;
        }

        /// <summary>
        /// Reached for the Value category, which holds primitives and enums.
        /// </summary>
        private static void ConvertToMessage(object obj, Type objtype, Message message)
        {
            if (obj == null)
            {
                throw new ArgumentNullException();
            }

            // Enums are written as int whatever their underlying type; the value is converted to
            // int before it is written.
            if (objtype.BaseType == typeof(Enum))
            {
                // Convert.ToInt32 throws OverflowException for an enum value outside the int
                // range, such as a ulong-based member above int.MaxValue.
                _convertToMessageFuncs[typeof(int)].Invoke(Convert.ToInt32(obj), message);
            }
            else
            {
                // Any other type must be one of the twelve registered keys; the delegate then
                // unboxes obj to that type.
                _convertToMessageFuncs[objtype].Invoke(obj, message);
            }
        }

        private  static object ConvertToPacket(Type type, Message message)
        {     
            // Enums are not registered, so they fall through to the int reader and come back as a
            // boxed int rather than as the enum type; any other unregistered type throws
            // NotSupportedException.
            if (!_convertToPacketFuncs.ContainsKey(type))
            {
                if (type.BaseType == typeof(Enum))
                {
                    return _convertToPacketFuncs[typeof(int)].Invoke(message);
                }
                else
                    throw new NotSupportedException(string.Format("[BytesToValue] Not Supported Type : {0}", type.ToString()));
            }

            return _convertToPacketFuncs[type].Invoke(message);
        }


        /// <summary>
        /// Unboxing a boxed int to an int-based enum is allowed, so this cast also recovers such
        /// enums from the int that ConvertToPacket returns.
        /// </summary>
        private static _T ConvertToPacket<_T>(Message message)
        {
            return (_T)ConvertToPacket(typeof(_T), message);
        }

        /// <summary>
        /// Categories that GetInternalType sorts types into; the write and read switches branch on
        /// them.
        /// </summary>
        private enum eType { Class, Struct, Array, DateTime, Value, String, GenericCollection, Serialize }

        /// <summary>
        /// Order matters: IsArray is tested before IsClass because arrays are classes, and string
        /// before the generic test. Non-generic classes become Class, and generic classes other
        /// than List&lt;&gt; and Dictionary&lt;,&gt; throw. Value types that are neither enums nor
        /// primitives split into DateTime and Struct, so decimal, for instance, travels as a Struct
        /// by its fields. Enums, primitives and everything left over become Value.
        /// </summary>
        private static eType GetInternalType(Type type)
        {
            if (type.IsArray) //배열
            {
                return eType.Array;
            }
            else if (type.IsClass) //클래스
            {
                if (type.Equals(typeof(string))) //스트링
                {
                    return eType.String;
                }
                else if (type.IsGenericType) //제너릭 컬렉션 타입
                {
                    if (type.GetGenericTypeDefinition() == typeof(Dictionary<,>) || type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        return eType.GenericCollection;
                    }
                    else
                    {
                        throw new NotSupportedException("이 메세지가 보이시면 허용타입때 따른 구성을 추가해줘야 합니다. GenericCollection시리즈들도 처리해줘야 함");
                    }
                }
                return eType.Class;
            }
            else if (type.IsValueType && !type.IsEnum && !type.IsPrimitive) //구조체중 Enum과 primitive타입이 아닌 경우
            {
                if (type.Equals(typeof(DateTime))) //DateTime
                {
                    return eType.DateTime;
                }
                else //구조체
                {
                    return eType.Struct;
                }
            }
            return eType.Value;
        }

        /// <summary>
        /// A null argument writes nothing at all; a null field, element or value is given as its
        /// declared type's EmptyValue instead, so the reader stays lined up.
        /// </summary>
        public static void ToMessage(object obj, Message message)
        {
            if (obj == null)
                return;

            // Writing dispatches on the runtime type, while reading uses the declared type, so a
            // field holding a derived class is written with the derived class's fields and read
            // back with the declared type's.
            var type = obj.GetType();

            switch (GetInternalType(type))
            {
                case eType.Class:
                case eType.Struct:
                    ClassOrStructToMessage(obj, type, message);
                    break;
                case eType.Array:
                    // The element type, not each element's own type, is passed on so that null
                    // elements get the declared element type's empty value.
                    ArrayToMessage((Array)obj, type.GetElementType(), message);
                    break;
                case eType.Value:
                    ValueToMessage(obj, type, message);
                    break;
                case eType.String:
                    message.Write((string)obj);
                    break;
                case eType.DateTime:
                    {
                        // Only Ticks is sent, so the Kind is not carried; MessageToDateTime
                        // rebuilds the value with Kind Unspecified.
                        long ticks = (long)type.GetProperty("Ticks").GetValue(obj, null);
                        message.Write(ticks);
                    }
                    break;
                case eType.GenericCollection:
                    GenericCollectionToMessage(obj, type, message);
                    break;
            }
        }

        /// <summary>
        /// What a null of the type is written as: an empty string, array or collection, or a
        /// record whose fields are empty in turn.
        /// </summary>
        internal static object EmptyValue(Type type)
        {
            if (type.Equals(typeof(string)))
                return string.Empty;
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            // For the uninitialized case no constructor or field initializer runs, so value fields
            // are zero and references null, and ClassOrStructToMessage replaces those nulls again
            // as it recurses.
            return type.IsGenericType ? Activator.CreateInstance(type) : FormatterServices.GetUninitializedObject(type);
        }

        //제너릭 컬랙션(Dictionary, List 등...) -> Message
        private static void GenericCollectionToMessage(object obj,Type type,Message message)
        {
            bool isKeyValuePair = false;
            // A Dictionary writes each entry as key then value; a List writes each item on its
            // own.
            if(type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) //딕셔너리이면 Key와 Value 두개의 제너릭 인수를 가진다.
                isKeyValuePair = true;

            // The count goes out in two bytes; Convert.ToInt16 throws OverflowException above
            // 32767 items.
            message.Write(Convert.ToInt16(type.GetProperty("Count").GetValue(obj,null)));
            // The collection is walked through reflection on its public GetEnumerator, MoveNext
            // and Current, so items go out in the collection's own enumeration order, which is the
            // order GenericCollectionToPacket adds them back.
            var iter = type.GetMethod("GetEnumerator").Invoke(obj, null);
            var iterMoveNext = iter.GetType().GetMethod("MoveNext");

            while((bool)iterMoveNext.Invoke(iter,null))
            {
                var obj_ = iter.GetType().GetProperty("Current").GetValue(iter, null);
                if (!isKeyValuePair) //배열이나 리스트일경우
                {
                    ToMessage(obj_ ?? EmptyValue(type.GetGenericArguments()[0]), message);
                }
                else //딕셔너리일 경우
                {                    
                    // Keys get no empty-value fallback; a Dictionary never holds a null key.
                    ToMessage(obj_.GetType().GetProperty("Key").GetValue(obj_, null), message);
                    ToMessage(obj_.GetType().GetProperty("Value").GetValue(obj_, null) ?? EmptyValue(type.GetGenericArguments()[1]), message);
                }            
            }
        }

        private static void ClassOrStructToMessage(object obj, Type objtype, Message message)
        {
            if (obj == null)
                throw new ArgumentNullException();

            object fielddata = null;
            // The field list comes from the runtime type.
            var objType = obj.GetType();
            FieldInfo[] fi;
            // Both this method and ClassOrStructToPacket look fields up through
            // PackableFieldInfoCache with the same binding flags, so writing and reading visit a
            // type's fields in the same order; the array AddFieldReflection returns, not the raw
            // GetFields result, is the one used.
            if (!PackableFieldInfoCache.GetFieldRefelction(objType, out fi))
            {
                // Public and non-public instance fields, which include the backing fields of
                // auto-properties; static fields are skipped, and GetFields does not return
                // private fields declared on base classes.
                fi = objType.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                fi = PackableFieldInfoCache.AddFieldReflection(objType, fi);
            }

            foreach (var finfo in fi)
            {
                // Nested fields recurse through ToMessage; a null reference field goes out as its
                // type's empty value (see above).
                fielddata = finfo.GetValue(obj) ?? EmptyValue(finfo.FieldType);
                ToMessage(fielddata, message);
            }
        }

        private static void ArrayToMessage(Array array, Type type, Message message)
        {
            if (array == null)
                throw new ArgumentNullException();

            // The length goes out as a UInt16, e.g. an int[3] writes 3 and then three ints;
            // lengths above 65535 do not fit this prefix.
            message.Write((UInt16)array.Length);
            foreach (var val in array)
            {
                // A null element goes out as the element type's empty value, so every element of
                // the written length arrives.
                ToMessage(val ?? EmptyValue(type), message);
            }
        }

        private static void ValueToMessage(object obj, Type objtype, Message message)
        {
            if (obj == null)
                throw new ArgumentNullException();

            ConvertToMessage(obj, objtype, message);
        }

        /// <summary>
        /// Reads one value per type in array order, each read taking exactly its own bytes, so the
        /// list must match the written order of the non-null arguments.
        /// </summary>
        public static object[] ToPacket(Type[] types, Message message)
        {
            List<object> res = new List<object>();
            foreach (Type type in types)
            {
                res.Add(ToPacket(type, message));
            }

            return res.ToArray();
        }

        /// <summary>
        /// A top-level array type is read the same way as an array field or nested element.
        /// </summary>
        public static object ToPacket(Type type, Message message)
        {
            object res = null;
            switch (GetInternalType(type))
            {
                case eType.Class:
                case eType.Struct:
                    res = ClassOrStructToPacket(type, message);
                    break;
                case eType.String:
                    res = MessageToString(message);
                    break;
                case eType.Value:
                    res = ConvertToPacket(type, message);
                    break;
                case eType.DateTime:
                    res = MessageToDateTime(message);
                    break;
                case eType.GenericCollection:
                    res = GenericCollectionToPacket(type, message);
                    break;
                case eType.Array:
                    res = ArrayToPacket(type.GetElementType(), message);
                    break;
                default:
                    throw new System.InvalidOperationException();
            }
            return res;
        }
        private static object GenericCollectionToPacket(Type type, Message message)
        {
            UInt16 count = 0;
            // Read as a UInt16 from the same two bytes that GenericCollectionToMessage writes.
            message.Read(out count);

            // Rebuilding the closed type from its definition and arguments gives back the same
            // type, and its parameterless constructor yields an empty List or Dictionary.
            var genericTypeDefine = type.GetGenericTypeDefinition().MakeGenericType(type.GetGenericArguments());
            var Col = Activator.CreateInstance(genericTypeDefine);
            var addMethod = Col.GetType().GetMethod("Add");

            if(addMethod == null) //이것이 null인것 같은 경우는 아까 만들 것들을 안만들었을 가능성이 큼
                throw new NotSupportedException();

            // Reused as the argument buffer for each Add call and cleared at the start of each
            // pass.
            List<object> lists = new List<object>();

            for (var i = 0; i < count; ++i)
            {
                lists.Clear();
                if (type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) //딕셔너리일경우
                {
                    // For a Dictionary this reads the key and then the value, matching the write
                    // order, and Add gets both; a repeated key makes Dictionary.Add throw
                    // ArgumentException.
                    for (int j = 0; j < type.GetGenericArguments().Count(); ++j)
                    {
                        lists.Add(ToPacket(type.GetGenericArguments()[j], message));
                    }
                    addMethod.Invoke(Col, lists.ToArray());
                }
                else //리스트등... 나머지는 일단 여기서 처리
                {
                    lists.Add(ToPacket(type.GetGenericArguments()[0], message));
                    
                    addMethod.Invoke(Col, lists.ToArray());
                }    
            }
            
            return Col;
        }

        private static object ClassOrStructToPacket(Type type, Message message)
        {
            // No constructor runs, so anything not set below keeps zero or null. For a struct the
            // result is a boxed copy, which is why SetValue updates it in place and the box itself
            // is returned.
            object obj = FormatterServices.GetUninitializedObject(type);

            object fielddata = null;
            Type targetType = null;
            FieldInfo[] fi;
            if (!PackableFieldInfoCache.GetFieldRefelction(type, out fi))
            {
                fi = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                fi = PackableFieldInfoCache.AddFieldReflection(type, fi);
            }

            foreach (FieldInfo finfo in fi)
            {
                targetType = finfo.FieldType;
                // Each field's declared type picks the reader, mirroring the switch in ToPacket.
                switch (GetInternalType(targetType))
                {
                    case eType.Class:
                    case eType.Struct:
                        fielddata = ClassOrStructToPacket(targetType, message);
                        break;
                    case eType.String:
                        fielddata = MessageToString(message);
                        break;
                    case eType.GenericCollection:
                        fielddata = GenericCollectionToPacket(targetType, message);
                        break;
                    case eType.Array:
                        fielddata = ArrayToPacket(finfo.FieldType.GetElementType(), message);
                        break;
                    case eType.Value:
                        fielddata = ConvertToPacket(targetType, message);
                        break;
                    case eType.DateTime:
                        fielddata = MessageToDateTime(message);
                        break;
                    default:
                        throw new System.InvalidOperationException();
                }
                finfo.SetValue(obj, fielddata);
            }

            return obj;
        }

        private static string MessageToString(Message message)
        {
            string val = string.Empty;
            message.Read(out val);
            return val;
        }

        private static DateTime MessageToDateTime(Message message)
        {
            long ticks;
            message.Read(out ticks);
            // new DateTime(ticks) gives Kind Unspecified; ticks outside DateTime's range throw
            // ArgumentOutOfRangeException.
            return new DateTime(ticks);
        }

        private static Array ArrayToPacket(Type type, Message message)
        {
            UInt16 count = 0;
            message.Read(out count);

            // A count of 0 gives an empty array, and nothing more is read.
            Array res = Array.CreateInstance(type, (int)count);
            object obj = null;

            for (int i = 0; i < (int)count; ++i)
            {
                // Nested arrays recurse with the inner element type, e.g. int[][] reads an outer
                // count and then, for each slot, an int[] with its own count.
                switch (GetInternalType(type))
                {
                    case eType.Class:
                    case eType.Struct:
                        obj = ClassOrStructToPacket(type, message);
                        break;
                    case eType.Value:
                        obj = ConvertToPacket(type, message);
                        break;
                    case eType.Array:
                        obj = ArrayToPacket(type.GetElementType(), message);
                        break;
                    case eType.String:
                        obj = MessageToString(message);
                        break;
                    case eType.DateTime:
                        obj = MessageToDateTime(message);
                        break;
                    case eType.GenericCollection:
                        obj =  GenericCollectionToPacket(type, message);
                        break;
                    default:
                        throw new System.InvalidOperationException();
                }
                res.SetValue(obj, i);
            }

            return res;
        }
    }
    public static class PacketHelper
    {
        public static Message ToMessage(RmiID command, params object[] objects)
        {
            Message message = new Message();
            // ToPacket does not read this id and starts at the message's current position, so a
            // reader has to be past the id before calling it.
            message.Write(command);

            foreach (var each in objects)
            {
                // A null entry adds no bytes at all, so the types given to ToPacket on the reading
                // side line up only with the non-null arguments.
                PacketConverter.ToMessage(each, message);
            }
            
            return message;
        }

        public static object ToPacket(IPacket val, Message message)
        {
            // Only the runtime type of val is used; its contents are ignored, and a new object is
            // read from the message.
            return PacketConverter.ToPacket(val.GetType(), message);
        }

        public static object[] ToPacket(Type[] types, Message message)
        {
            return PacketConverter.ToPacket(types, message);
        }

        public static object ToPacket(Type type, Message message)
        {
            return PacketConverter.ToPacket(type, message);
        }
    }
}
