/*
 * Keeps one pool of inactive GameObjects per prefab name, filled through BundleManager and parked
 * under m_poolHolder. Callers take objects with pop_unit and give them back with return_to_pool,
 * which can wait first through a DOTween delayed call tagged with m_tagTween. Start waits one
 * frame, preloads a fixed list when KgGameLogic exists, then trims every pool through delete_last
 * each 10 seconds. Awake stores the static reference and OnDestroy clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class PrefabPool : MonoBehaviour
{
	static PrefabPool s_instance = null;
	
	public GameObject m_poolHolder;
	
	Dictionary<string, BaseObjectPool<GameObject>> m_namePool = new Dictionary<string, BaseObjectPool<GameObject>>();

	int m_tagTween = 0;
	
	public static PrefabPool instance()
	{
		return s_instance;
	}
	
	void Awake()
	{
		s_instance = this;
	}

	IEnumerator Start()
	{
		// Preloading is deferred one frame, and KgGameLogic.instance() is checked only after that
		// frame.
		yield return null;

		// This tag marks the delayed-return tweens so set_update_speed can rescale all of them at
		// once.
		m_tagTween = KgGameLogic.generate_tween_tag();
		
		if(null != KgGameLogic.instance())
		{
			this.init_pool("sprGold", 3, 3, "s_play", "/Prefabs/");
			this.init_pool("sprRange", 2, 3, "prefab", "/Bullet/");
			this.init_pool("Eff_Build", 2, 3, "tower", null);
			this.init_pool("Skill_ThunderBolt", 3, 3, "prefab", "/Skill/");
			this.init_pool("EFF_SummonMercenary", 3, 3, "avatar", "/Warrior/");
			this.init_pool("AT_1", 2, 3, "tower", null);
			this.init_pool("blt_arrow_1", 3, 3, "prefab", "/Bullet/");
			this.init_pool("Eff_Hit_Arrow", 3, 3, "prefab", "/Effect/");
			this.init_pool("Eff_DeathByArcher", 3, 3, "prefab", "/Effect/");
			this.init_pool("BT_1", 2, 3, "tower", null);
			this.init_pool("war1", 3, 3, "avatar", "/Warrior/");
			this.init_pool("CT_1", 2, 3, "tower", null);
			this.init_pool("blt_bomb_1", 3, 3, "prefab", "/Bullet/");
			this.init_pool("Eff_Cannon_Crack", 3, 3, "prefab", "/Effect/");
			this.init_pool("Eff_DeathByCannon", 3, 3, "prefab", "/Effect/");
			this.init_pool("MT_1", 2, 3, "tower", null);
			this.init_pool("blt_magic_1", 3, 3, "prefab", "/Bullet/");
			this.init_pool("Eff_Hit_Magic", 3, 3, "prefab", "/Effect/");
			this.init_pool("Magic_Explosion", 3, 3, "prefab", "/Effect/");
			this.init_pool("Eff_DeathByMagic", 3, 3, "prefab", "/Effect/");
			
			this.init_pool("EFF_Click", 2, 3, "prefab", "/Effect/");
			this.init_pool("EFF_LvUP_02", 2, 3, "prefab", "/Effect/");
			this.init_pool("EFF_Heal", 3, 3, "prefab", "/Effect/");
			this.init_pool("EFF_Blood", 3, 3, "prefab", "/Effect/");
		}
		
		StartCoroutine(co_check_pool());
	}
	
	/// <summary>
	/// Runs until the component is destroyed: every 10 seconds each pool gets one delete_last call.
	/// </summary>
	IEnumerator co_check_pool()
	{
		while(true)
		{
			yield return StartCoroutine(KgGameLogic.co_wait_for_time(10f));
			
			foreach(KeyValuePair<string, BaseObjectPool<GameObject>> kvp in this.m_namePool)
			{
				kvp.Value.delete_last();
			}
		}
	}
	
	void OnDestroy()
	{
		StopAllCoroutines();
		
		s_instance = null;
	}
	
	/// <summary>
	/// An unknown type gets a pool loaded from the default "prefab" path; _count matters only on
	/// that first call.
	/// </summary>
	public GameObject pop_unit(string _type, int _count = 3)
	{
		if(!this.m_namePool.ContainsKey(_type))
			this.init_pool(_type, _count);

		BaseObjectPool<GameObject> pool = this.m_namePool[_type];
		if(null == pool)
			return null;
		
		return pool.pop();
	}
	
	public GameObject pop_unit(string _type, string _path, string _pathMid = null)
	{
		if(!this.m_namePool.ContainsKey(_type))
			this.init_pool(_type, 3, 3, _path, _pathMid);

		BaseObjectPool<GameObject> pool = this.m_namePool[_type];
		if(null == pool)
			return null;
		
		return pool.pop();
	}	
	
	public void return_to_pool(string _type, GameObject _unit, float _delay)
	{
		if(null == s_instance)
			return;
		
		// An unknown type is ignored and the unit is left as it is.
		if(false == this.m_namePool.ContainsKey(_type))
			return;
		
		BaseObjectPool<GameObject> pool = this.m_namePool[_type];
		if(null == pool)
			return;

		if(_delay > 0f)
		{
			// The third argument makes the tween ignore Unity's time scale; its own timeScale is
			// set to the current game speed and can be changed later through the tag. If the pool
			// has been destroyed by then, the null check skips the return.
			DOVirtual.DelayedCall(_delay, ()=>{
				if(null != this)
				{
					StartCoroutine(co_return_to_pool(pool, _unit));
				}
			}, true).SetId(this.m_tagTween).timeScale = KgGameLogic.get_game_speed();
		}
		else
		{
			StartCoroutine(co_return_to_pool(pool, _unit));
		}
	}
	
	IEnumerator co_return_to_pool(BaseObjectPool<GameObject> _pool, GameObject _unit)
	{
		if(null == _unit)
			yield break;
		
		// The unit is hidden and reparented at once but pushed back only after 0.125 s, so a pop
		// during that gap cannot receive it.
		_unit.SetActive(false);
		_unit.transform.SetParent(this.m_poolHolder.transform, false);
		
		yield return new WaitForSeconds(0.125f);
		
		_pool.push(_unit);
	}
	
	public void set_update_speed(float _timeScale)
	{
		Helper.tween_time_scale(this.m_tagTween, _timeScale, true);
	}
	
	public void init_pool(string _type, int _count = 3, int _max = 3, string _path = "prefab", string _pathMid = null)
	{
		if(this.m_namePool.ContainsKey(_type))
			return;
		
		// A second init for a key already present returns early. The factory closure keeps _path
		// and _pathMid; each new unit starts inactive under m_poolHolder, and its KgUnit, if any,
		// records the key.
		this.m_namePool[_type] = new BaseObjectPool<GameObject>(_count, ()=>{
			GameObject unit = BundleManager.instance().instantiate_resource<GameObject>(_path, _type, _pathMid);
			unit.SetActive(false);
			unit.transform.SetParent(this.m_poolHolder.transform, false);

			KgUnit kgUnit = unit.GetComponent<KgUnit>();
			if(null != kgUnit)
			{
				kgUnit.m_prefabType = _type;
			}
			
			return unit;
		}, _max) { m_strKey = _type };
	}
}
