using System.Collections.Generic;

/// <summary>
/// Per-level stat arrays of a unit; an array may stay null when the data has no such stat.
/// </summary>
[System.Serializable]
public struct _UnitStat
{
	public float[] fCritical;
	public float[] fHp;
	public float[] fSpeed;
	public float[] fMoveRange;
	public float[] fHeal;
	public float[] fAp;
	public float[] fApMax;
	public float[] fDp;
	public float[] fMap;
	public float[] fMapMax;
	public float[] fMdp;
	public float[] fAccuracy;
	public float[] fCriticalRate;
}
