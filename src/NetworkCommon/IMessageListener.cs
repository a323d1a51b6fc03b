namespace NetworkCommon
{
    /// <summary>
    /// An object whose [ProtocolMethod] / [RelayMethod] methods receive server messages through
    /// its MessageListener.
    /// </summary>
    public interface IMessageListener
    {
        MessageListener Listener { get; }
    }
}
