namespace TableHeader
{
    /// <summary>
    /// How StreamComposer fills a table: on its own, as a derived table, or as the base table that
    /// fills rows already made by its derived tables.
    /// </summary>
    public enum eClassType
	{
		NoInheritance,
		InheritanceChild,
		InheritanceMother
	}
}
