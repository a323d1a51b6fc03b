namespace NetworkCommon
{
    /// <summary>
    /// Order in which the handlers of one command run, across all listeners: data frames use
    /// First, the screens that show the data come after.
    /// </summary>
    public enum eMethodSequence
    {
        First,
        Second,
        Third,
        Fourth,
        Fifth,
    }
}
