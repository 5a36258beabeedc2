/*
 * Keeps one object per GameObject name across scene loads. The first to awake is registered and
 * marked DontDestroyOnLoad, and any later one with the same name destroys its own GameObject.
 * Registered entries are never removed.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class StaticObject
{
	static List<StaticObject> s_listStaticObject = new List<StaticObject>();

	public StaticObject()
    {
    }

	void Awake() 
	{
		_Awake ();
	}

	protected void _Awake() 
	{
		for (int i = 0; i < s_listStaticObject.Count; ++i) {
			if( name == s_listStaticObject[i].name ) {
				Destroy( gameObject );
				return ;
			}
		}

		DontDestroyOnLoad( this );
		s_listStaticObject.Add (this);
	}
}
