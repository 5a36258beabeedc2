/*
 * Copies a followed transform's world position onto this object every frame, but only after
 * init(true) turns following on.
 */
using UnityEngine;

public class FollowLayer : MonoBehaviour
{
    public Transform m_follow = null;
    private bool m_bFollow = false;


	// Update is called once per frame
	void Update ()
    {
        if (m_follow && m_bFollow)
        {
            this.transform.position = m_follow.position;
        }
    }

    /// <summary>
    /// init(true) also snaps to the target at once, so the object is in place before the next
    /// Update; m_follow must already be set.
    /// </summary>
    public void init(bool _follow)
    {
        m_bFollow = _follow;

        if (_follow)
        {
            this.transform.position = m_follow.position;
        }
    }
}
