using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Spine.Unity;
using System.Globalization;

/// <summary>
/// A battle unit that fights: the common base of towers, soldiers and monsters. Its skills come
/// from towerData or monsterData: skill 0 is the main one, and an open skill joins it once learned.
/// A skill's exec says what it does: "fire" shoots through the launcher, "melee" hits the opponent
/// in reach, "summon" is the barracks' own. All units sit under the map's unit layer, so their
/// local positions are map pixels.
/// </summary>
public class Agent : KgUnit
{
	/// <summary>
	/// How close two fighters must stand to hit each other, in pixels.
	/// </summary>
	public const float c_reach = 30f;

	public SkeletonAnimation m_skeletonUnit;
	public Transform m_damagePos;
	public Transform m_back;

	[HideInInspector] public _UnitInfo m_unitInfo;
	[HideInInspector] public _UnitStat m_curStat;
	[HideInInspector] public string m_strDataKey = string.Empty;
	[HideInInspector] public int m_grade = 0;
	[HideInInspector] public eTowerType m_towerType = eTowerType.eTYPE_NONE;
	[HideInInspector] public ObscuredInt m_infinityLevel = 0;
	[HideInInspector] public Button m_btnSite = null;
	[HideInInspector] public Vector3 m_vStandByPos;
	[HideInInspector] public bool m_isUnAttackable = false;
	[HideInInspector] public float m_hp = 0f;

	protected Launcher m_launcher = null;
	protected _UnitCurStatRate m_statRate;
	protected float[] m_coolTimes = new float[0];
	protected List<int> m_skills = new List<int>();
	protected bool m_isReady = false;
	int m_idSite = 0;

