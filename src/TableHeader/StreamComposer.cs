/*
 * Builds a lookup table from semicolon-separated text using reflection, then registers it with
 * TableDataManager. The public Compose overloads only turn a stream or a TextAsset into a string.
 * The private Compose finds the row class TableHeader.TableHeader_{name} and creates a Dictionary
 * from that class's ID type to the class. It fills one instance per record, and
 * ConvertStringToTypeInstance converts each cell to its property's type through a parser map that
 * is filled on first use. In InheritanceMother mode, records merge into objects already held by
 * tables of directly derived classes, so those tables must be composed first.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;

namespace TableHeader
{
    public static class StreamComposer
    {
        private delegate object ConvertToInstance(string data);
        private static Dictionary<Type, ConvertToInstance> _convertMethods = new Dictionary<Type, ConvertToInstance>();

        private static void LoadMethods()
        {
            _convertMethods.Add(typeof(sbyte), new ConvertToInstance(StringToSByte));
            _convertMethods.Add(typeof(byte), new ConvertToInstance(StringToByte));
            _convertMethods.Add(typeof(short), new ConvertToInstance(StringToShort));
            _convertMethods.Add(typeof(ushort), new ConvertToInstance(StringToUShort));
            _convertMethods.Add(typeof(int), new ConvertToInstance(StringToInt));
            _convertMethods.Add(typeof(uint), new ConvertToInstance(StringToUInt));
            _convertMethods.Add(typeof(long), new ConvertToInstance(StringToLong));
            _convertMethods.Add(typeof(ulong), new ConvertToInstance(StringToULong));
            _convertMethods.Add(typeof(float), new ConvertToInstance(StringToSingle));
            _convertMethods.Add(typeof(double), new ConvertToInstance(StringToDouble));
            _convertMethods.Add(typeof(bool), new ConvertToInstance(StringToBool));
            _convertMethods.Add(typeof(string), new ConvertToInstance(StringToString));
        }

        /// <summary>
        /// Every converter turns an empty cell into the boxed default of its exact target type: 0,
        /// false or string.Empty. Text that cannot be parsed throws FormatException, and an
        /// out-of-range value such as "300" for a byte throws OverflowException.
        /// </summary>
        private static object StringToSByte(string s)
        {
            if (s.Count() <= 0)
                return (sbyte)0;

            return Convert.ToSByte(s);
        }

        private static object StringToByte(string s) 
        {
            if (s.Count() <= 0)
                return (byte)0;

            return Convert.ToByte(s);
        }

        private static object StringToShort(string s) 
        {
            if (s.Count() <= 0)
                return (short)0;

            return Convert.ToInt16(s);
        }
        
        private static object StringToUShort(string s) 
        {
            if (s.Count() <= 0)
                return (ushort)0;

            return Convert.ToUInt16(s);
        }

        private static object StringToInt(string s) 
        {
            if (s.Count() <= 0)
                return 0;

            return Convert.ToInt32(s);
        }

        private static object StringToUInt(string s) 
        {
            if (s.Count() <= 0)
                return 0u;

            return Convert.ToUInt32(s);
        }

        private static object StringToLong(string s) 
        {
            if (s.Count() <= 0)
                return 0L;

            return Convert.ToInt64(s);
        }

        private static object StringToULong(string s) 
        {
            if (s.Count() <= 0)
                return 0uL;

            return Convert.ToUInt64(s);
        }
        
        private static object StringToSingle(string s) 
        {
            if (s.Count() <= 0)
                return 0.0f;

            // The invariant culture makes '.' the decimal separator on every device locale, so
            // "1.5" always reads as 1.5.
            return Convert.ToSingle(s, CultureInfo.InvariantCulture);
        }
        
        private static object StringToDouble(string s) 
        {
            if (s.Count() <= 0)
                return 0.0;

            return Convert.ToDouble(s, CultureInfo.InvariantCulture);
        }

        private static object StringToBool(string s) 
        {
            if (s.Count() <= 0)
                return false;

            // Convert.ToBoolean accepts only "True" or "False", in any letter case; "1" throws
            // FormatException.
            return Convert.ToBoolean(s);
        }

        private static object StringToString(string s)
        {
            if (s.Count() <= 0)
                return string.Empty;

            return s;
        }

        /// <summary>
        /// Uses the mapped parser for the type; otherwise calls Enum.Parse, which takes a
        /// case-sensitive member name or a number and fails on an empty cell. Any Enum.Parse
        /// failure, including one for a non-enum type, becomes InvalidCastException. A parser's
        /// FormatException becomes InvalidOperationException, and OverflowException passes through
        /// unchanged.
        /// </summary>
        private static object ConvertStringToTypeInstance(Type type, string data)
        {
            if (_convertMethods.Count <= 0)
                LoadMethods();

            try
            {
                ConvertToInstance convertToInstance;
                if (_convertMethods.TryGetValue(type, out convertToInstance))
                    return convertToInstance(data);

                try
                {
                    object instance = Enum.Parse(type, data);
                    return instance;
                }
                catch
                {
                    throw new System.InvalidCastException();
                }
            }
            catch (System.FormatException)
            {
                throw new System.InvalidOperationException("empty table column");
            }
        }

        public static void Compose(string name, Stream stream, eClassType type = eClassType.NoInheritance)
        {
            string s = string.Empty;
            using (StreamReader sr = new StreamReader(stream))
            {
                s = sr.ReadToEnd();
            }

            Compose(name, s, type);
        }

        public static void Compose(string name, TextAsset asset, eClassType type = eClassType.NoInheritance)
        {
            Compose(name, asset.text, type);
        }

        /// <summary>
        /// data is one flat list of cells, and each record takes one cell per declared public
        /// property, in the order GetProperties returns them. If no class matches name, nothing is
        /// registered.
        /// </summary>
        private static void Compose(string name, string data, eClassType cType = eClassType.NoInheritance)
        {
            string[] arr = data.Split(';');

            Type listType = Type.GetType(string.Format(@"TableHeader.TableHeader_{0}", name));
            if (listType == null)
                return;

            // DeclaredOnly drops inherited properties, so a derived row class reads only its own
            // columns. It must still declare ID itself, as TableHeader_ItemDetail_Package does by
            // overriding it, or the Single call below throws.
            PropertyInfo[] pList = listType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);

            // 컨테이너의 형식을 지정한다. (키값, 값 초기화)
            List<Type> creationType = new List<Type>();
            creationType.Add(pList.Where(p => p.Name == "ID").Single().PropertyType); // T is the key to dictionary
            creationType.Add(listType);

            // Make a dictionary generic type(static).
            object instance = Activator.CreateInstance(typeof(Dictionary<,>).GetGenericTypeDefinition().MakeGenericType(creationType.ToArray()));

            // Invoke wraps exceptions, so a duplicate ID surfaces as a TargetInvocationException
            // around an ArgumentException.
            MethodInfo pushMethod =
                instance.GetType().GetMethod("Add");
            
            if (pushMethod == null)
                throw new NotSupportedException();

            int charSeek = 0;
            // Integer division drops a trailing partial record. With 3 properties, "1;a;b;2;c;d;"
            // splits into 7 cells, the last one empty, which gives 2 records.
            int recordAmount = arr.Count() / pList.Count();

            // List container for pass to the function “Add()” of dictionary
            List<object> listContent = new List<object>();
            for (int record = 0; record < recordAmount; record++)
            {
                listContent.Clear();

                if (cType == eClassType.InheritanceMother)
                {
                    PropertyInfo idProp = pList.ToList().Find(p => p.Name == "ID");

                    // The ID is parsed from the cell at charSeek without advancing it, so the ID
                    // must be the first cell of each record. Key2ItemByBaseType then looks for
                    // that key in the tables whose value type derives directly from this row
                    // class.
                    object obj = Activator.CreateInstance(listType);
                    // 첫번째 컬럼(ID)을 데이터로 변환해서 넘김.
                    idProp.SetValue(obj, ConvertStringToTypeInstance(idProp.PropertyType, arr[charSeek]), null);

                    // 해당 값과 연결되어 있는 확장된 클래스가 있으면 찾아서 컬럼 값을 추가.
                    object obje = Singleton<TableDataManager>.Instance.Key2ItemByBaseType(listType.Name, idProp.GetValue(obj, null));
                    // When a match is found, the ID cell is skipped and the other cells are
                    // written onto the derived object through the base class's properties, so both
                    // tables share that object. Either branch consumes exactly pList.Length cells.
                    // For example, a TableHeader_ItemBase record whose ID matches a loaded
                    // TableHeader_ItemDetail_Package entry fills that package object's base
                    // columns.
                    if (obje != null)
                    {
                        // 넘어가...!!
                        charSeek++;

                        // 찾았으니 2nd 클래스에 컬럼 분배. (이미 ID는 1st 에서 체크완료되었으니 패쓰)
                        for (int i = 0, end = pList.Length; i < end; ++i)
                        {
                            PropertyInfo prop = pList[i];
                            if (prop.Name == "ID")
                                continue;
                            prop.SetValue(obje, ConvertStringToTypeInstance(prop.PropertyType, arr[charSeek++]), null);
                        }
                    }
                    else
                    {
                        obje = Activator.CreateInstance(listType);

                        // 찾지 못했으니 2nd 클래스에 컬럼 분배.
                        for (int i = 0, end = pList.Length; i < end; ++i)
                        {
                            PropertyInfo prop = pList[i];
                            prop.SetValue(obje, ConvertStringToTypeInstance(prop.PropertyType, arr[charSeek++]), null);
                        }

                    }
                    // 1st 클래스와 2nd 클래스를 모두 전달!!
                    listContent.Add(idProp.GetValue(obj, null));
                    listContent.Add(obje);

                    pushMethod.Invoke(instance, listContent.ToArray());
                }
                else
                {
                    object obj = Activator.CreateInstance(listType);

                    // 컬럼 분배.
                    for (int i = 0, end = pList.Length; i < end; ++i)
                    {
                        PropertyInfo prop = pList[i];
                        prop.SetValue(obj, ConvertStringToTypeInstance(prop.PropertyType, arr[charSeek++]), null);
                    }

                    PropertyInfo info =
                        obj.GetType().GetProperties().Where(p => p.Name == "ID").Single();

                    listContent.Add(info.GetValue(obj, null));
                    listContent.Add(obj);

                    pushMethod.Invoke(instance, listContent.ToArray());
                }
            }

            // Registration throws InvalidOperationException if a table with this name is already
            // loaded.
            Singleton<TableDataManager>.Instance.AddData(name, instance, creationType);
        }
    }
}
