namespace NetworkCommon
{
    /// <summary>
    /// Marks the attributes MessageListener reads from a handler method.
    /// </summary>
    public interface ICustomAttribute
    {
    }
}
