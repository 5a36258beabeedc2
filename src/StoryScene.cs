/*
 * Plain data for a story: a scene holds acts, and each act holds spoken lines and the avatars
 * shown with them, each with a position and delay, enter and leave times.
 */
using System.Collections.Generic;

class StoryAvatar {
	public int m_pos;
	public string m_id;
	public List<string[]> m_motions;
	public int m_x;
	public int m_y;

	public float m_delayTime;
	public float m_enterTime;
	public float m_leaveTime;

	public bool m_show = false;
}

class StoryMent {
	public string m_id;
	public string m_name;
	public int m_tail;
	public float m_delayTime;
	public int m_clear;
}

class StoryAct {
	public int m_id;
	public string m_name;
	public List<StoryMent> m_ments;
	public List<StoryAvatar> m_avatars;
}

class StoryScene {
	public int m_id;
	public List<StoryAct> m_acts;
}
