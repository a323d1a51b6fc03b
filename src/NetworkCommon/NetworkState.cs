namespace NetworkCommon
{
    /// <summary>
    /// The link state SessionManager reports through NetworkEvent.
    /// </summary>
    public enum NetworkState
    {
        Close,
        Offline,
        Online,
    }
}
