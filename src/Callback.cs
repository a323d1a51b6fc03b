/// <summary>
/// Answer of a popup's buttons: true for OK, false for cancel.
/// </summary>
public delegate void Callback(bool enabled);