	/// <summary>
	/// Alive and on the field: not destroyed, not dead, not back in its pool.
	/// </summary>
	public static bool is_valid(Agent _agent)
	{
		return _agent != null && !_agent.is_dead() && _agent.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Takes a unit's data. The info is copied, so learning a skill changes this unit only. The unit
	/// stands idle, as one back from the pool may still show its death.
	/// </summary>
	protected void set_data(string _key, _UnitInfo _info, _UnitStat _stat)
	{
		if (m_skeletonUnit)
			m_skeletonUnit.state.SetAnimation(0, "idle", true);
		m_strDataKey = _key;
		m_unitInfo = _info;
		m_unitInfo.arrSkills = (_AgentSkill[])_info.arrSkills.Clone();
		if (_info.arrOpenSkillLevel != null)
			m_unitInfo.arrOpenSkillLevel = (int[])_info.arrOpenSkillLevel.Clone();
		m_curStat = _stat;
		m_hp = stat_of(m_curStat.fHp);
		m_coolTimes = new float[m_unitInfo.arrSkills.Length];
		update_stat_rate();
		m_isReady = true;
	}

	/// <summary>
	/// Sets a tower up from towerData on its build site.
	/// </summary>
	public void init_tower(string _key, Button _site, int _idSite, Vector3 _standBy)
	{
		_TowerData data = TowerInfoLoader.instance().get_data(_key);
		m_btnSite = _site;
		m_idSite = _idSite;
		m_vStandByPos = _standBy;
		m_grade = data.nGrade;
		m_nLevel = 0;
		m_infinityLevel = 0;
		set_data(_key, data.info, data.stat);

		m_launcher = GetComponentInChildren<Launcher>(true);
		if (m_launcher)
			m_launcher.init(m_grade);
		on_init();
	}

	protected virtual void on_init()
	{
	}

	/// <summary>
	/// The value of a per-level stat at this unit's level (the last one past its end); 0 when the
	/// data has no such stat.
	/// </summary>
	protected float stat_of(float[] _values)
	{
		if (_values == null || _values.Length == 0)
			return 0f;
		return _values[Mathf.Min(m_nLevel, _values.Length - 1)];
	}

	/// <summary>
	/// Sums what changes this unit's stats: the research buffs that name no skill of its weapon (a
	/// soldier's are its barracks'), the "buff" funcs of its learned passive skills at their level,
	/// and 2% attack per infinity level. Also picks the skills the unit uses: the main one and the
	/// learned active open skills.
	/// </summary>
	public void update_stat_rate()
	{
		m_statRate.clear();
		m_skills.Clear();
		if (m_unitInfo.arrSkills.Length > 0)
			m_skills.Add(0);

		List<_UpgradeBuff> buffs;
		Agent researched = research_unit();
		if (researched.m_unitInfo.weapon != null && KgGameLogic.instance().m_dicUpgradeBuff.TryGetValue(researched.m_unitInfo.weapon, out buffs))
		{
			for (int i = 0; i < buffs.Count; ++i)
			{
				if (buffs[i].skill < 0)
					m_statRate.update_buff(buffs[i], researched.m_strDataKey);
			}
		}

		if (m_unitInfo.arrOpenSkill != null)
		{
			for (int i = 0; i < m_unitInfo.arrOpenSkill.Length; ++i)
			{
				if (m_unitInfo.arrOpenSkillLevel[i] < 0)
					continue;
				_AgentSkill skill = m_unitInfo.arrSkills[m_unitInfo.arrOpenSkill[i]];
				if (!skill.isPassive)
				{
					m_skills.Add(skill.index);
					continue;
				}
				foreach (_FuncParam func in skill.funcs.Values)
				{
					if (func.type != "buff")
						continue;
					foreach (KeyValuePair<string, string[]> stat in func.param)
						m_statRate.add_stat(stat.Key, float.Parse(stat.Value[Mathf.Min(skill.level, stat.Value.Length - 1)], CultureInfo.InvariantCulture));
				}
			}
		}

		m_statRate.fAttackP += 0.02f * m_infinityLevel;
	}

	void Update()
	{
		if (!m_isReady || m_isDied || KgGameLogic.is_game_paused())
			return;

		update_agent(Time.deltaTime * timeScale);
	}

	/// <summary>
	/// The unit whose research applies to this one: itself, or for a soldier its barracks.
	/// </summary>
	protected virtual Agent research_unit()
	{
		return this;
	}

	/// <summary>
	/// Counts the skills' cool times down by _dt (this unit's time) and uses each skill that is
	/// ready.
	/// </summary>
	protected virtual void update_agent(float _dt)
	{
		for (int i = 0; i < m_skills.Count; ++i)
		{
			int index = m_skills[i];
			if (m_coolTimes[index] > 0f)
			{
				m_coolTimes[index] -= _dt;
				if (m_coolTimes[index] > 0f)
					continue;
			}
			if (exec_skill(ref m_unitInfo.arrSkills[index]))
				m_coolTimes[index] = m_unitInfo.arrSkills[index].fCoolTime;
		}
	}

	/// <summary>
	/// Uses a skill: "fire" shoots at the targets in range, the one nearest to its path's end
	/// first; "melee" hits the opponents in reach. Whether the hit is critical is rolled here, so a
	/// projectile carries it. False when there was nothing to hit, and the skill stays ready.
	/// </summary>
	protected virtual bool exec_skill(ref _AgentSkill _skill)
	{
		bool isFire = _skill.execFunc == "fire";
		List<Agent> targets = isFire ? find_targets(ref _skill.mainTarget, transform.localPosition) : get_melee_targets();
		if (targets == null || targets.Count == 0)
			return false;

		_skill.mainTarget.curTarget = targets;
		_skill.isCritical = Random.Range(0f, 100f) < stat_of(m_curStat.fCriticalRate);
		if (m_skeletonUnit && _skill.motion != null)
		{
			m_skeletonUnit.state.SetAnimation(0, _skill.motion[0], false);
			m_skeletonUnit.state.AddAnimation(0, "idle", true, 0f);
		}

		if (!isFire)
			fn_melee(ref _skill, _skill.bullet ?? string.Empty);
		else if (m_launcher)
			m_launcher.fire(targets[0], ref _skill, targets[0].transform.localPosition);
		return true;
	}

	/// <summary>
	/// The opponents a melee skill hits now; none for a unit that does not fight hand to hand.
	/// </summary>
	protected virtual List<Agent> get_melee_targets()
	{
		return null;
	}

	/// <summary>
	/// _opponent alone, once it stands in reach; null for none.
	/// </summary>
	protected List<Agent> in_reach(Agent _opponent)
	{
		if (_opponent == null || Vector3.Distance(transform.localPosition, _opponent.transform.localPosition) > c_reach)
			return null;
		return new List<Agent>() { _opponent };
	}

	/// <summary>
	/// The attack range of a target at this unit's level, with the range buffs: a base of 200 with
	/// +10% and +20 gives 240.
	/// </summary>
	protected float get_range(ref _TargetParam _target)
	{
		float range = stat_of(_target.fRx);
		range += range * m_statRate.fAttackRangeP;
		range += m_statRate.fAttackRange;
		return range;
	}

	/// <summary>
	/// The monsters inside the target's range around _center, the ones nearest to their path's end
	/// first, as many as the target's count (one when unset). Flying monsters are taken only when
	/// the target says fly, ground ones unless it says fly without ground.
	/// </summary>
	protected List<Agent> find_targets(ref _TargetParam _target, Vector3 _center)
	{
		bool fly = _target.isFly, ground = _target.isGround;
		int count = 1;
		if (_target.nCount != null)
			count = _target.nCount[Mathf.Min(m_nLevel, _target.nCount.Length - 1)];
		return find_monsters(_center, get_range(ref _target), count, mon => mon.m_unitInfo.isFlying ? fly : (ground || !fly));
	}

	/// <summary>
	/// Up to _count attackable monsters that _fits accepts inside the range ellipse around _center,
	/// the ones nearest to their path's end first.
	/// </summary>
	protected List<Agent> find_monsters(Vector3 _center, float _range, int _count, System.Predicate<MonProc> _fits)
	{
		List<Target> found = new List<Target>();
		for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
		{
			MonProc mon = MonProc.s_listMonster[i];
			if (is_valid(mon) && !mon.m_isUnAttackable && _fits(mon) && in_range(_center, mon.transform.localPosition, _range))
				found.Add(new Target(mon, mon.get_remain_distance()));
		}
		found.Sort();

		List<Agent> monsters = new List<Agent>();
		for (int i = 0; i < found.Count && i < _count; ++i)
			monsters.Add(found[i].m_agent);
		return monsters;
	}

	/// <summary>
	/// Whether _pos lies inside the ellipse around _center whose x radius is _range and y radius
	/// 0.75 _range, as ranges are drawn on the slanted map.
	/// </summary>
	protected bool in_range(Vector3 _center, Vector3 _pos, float _range)
	{
		return check_area(_center, _pos, _range * _range, _range * _range * 0.5625f);
	}

	/// <summary>
	/// Hits the skill's current targets with one of its funcs (the first one when _funcId names
	/// none): at most _count of them, all of them for 0.
	/// </summary>
	public void fn_melee(ref _AgentSkill _skill, string _funcId, int _count = 0)
	{
		if (_skill.mainTarget.curTarget == null)
			return;

		_FuncParam func = get_func(ref _skill, _funcId);
		int hit = 0;
		foreach (Agent one in _skill.mainTarget.curTarget.ToArray())
		{
			if (!is_valid(one) || one.m_isUnAttackable)
				continue;
			calc_damage(ref func, one, true, _skill.growth, 1f, _skill.isCritical, m_towerType, null);
			if (++hit == _count)
				break;
		}
	}

	public _FuncParam get_func(ref _AgentSkill _skill, string _funcId)
	{
		_FuncParam func;
		if (_skill.funcs != null && _funcId != null && _skill.funcs.TryGetValue(_funcId, out func))
			return func;
		if (_skill.funcs != null)
		{
			foreach (_FuncParam first in _skill.funcs.Values)
				return first;
		}
		return new _FuncParam() { param = new Dictionary<string, string[]>() };
	}

	/// <summary>
	/// One hit of this unit on _target. A func of type "magic_damage" rolls between its map and
	/// map_max against the target's mdp, any other between ap and ap_max against dp; a func
	/// without them uses this unit's stats. The roll gets the skill's growth at this unit's level
	/// and the attack buffs, is doubled (the unit's critical) when critical, cut by defence as
	/// 100 / (100 + def), so dp 50 takes a third off, and scaled by _rate (a splash's fall-off).
	/// A direct hit shows blood on the target, a projectile's hit a spark where it landed; _type
	/// tells the target which tower kind hit it.
	/// </summary>
	public void calc_damage(ref _FuncParam _func, Agent _target, bool _isDirect, Dictionary<string, float[]> _growth, float _rate, bool _isCritical, eTowerType _type, GameObject _bullet)
	{
		bool isMagic = _func.type == "magic_damage";
		string key = isMagic ? "map" : "ap";
		float min = param_of(ref _func, key, stat_of(isMagic ? m_curStat.fMap : m_curStat.fAp));
		float max = param_of(ref _func, key + "_max", stat_of(isMagic ? m_curStat.fMapMax : m_curStat.fApMax));
		float value = max > min ? Random.Range(min, max) : min;

		float[] grow;
		if (_growth != null && _growth.TryGetValue(key, out grow))
			value += stat_of(grow);
		value += value * m_statRate.fAttackP + m_statRate.fAttack;
		if (_isCritical)
			value *= m_curStat.fCritical != null ? stat_of(m_curStat.fCritical) : 2f;

		float def = _target.stat_of(isMagic ? _target.m_curStat.fMdp : _target.m_curStat.fDp);
		value *= 100f / (100f + def) * _rate;

		if (_isDirect)
			KgGameLogic.instance().show_effect("EFF_Blood", _target.transform.localPosition + _target.get_damage_pos(), 1f);
		else if (_bullet != null)
			KgGameLogic.instance().show_effect("Eff_Hit_Magic", _bullet.transform.localPosition, 1f);

		_target.damage(this, value, _type);
	}

	/// <summary>
	/// A func parameter at this unit's level, or _default when the func has none.
	/// </summary>
	public float param_of(ref _FuncParam _func, string _name, float _default)
	{
		string[] values;
		if (_func.param == null || !_func.param.TryGetValue(_name, out values))
			return _default;
		return float.Parse(values[Mathf.Min(m_nLevel, values.Length - 1)], CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Takes _damage off the hp; at zero the unit dies, _type telling which tower kind killed it.
	/// _attacker may be null (bombs, beams).
	/// </summary>
	public void damage(Agent _attacker, float _damage, eTowerType _type = eTowerType.eTYPE_NONE)
	{
		if (m_isDied || m_isUnAttackable)
			return;

		m_hp -= _damage;
		if (m_hp > 0f)
			return;

		m_hp = 0f;
		m_isDied = true;
		if (m_skeletonUnit)
			m_skeletonUnit.state.SetAnimation(0, "death", false);
		on_die(_attacker, _type);
	}

	protected virtual void on_die(Agent _attacker, eTowerType _type)
	{
		release(0.5f);
	}

	protected override void _set_speed(float _timeScale)
	{
		if (m_skeletonUnit)
			m_skeletonUnit.timeScale = _timeScale;
	}

	public virtual Vector3 get_direction()
	{
		return Vector3.zero;
	}

	public virtual float get_move_speed()
	{
		return 0f;
	}

	/// <summary>
	/// Where hits land, from the unit's position.
	/// </summary>
	public Vector3 get_damage_pos()
	{
		return m_damagePos ? m_damagePos.localPosition : Vector3.zero;
	}

	public GameObject get_damage_pos_object()
	{
		return m_damagePos ? m_damagePos.gameObject : gameObject;
	}

	public int get_id_site()
	{
		return m_idSite;
	}

	public virtual void add_infinity_level()
	{
		m_infinityLevel++;
		update_stat_rate();
	}

	/// <summary>
	/// Called once the open skill at _index has gained a level: a passive one changes the stats
	/// from now on, an active one is ready at once.
	/// </summary>
	public void add_passive_skill(int _index)
	{
		update_stat_rate();
		m_coolTimes[_index] = 0f;
	}

	public virtual void on_ready_reset_stand_by_pos()
	{
	}

	public virtual void on_cancel_reset_stand_by_pos()
	{
	}

	/// <summary>
	/// A touch on a tower opens its upgrade ring.
	/// </summary>
	public void on_btn_select()
	{
		KgGameLogic.instance().m_scenePlay.on_btn_tower(this);
	}
}
