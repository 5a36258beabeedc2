using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A monster: it walks its path at its speed, stops to fight the soldiers that block it, takes its
/// lives off the player at the path's end and pays its gold when killed.
/// </summary>
public class MonProc : Agent
{
	/// <summary>
	/// The monsters on the field, the dead ones too until they go back to their pool, as the
	/// projectiles' splash loops walk it forwards while they kill.
	/// </summary>
	public static List<MonProc> s_listMonster = new List<MonProc>();

	[HideInInspector] public _Fighter m_fighter;
	[HideInInspector] public List<Agent> m_opponents = new List<Agent>();

	List<Vector3> m_path = null;
	int m_idxNext = 0;
	Vector3 m_vDir = Vector3.zero;
	bool m_isMoving = false;

	/// <summary>
	/// Puts the monster _key on the first point of _path with its stats scaled by the difficulty
	/// rate; _timeScale, the wave's, speeds up all it does (0 leaves it at 1).
	/// </summary>
	public void init(string _key, List<Vector3> _path, float _timeScale)
	{
		m_fighter = FighterInfoLoader.instance().get_data(_key);
		_UnitStat stat = new _UnitStat();
		m_fighter.add_growth_data(ref stat, 0, Globals.instance().get_difficulty_rate());
		set_data(_key, m_fighter.info, stat);

		m_path = _path;
		m_idxNext = 1;
		m_opponents.Clear();
		transform.localPosition = _path[0];
		if (_timeScale > 0f)
			timeScale = _timeScale;
		s_listMonster.Add(this);
	}

	void OnDisable()
	{
		s_listMonster.Remove(this);
		m_opponents.Clear();
		disable_unit();
	}

	/// <summary>
	/// Fights while blocked, else walks on; past the last point it has reached the end.
	/// </summary>
	protected override void update_agent(float _dt)
	{
		m_opponents.RemoveAll(one => !is_valid(one));
		if (m_opponents.Count > 0)
		{
			m_isMoving = false;
			base.update_agent(_dt);
			return;
		}

		m_isMoving = true;
		float step = stat_of(m_curStat.fSpeed) * _dt;
		while (m_idxNext < m_path.Count)
		{
			Vector3 pos = transform.localPosition;
			Vector3 to = m_path[m_idxNext];
			float dist = Vector3.Distance(pos, to);
			if (dist > step)
			{
				m_vDir = (to - pos) / dist;
				transform.localPosition = pos + m_vDir * step;
				return;
			}
			transform.localPosition = to;
			step -= dist;
			++m_idxNext;
		}

		m_isMoving = false;
		KgGameLogic.instance().on_monster_arrived(this);
	}

	/// <summary>
	/// The first opponent, once it stands in reach.
	/// </summary>
	protected override List<Agent> get_melee_targets()
	{
		return in_reach(m_opponents.Count > 0 ? m_opponents[0] : null);
	}

	/// <summary>
	/// A ground monster with fewer opponents than its max_opponent can be blocked by one more.
	/// </summary>
	public bool can_block()
	{
		return !m_unitInfo.isFlying && m_opponents.Count < m_fighter.maxOpponent;
	}

	/// <summary>
	/// The length of path still ahead, in pixels.
	/// </summary>
	public float get_remain_distance()
	{
		float dist = 0f;
		Vector3 pos = transform.localPosition;
		for (int i = m_idxNext; i < m_path.Count; ++i)
		{
			dist += Vector3.Distance(pos, m_path[i]);
			pos = m_path[i];
		}
		return dist;
	}

	public override Vector3 get_direction()
	{
		return m_isMoving ? m_vDir : Vector3.zero;
	}

	/// <summary>
	/// Pixels a second while walking, without the game speed, which projectiles take out of their
	/// flight time as well.
	/// </summary>
	public override float get_move_speed()
	{
		return m_isMoving ? stat_of(m_curStat.fSpeed) * m_baseTimeScale : 0f;
	}

	/// <summary>
	/// Shows the death of the tower kind that killed it and pays the kill.
	/// </summary>
	protected override void on_die(Agent _attacker, eTowerType _type)
	{
		m_opponents.Clear();

		string effect = "EFF_Blood";
		if (_type == eTowerType.eTYPE_ARCHER) effect = "Eff_DeathByArcher";
		else if (_type == eTowerType.eTYPE_CANNON) effect = "Eff_DeathByCannon";
		else if (_type == eTowerType.eTYPE_MAGIC) effect = "Eff_DeathByMagic";
		KgGameLogic.instance().show_effect(effect, transform.localPosition, 1f);

		KgGameLogic.instance().on_monster_killed(this);
		release(0.5f);
	}
}
