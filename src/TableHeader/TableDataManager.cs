/*
 * Keeps every composed table in a list and answers lookups by reflection, because each container
 * is a Dictionary whose key and value types are known only at run time. Tables are found by name,
 * by exact value type or by direct base type. Each lookup uses the first matching table in
 * registration order and returns null when none matches. Clear empties the list so that names can
 * be registered again.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;

namespace TableHeader
{
    public class TableDataManager : Singleton<TableDataManager>
    {
        List<TableDataForm> _tableDatas = new List<TableDataForm>();

        /// <summary>
        /// Rejects a second table with the same name. types must hold the key type first and the
        /// value type second.
        /// </summary>
        public void AddData(string name, object obj, List<Type> types)
        {
            if (_tableDatas.Find(p => p.FileName == name) != null)
            {
                throw new InvalidOperationException(string.Format("TableName Duplicated name:{0}", name));
            }

            TableDataForm tableData = new TableDataForm();

            tableData.FileName = name;
            tableData.Container = obj;
            tableData.KeyType = types.ElementAt(0);
            tableData.ValueType = types.ElementAt(1);
            tableData.TryGetValueMethod = tableData.Container.GetType().GetMethod("TryGetValue");

            if (tableData.TryGetValueMethod == null)
            {
                throw new InvalidProgramException("no way!");
            }

            _tableDatas.Add(tableData);
        }

        /// <summary>
        /// The cast throws InvalidCastException if K differs from the table's key type, for example
        /// int against the string-keyed TableHeader_CommonConfig.
        /// </summary>
        public IEnumerable<KeyValuePair<K, T>> GetEnumerable<K, T>()
        {
            TableDataForm form = GetForm<T>();
            if (form != null)
            {
                var iter = (IEnumerable<KeyValuePair<K, T>>)form.Container;
                return iter;
            }

            return null;
        }

        TableDataForm GetForm<T>()
        {
            return _tableDatas.Find(p => p.ValueType == typeof(T));
        }

        TableDataForm GetForm(Type type)
        {
            return _tableDatas.Find(p => p.ValueType == type);
        }

        TableDataForm GetForm(string name)
        {
            return _tableDatas.Find(p => p.FileName == name);
        }

        IEnumerable<TableDataForm> GetForms(Type baseType)
        {
            // Matches only the immediate base type, not deeper ancestors.
            return _tableDatas.FindAll(p => p.ValueType.BaseType == baseType);
        }

        /// <summary>
        /// TryGetValue's out argument is written back into param[1], which stays null when the key
        /// is absent. A key of the wrong boxed type makes Invoke throw ArgumentException.
        /// </summary>
        object FindItemFromForm(TableDataForm form, object key)
        {
            object[] param = new object[] { key, null };
            form.TryGetValueMethod.Invoke(form.Container, param);
            return param[1];
        }

        public void Key2Item<T>(object key, out T result)
        {
            object tmp = null;

            TableDataForm form = GetForm<T>();
            if (form == null)
            {
                result = (T)tmp;
                return;
            }

            result = (T)FindItemFromForm(form, key);
        }

        public object Key2Item(string name, object key)
        {
            TableDataForm form = GetForm(name);

            if (form == null)
                return null;

            return FindItemFromForm(form, key);
        }

        /// <summary>
        /// baseType is a simple class name resolved inside the TableHeader namespace, and the first
        /// derived table that holds the key wins.
        /// </summary>
        public object Key2ItemByBaseType(string baseType, object key)
        {
            IEnumerable<TableDataForm> forms = GetForms(
                Type.GetType(string.Format(@"TableHeader.{0}", baseType)));

            foreach (TableDataForm form in forms)
            {
                object param = FindItemFromForm(form, key);
                if (param == null)
                    continue;

                return param;
            }

            return null;
        }


        /// <summary>
        /// Among Store entries whose ItemTableID equals tableId, returns the one with the smallest
        /// Amount. For example, matches with Amounts 30, 10 and 20 return the entry with Amount 10.
        /// If there is no table or no match, returns null.
        /// </summary>
        public TableHeader_Store GetShopDataForRecover(int tableId)
        {
            TableHeader_Store store = null;

            var enumerable = GetEnumerable<int, TableHeader_Store>();
            if (enumerable != null)
            {
                var stores = from p in enumerable
                             where p.Value.ItemTableID == tableId
                             orderby p.Value.Amount
                             select p;

                if (stores.Count() > 0) {
                    store = stores.First().Value;
                }
            }


            return store;
        }

        public void Clear() 
        {
            _tableDatas.Clear();
        }
    }
}
