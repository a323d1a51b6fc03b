/*
 * Payload wrapping a single DateTime field named time.
 */
using System;

namespace NetworkCommon
{
    public class TestDateTime : Packable
    {
        public DateTime time;
    }   
}
