namespace NetworkCommon
{
    /// <summary>
    /// A field attribute that names the layer the field is packed in.
    /// </summary>
    public interface IPackableLayer
    {
        ePackableLayer Layer { get; }
    }
}
