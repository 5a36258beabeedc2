using System.Collections.Generic;

/// <summary>
/// A one-time event that moves a path's monsters onto another path.
/// </summary>
public struct _StageEvent
{
	public int id_src_path;
	public int id_dest_path;
	public int idx_event_point;
	public string strEventMonId;
}
