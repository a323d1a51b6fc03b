/*
 * Holds one loaded table: its name, dictionary, key and value types, and the cached TryGetValue
 * used for lookups.
 */
using System;
using System.Reflection;

namespace TableHeader
{
    public class TableDataForm
    {
        public string FileName { get; set; }
        public object Container { get; set; }
        public Type KeyType { get; set; }
        public Type ValueType { get; set; }
        public MethodBase TryGetValueMethod { get; set; }
    }
}
