namespace TableHeader
{
    /// <summary>
    /// Whether players shoot in turns or at the same time. Table cells hold the member names.
    /// </summary>
    public enum Enum_TurnType
	{
		Single,
		Concurrent
	}
}
