/// <summary>
/// A mission registered on a MissionObject, run with the object that registered it.
/// </summary>
public delegate void MissionDelegate(UnityEngine.GameObject ownerObject);
