namespace NetworkCommon
{
    /// <summary>
    /// Receive: the handler gets the decoded packet. InternalBuffer: the handler is called with no
    /// arguments and reads MessageListener.InvokeMessage itself.
    /// </summary>
    public enum ePackableArgumentType
    {
        Receive,
        InternalBuffer,
    }
}
