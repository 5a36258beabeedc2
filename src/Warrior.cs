using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A soldier of a barracks (data war&lt;grade&gt;) or a summoned spirit (data mon&lt;id&gt;): it guards a
/// point, goes for a ground monster that comes within its guard range there and can still be
/// blocked, blocks it (the monster stops at once) and fights it until one of them falls, then walks
/// back.
/// </summary>
public class Warrior : Agent
{
	[HideInInspector] public BarrackTower m_owner = null;
	[HideInInspector] public Vector3 m_vGuardPos;

	MonProc m_target = null;
	float m_guardRange = 0f;

	/// <summary>
	/// Puts the unit _key at _pos to guard _guard within _range pixels; _owner is its barracks,
	/// null for a spirit.
	/// </summary>
	public void init(string _key, Vector3 _pos, Vector3 _guard, float _range, BarrackTower _owner)
	{
		_Fighter data = FighterInfoLoader.instance().get_data(_key);
		_UnitStat stat = new _UnitStat();
		data.add_growth_data(ref stat, 0);
		m_owner = _owner;
		m_infinityLevel = _owner ? _owner.m_infinityLevel : 0;
		set_data(_key, data.info, stat);

		transform.localPosition = _pos;
		m_vGuardPos = _guard;
		m_guardRange = _range;
		m_target = null;
	}

	void OnDisable()
	{
		release_target();
		disable_unit();
	}

	/// <summary>
	/// Walks to its monster, or back to its guard point, and hits what is in reach.
	/// </summary>
	protected override void update_agent(float _dt)
	{
		if (m_target != null && !is_valid(m_target))
			m_target = null;
		if (m_target == null)
			find_target();

		Vector3 goal = m_vGuardPos;
		if (m_target != null)
			goal = m_target.transform.localPosition + new Vector3(c_reach * 0.75f, 0f);
		transform.localPosition = Vector3.MoveTowards(transform.localPosition, goal, stat_of(m_curStat.fSpeed) * _dt);

		base.update_agent(_dt);
	}

	/// <summary>
	/// Takes the ground monster nearest to its path's end among those in guard range that it
	/// already blocks or that can take one more opponent.
	/// </summary>
	void find_target()
	{
		List<Agent> found = find_monsters(m_vGuardPos, m_guardRange, 1, mon => mon.m_opponents.Contains(this) || mon.can_block());
		if (found.Count == 0)
			return;

		m_target = (MonProc)found[0];
		if (!m_target.m_opponents.Contains(this))
			m_target.m_opponents.Add(this);
	}

	protected override Agent research_unit()
	{
		return m_owner ? m_owner : this;
	}

	protected override List<Agent> get_melee_targets()
	{
		return in_reach(m_target);
	}

	/// <summary>
	/// A new guard point lets its monster go.
	/// </summary>
	public void set_guard_pos(Vector3 _pos)
	{
		m_vGuardPos = _pos;
		release_target();
	}

	void release_target()
	{
		if (m_target != null)
			m_target.m_opponents.Remove(this);
		m_target = null;
	}

	protected override void on_die(Agent _attacker, eTowerType _type)
	{
		release_target();
		if (m_owner)
			m_owner.on_soldier_dead(this);
		base.on_die(_attacker, _type);
	}
}
