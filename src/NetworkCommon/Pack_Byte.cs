/*
 * Payload wrapping one byte value in the field tinyInt.
 */
namespace NetworkCommon
{
    public class Pack_Byte : Packable
    {
        public byte tinyInt;
    }
}
