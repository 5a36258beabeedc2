/*
 * Gives MonoBehaviour subclasses one registered instance: _Awake keeps the first one and destroys
 * the game objects of later ones, and _Destroy clears the slot only for that first instance.
 */
using UnityEngine;

#region Mono Singleton class
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    #region member functions
    protected virtual void _Awake()
    {
        if (null != instanceSelf)
        {
            Destroy(gameObject);
            return;
        }

        instanceSelf = GetComponent<T>();
    }

    protected virtual void _Destroy()
    {
        if (this == instanceSelf)
        {
            instanceSelf = null;
        }
    }
    #endregion

    #region member variable
    /// <summary>
    /// Static per closed type T, so all subclasses that use the same T share this one slot.
    /// </summary>
    protected static T instanceSelf = null;
    #endregion
}
#endregion
