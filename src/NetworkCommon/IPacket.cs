using Nettention.Proud;

namespace NetworkCommon
{
    /// <summary>
    /// A packet that writes itself into a message headed by the command.
    /// </summary>
    public interface IPacket
    {
        Message GetMessage(RmiID command);
    }
}
