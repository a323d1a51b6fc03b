/// <summary>
/// Called when a popup closes, whichever button closed it.
/// </summary>
public delegate void CallbackVoid();
