/*
 * Generic Packable payloads that wrap one or two values (strings, error codes, integers, a flag or
 * an int list) for messages needing no dedicated packet type.
 */
using UnityEngine;

using Nettention.Proud;
using System;
using NetworkCommon;
using System.Collections.Generic;

namespace NetworkCommon
{
    public class Pack_String : Packable
    {
        public string str;
    }
    public class Pack_String2 : Packable
    {
        public string str1;
        public string str2;
    }
    public class Pack_ErrCode : Packable
    {
        public ErrCode errCode;
    }
    public class Pack_ErrCodeAndInt64 : Packable
    {
        public ErrCode errCode;
        public long bigInt;
    }
    public class Pack_Int32 : Packable
    {
        public Int32 integer;
    }
    public class Pack_Int64 : Packable
    {
        public Int64 bigInt;
    }
    public class Pack_ListInt32 : Packable
    {
        /// <summary>
        /// Initialized to an empty list, so a new packet never holds null.
        /// </summary>
        public List<int> list = new List<int>();
    }
    public class Pack_Bool : Packable
    {
        public bool flag;
    }
}
