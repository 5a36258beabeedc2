using UnityEngine;

#region Non Mono Singleton class
/// <summary>
/// All subclasses share one static instanceSelf slot, typed as StaticObject.
/// </summary>
public class StaticObject : MonoSingleton<StaticObject>
{
}
#endregion
