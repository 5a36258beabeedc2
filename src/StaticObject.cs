using UnityEngine;

#region Non Mono Singleton class
/// <summary>
/// All subclasses share one static instanceSelf slot, typed as StaticObject.
/// </summary>
public partial class StaticObject : MonoSingleton<StaticObject>
{
}
#endregion
