using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One simulated shot as the arrow flies it: a quadratic curve from firePos, bent toward
/// fireDirectDestPos (its control point, half the flight along the launch line), ending at
/// fireDestPos after lifeTime seconds, with the hits met on the way in hitTime order. It goes to
/// the other players as it is, so it holds plain fields only.
/// </summary>
public class ShootData
{
    public Vector3 firePos;
    public Vector3 fireDirectDestPos;
    public Vector3 fireDestPos;
    public float lifeTime;
    /// <summary>
    /// CommonDefines.EnvMaterials of what ended the flight when it was not a target.
    /// </summary>
    public byte matIndex;
    public ushort shotKey;
    public List<ShootResult> listResults = new List<ShootResult>();
}
