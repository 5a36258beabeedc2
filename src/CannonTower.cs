/// <summary>
/// A cannon tower: its shells hit every monster around where they land (BltBomb, finalize_bomb),
/// and what it kills shows the cannon's death.
/// </summary>
public class CannonTower : Agent
{
	protected override void on_init()
	{
		m_towerType = eTowerType.eTYPE_CANNON;
	}
}
