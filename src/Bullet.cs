using UnityEngine;

/// <summary>
/// The payload of a homing missile: it carries the firing skill and its target (which the launcher
/// may change on the way) and hits that target when the missile ends.
/// </summary>
public class Bullet : KgUnit
{
	[HideInInspector] public Agent m_target = null;
	[HideInInspector] public Agent m_parent = null;

	_AgentSkill m_skill;

	public void init(ref _AgentSkill _skill, Agent _target)
	{
		m_skill = _skill;
		m_target = _target;
	}

	/// <summary>
	/// Hits the target, if it is still there, with the skill's bullet func, then goes back to the
	/// pool.
	/// </summary>
	public void on_finalize()
	{
		if (m_parent && Agent.is_valid(m_target) && !m_target.m_isUnAttackable)
		{
			_FuncParam func = m_parent.get_func(ref m_skill, m_skill.bullet);
			m_parent.calc_damage(ref func, m_target, false, m_skill.growth, 1f, m_skill.isCritical, m_parent.m_towerType, gameObject);
		}
		release(0f);
	}
}
