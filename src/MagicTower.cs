/// <summary>
/// A magic tower. The two cool time values (Inspector) lengthen the time between its beam's damage
/// ticks: 1 + AP + AA seconds.
/// </summary>
public class MagicTower : Agent
{
	public float m_cooltimeTypeAP = 0f;
	public float m_cooltimeTypeAA = 0f;

	protected override void on_init()
	{
		m_towerType = eTowerType.eTYPE_MAGIC;
	}
}
