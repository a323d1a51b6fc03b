/*
 * Hit request payload listing target ids, each with an Int16 point value.
 */
using System;
using System.Collections.Generic;

namespace NetworkCommon
{
	public class HitInfo
	{
		public int targetId;
        public Int16 point;
    }
	
	public class Pack_SingleHitRequest : Packable
    {
        public List<HitInfo> _hitList = new List<HitInfo>();
    }
}
