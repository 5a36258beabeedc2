using UnityEngine;

/// <summary>
/// An archer tower; its arrows leave from m_posOver, the top of the tower, when the target stands
/// above it.
/// </summary>
public class ArcherTower : Agent
{
	public Transform m_posOver;

	protected override void on_init()
	{
		m_towerType = eTowerType.eTYPE_ARCHER;
	}
}
