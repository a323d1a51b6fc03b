namespace TableHeader
{
    /// <summary>
    /// Row of the TargetEffectData table; the sound columns may hold comma-separated names.
    /// </summary>
    public class TableHeader_TargetEffectData
	{
		public int ID { get; set; }
		public string ActivateEffName { get; set; }
		public string DeathEffName { get; set; }
		public string HitEffName { get; set; }
		public string ActivateSoundName { get; set; }
		public string DeathSoundName { get; set; }
		public string HitSoundName { get; set; }
		public string HitBaseSoundName { get; set; }
	}
}
