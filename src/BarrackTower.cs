using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The barracks: it keeps m_soldierCount soldiers (data war&lt;grade&gt;, prefab war1) guarding its
/// rally point m_vStandByPos, within its main skill's range of that point. A fallen soldier comes
/// back after the summon skill's cool time. The rally point may move anywhere in the same range of
/// the tower.
/// </summary>
public class BarrackTower : Agent
{
	public int m_soldierCount = 3;
	public GameObject m_area;

	List<Warrior> m_soldiers = new List<Warrior>();
	static readonly Vector3[] s_offsets = { new Vector3(-16f, 8f), new Vector3(16f, 8f), new Vector3(0f, -12f) };

	protected override void on_init()
	{
		m_towerType = eTowerType.eTYPE_BARRACK;
		m_area.SetActive(false);
		while (m_soldiers.Count < m_soldierCount)
			summon();
	}

	void OnDisable()
	{
		for (int i = 0; i < m_soldiers.Count; ++i)
			m_soldiers[i].release(0f);
		m_soldiers.Clear();
		on_cancel_reset_stand_by_pos();
		disable_unit();
	}

	/// <summary>
	/// The summon skill brings one soldier back while some are missing.
	/// </summary>
	protected override bool exec_skill(ref _AgentSkill _skill)
	{
		if (_skill.execFunc != "summon")
			return base.exec_skill(ref _skill);
		if (m_soldiers.Count >= m_soldierCount)
			return false;

		summon();
		return true;
	}

	void summon()
	{
		Warrior soldier = PrefabPool.instance().pop_unit("war1", "avatar", "/Warrior/").GetComponent<Warrior>();
		soldier.gameObject.SetActive(true);
		// A new soldier takes the first post around the rally point that no living one holds.
		int post = 0;
		while (post < s_offsets.Length - 1 && m_soldiers.Exists(s => s.m_vGuardPos == m_vStandByPos + s_offsets[post]))
			++post;
		Vector3 guard = m_vStandByPos + s_offsets[post];
		soldier.init("war" + m_grade, transform.localPosition, guard, get_range(ref m_unitInfo.arrSkills[0].mainTarget), this);
		m_soldiers.Add(soldier);
	}

	/// <summary>
	/// A soldier fell: the next one comes after the summon skill's cool time.
	/// </summary>
	public void on_soldier_dead(Warrior _soldier)
	{
		m_soldiers.Remove(_soldier);
		m_coolTimes[0] = m_unitInfo.arrSkills[0].fCoolTime;
	}

	public override void add_infinity_level()
	{
		base.add_infinity_level();
		for (int i = 0; i < m_soldiers.Count; ++i)
		{
			m_soldiers[i].m_infinityLevel = m_infinityLevel;
			m_soldiers[i].update_stat_rate();
		}
	}

	/// <summary>
	/// Whether _pos (map pixels) is inside the range ellipse around the tower.
	/// </summary>
	public bool is_in_range(Vector3 _pos)
	{
		return in_range(transform.localPosition, _pos, get_range(ref m_unitInfo.arrSkills[0].mainTarget));
	}

	/// <summary>
	/// Moves the rally point; the soldiers let their monsters go and walk there.
	/// </summary>
	public void set_stand_by_pos(Vector3 _pos)
	{
		m_vStandByPos = _pos;
		for (int i = 0; i < m_soldiers.Count; ++i)
			m_soldiers[i].set_guard_pos(_pos + s_offsets[i % s_offsets.Length]);
	}

	/// <summary>
	/// Shows the range and waits for the touch that places the new rally point.
	/// </summary>
	public override void on_ready_reset_stand_by_pos()
	{
		m_area.SetActive(true);
		KgGameLogic.instance().m_waitingBarrack = this;
	}

	public override void on_cancel_reset_stand_by_pos()
	{
		m_area.SetActive(false);
		if (KgGameLogic.instance() && KgGameLogic.instance().m_waitingBarrack == this)
			KgGameLogic.instance().m_waitingBarrack = null;
	}
}
