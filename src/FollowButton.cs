/*
 * Each frame, places this object at a tracked transform's position plus an offset, clamped inside
 * a boundary RectTransform's rect, and does nothing while no start transform is set.
 */
using UnityEngine;

public class FollowButton : MonoBehaviour
{
    public RectTransform m_rectBoundry = null;
    public Transform m_startPos = null;
    public Vector3 m_delta = Vector3.zero;

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(m_startPos == null)
        {
            return;
        }

        // The target point is converted into the boundary's local space so it can be compared
        // directly with the rect's xMin/xMax and yMin/yMax.
        Vector3 pos = m_rectBoundry.InverseTransformPoint(m_startPos.position + m_delta);

        // Each axis is clamped on its own; e.g. with xMax 200 a point at x 250 becomes 200, while
        // y goes through its own check.
        if(pos.x > m_rectBoundry.rect.xMax)
        {
            pos.x = m_rectBoundry.rect.xMax;
        }
        else if (pos.x < m_rectBoundry.rect.xMin)
        {
            pos.x = m_rectBoundry.rect.xMin;
        }
        if (pos.y > m_rectBoundry.rect.yMax)
        {
            pos.y = m_rectBoundry.rect.yMax;
        }
        else if (pos.y < m_rectBoundry.rect.yMin)
        {
            pos.y = m_rectBoundry.rect.yMin;
            
        }

        this.transform.localPosition = pos;


    }
}
