using UnityEngine;
using UnityEngine.Purchasing;
#if !UNITY_EDITOR
using UnityEngine.Purchasing.Security;
#endif

public struct _TouchEvent
{
	public int			fingerId;
	public Vector3		pos;
	public TouchPhase	touchPhase;

	public _TouchEvent( int _fingerId, Vector3 _pos, TouchPhase type )
	{
		fingerId    = _fingerId;
		pos         = _pos;
		touchPhase	= type;
	}
}
