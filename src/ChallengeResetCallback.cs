/// <summary>
/// Called once a challenge ranking has been reset.
/// </summary>
public delegate void ChallengeResetCallback();
