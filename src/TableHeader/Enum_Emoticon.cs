namespace TableHeader
{
    /// <summary>
    /// Emoticons; the emoticon menu reads the first six by number. Table cells hold the member
    /// names.
    /// </summary>
    public enum Enum_Emoticon
	{
		Hello,
		Good,
		Oops,
		Wow,
		Sorry,
		Angry
	}
}
