/// <summary>
/// Ids of battle units and waves; NONE (0) is "no id", so KgGameLogic.m_idCurWave is NONE until the
/// first wave starts (waves count from 1).
/// </summary>
public static class UnitId
{
	public const int NONE = 0;
}
