/*
 * Pans the m_rectMove transform by a one-finger drag or a mouse drag, and moves m_popup by the
 * same amount. A gesture becomes a pan only after it travels more than MAX_MOVE, and from then
 * until it ends the close button is disabled. While this component is enabled it turns off the
 * PinchZoom on m_rectMove, and it turns that back on when disabled. A step that would leave the
 * scale-dependent range around the origin is dropped whole rather than clamped.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinchMove : MonoBehaviour
{
    /// <summary>
    /// Travel, in touch or mouse units, that a gesture must exceed before panning starts.
    /// </summary>
    private const float MAX_MOVE = 6f;

    public Transform m_rectMove = null;
    public Transform m_popup = null;
    public Button m_closeButton = null;

    private bool m_isTouch = false;
    private bool m_isMove = false;
    private float m_height = 0f;
    private Vector2 m_delta = new Vector2();

    void Start()
    {
        // Half the gap between a 1920 reference height and the screen height; e.g. a 1080-pixel
        // screen gives 420, the vertical pan limit at full zoom.
        m_height = (1920f - Screen.height) * 0.5f;
    }

    void OnEnable()
    {
        if (m_rectMove != null)
        {
            // The GetComponent result is used directly, so m_rectMove must carry a PinchZoom.
            m_rectMove.GetComponent<PinchZoom>().enabled = false;
        }
    }

    void OnDisable()
    {
        if (m_rectMove != null)
        {
            m_rectMove.GetComponent<PinchZoom>().enabled = true;
        }
    }

    void Update()
    {
        // Only a single finger pans; any other count ends the gesture and turns the close button
        // back on, unless no finger is down and the mouse button is held for a mouse pan.
        if (Input.touchCount == 1)
        {
            if (m_isMove)
            {
				update_move();
            }
            else if (m_isTouch)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    // Deltas are summed from the touch's start, so slow drags still pass the
                    // threshold.
                    m_delta += Input.GetTouch(0).deltaPosition;

                    if (Vector2.Distance(Vector2.zero, m_delta) > MAX_MOVE)
                    {
                        m_isMove = true;

                        if (m_closeButton != null)
                        {
                            m_closeButton.enabled = false;
                        }
                    }
                }
            }
            else
            {
                // The first frame of a single touch only arms the gesture and zeroes the travel.
                m_isTouch = true;
                m_delta = Vector2.zero;
            }
        }
        else if (Input.touchCount > 0 || !Input.GetMouseButton(0))
        {
            m_isTouch = false;
            m_isMove = false;

            if (m_closeButton != null)
            {
                m_closeButton.enabled = true;
            }
        }
    }

    void OnMouseDown()
    {
        // Unity sends OnMouse events only for presses over this object's collider.
        m_isTouch = true;
        // For mouse input m_delta holds the last mouse position (the press position until the pan
        // starts), not an accumulated delta.
        m_delta = Input.mousePosition;
    }

    void OnMouseDrag()
    {
        if (m_isMove)
        {
            update_move_by_mouse();
        }
        else if (m_isTouch && Vector2.Distance(Input.mousePosition, m_delta) > MAX_MOVE)
        {
            m_isMove = true;

            if (m_closeButton != null)
            {
                m_closeButton.enabled = false;
            }
        }
    }

    void OnMouseUp()
    {
        m_isTouch = false;
        m_isMove = false;

        if (m_closeButton != null)
        {
            m_closeButton.enabled = true;
        }
    }

    void update_move()
    {
        if (Input.GetTouch(0).phase == TouchPhase.Moved)
        {
            Vector2 deltaPosition = Input.GetTouch(0).deltaPosition;

            Vector3 pos = m_rectMove.localPosition;
            pos += new Vector3(deltaPosition.x, deltaPosition.y);

            Vector3 scale = m_rectMove.localScale;
            // Lerp clamps its factor to 0..1, so the range is 0 at scale 0.8 or below and 560 at
            // 1.5 or above; e.g. it is 160 at scale 1.
            float range_x = Mathf.Lerp(0f, 560f, (scale.x - 0.8f) / 0.7f);
            // Going out of range on either axis drops the whole step, so the position never moves
            // partway to the edge.
            if (-range_x > pos.x)
            {
                return;
            }
            else if (range_x < pos.x)
            {
                return;
            }

            float range_y = Mathf.Lerp(0f, m_height, (scale.y - 0.8f) / 0.7f);
            if (-range_y > pos.y)
            {
                return;
            }
            else if (range_y < pos.y)
            {
                return;
            }

            m_rectMove.localPosition = pos;
            if (m_popup != null)
            {
                // The popup moves only when the step is accepted, so it stays aligned with the
                // panned content.
                m_popup.localPosition += new Vector3(deltaPosition.x, deltaPosition.y);
            }
        }
    }

    void update_move_by_mouse()
    {
        // The mouse's move since the last frame, as a touch's deltaPosition is.
        Vector2 deltaPosition = (Vector2)Input.mousePosition - m_delta;
        // Storing the current position makes the next frame's delta relative to this one.
        m_delta = Input.mousePosition;

        Vector3 pos = m_rectMove.localPosition;
        pos += new Vector3(deltaPosition.x, deltaPosition.y);

        Vector3 scale = m_rectMove.localScale;
        float range_x = Mathf.Lerp(0f, 560f, (scale.x - 0.8f) / 0.7f);
        if (-range_x > pos.x)
        {
            return;
        }
        else if (range_x < pos.x)
        {
            return;
        }

        float range_y = Mathf.Lerp(0f, m_height, (scale.y - 0.8f) / 0.7f);
        if (-range_y > pos.y)
        {
            return;
        }
        else if (range_y < pos.y)
        {
            return;
        }

        m_rectMove.localPosition = pos;
        if (m_popup != null)
        {
            m_popup.localPosition += new Vector3(deltaPosition.x, deltaPosition.y);
        }
    }
}
