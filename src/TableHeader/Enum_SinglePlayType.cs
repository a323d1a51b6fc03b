namespace TableHeader
{
    /// <summary>
    /// Single-player histories kept by the server. Table cells hold the member names.
    /// </summary>
    public enum Enum_SinglePlayType
	{
		Challenge
	}
}
