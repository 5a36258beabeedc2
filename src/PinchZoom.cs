/*
 * Scales this transform with a two-finger pinch, clamped between MIN_SCALE and MAX_SCALE, and
 * keeps its local position inside a range that grows with scale. While two fingers are down the
 * ScrollRect is disabled, and any other touch count re-enables it. Public methods set the scale
 * directly and recompute the minimum from the map's pixel size. Others clamp positions either by
 * the scale-based range or by how far the scaled map overhangs a 1280-wide view.
 */
using UnityEngine;
using UnityEngine.UI;

public class PinchZoom : MonoBehaviour
{
    private const float MAX_SCALE = 1.5f;

    public ScrollRect m_scrollRect;

    private float m_baseDist = 0f;
    private bool m_isScale = false;
    private float m_height = 0f;
    /// <summary>
    /// Not const because on_update_min replaces it; 0.8 is only its starting value.
    /// </summary>
    private float MIN_SCALE = 0.8f;

    private Vector3 m_scale = Vector3.one;
    /// <summary>
    /// Last unclamped scale from the pinch formula.
    /// </summary>
    private float m_scaleValue = 1f;

    void Start()
    {
        // Half the gap between a 1920 reference height and the screen height, used as the vertical
        // position limit at scale 1.5.
        m_height = (1920f - Screen.height) * 0.5f;
    }

    void Update()
    {
        if (Input.touchCount == 2 )
        {
            if (m_isScale)
            {
                check_for_multi_touch();
            }
            else
            {
                // The first frame with two touches only records their distance as the base, and
                // scaling starts on the next frame.
                m_isScale = true;
                m_scrollRect.enabled = false;
                m_baseDist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
            }
        }
        else
        {
            m_isScale = false;
            m_scrollRect.enabled = true;
        }
    }

    void check_for_multi_touch()
    {
        if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
        {
            float dist = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);

            // Each 640 units of change in finger distance changes the scale by 1; e.g. base 300
            // and current 460 give (160 + 640) / 640 = 1.25.
            m_scaleValue = ((dist - m_baseDist) + 640f) / 640f;

            m_scale.x = m_scaleValue;
            m_scale.y = m_scaleValue;

            if (MAX_SCALE < m_scaleValue)
            {
                m_scale.x = MAX_SCALE;
                m_scale.y = MAX_SCALE;
                // Rebasing makes the formula give exactly the clamped scale at the current
                // distance, so pinching back reverses at once; e.g. at 1.5 the base becomes dist -
                // 320.
                m_baseDist = dist + 640f - m_scale.x * 640f;
            }
            else if (m_scaleValue < MIN_SCALE)
            {
                m_scale.x = MIN_SCALE;
                m_scale.y = MIN_SCALE;
                m_baseDist = dist + 640f - m_scale.x * 640f;
            }

            transform.localScale = m_scale;

            // Lerp clamps its factor, so the range runs from 0 at scale 0.8 to 560 at 1.5, e.g.
            // 160 at 1; this 0.8 is fixed and does not follow MIN_SCALE.
            float range_x = Mathf.Lerp(0f, 560f, (m_scale.x - 0.8f) / 0.7f);
            float x = transform.localPosition.x;

            if (-range_x > x)
            {
                x = -range_x;
            }
            else if (range_x < x)
            {
                x = range_x;
            }

            float range_y = Mathf.Lerp(0f, m_height, (m_scale.y - 0.8f) / 0.7f);
            float y = transform.localPosition.y;

            if (-range_y > y)
            {
                y = -range_y;
            }
            else if (range_y < y)
            {
                y = range_y;
            }

            transform.localPosition = new Vector3(x, y);
        }
    }

    public void on_set_scale(float _scale)
    {
        // Shrinking recenters to the origin and growing keeps the position; neither path clamps
        // it.
        if (m_scale.x > _scale)
        {
            transform.localPosition = Vector3.zero;
        }

        m_scale = new Vector3(_scale, _scale);
        transform.localScale = m_scale;
    }

    public void on_update_min()
    {
        // The minimum is the larger of the view-to-map ratios, so the scaled map still spans 1280
        // wide and m_newHeight high; e.g. a 2560 by 1440 map with height 1080 gives max(0.5, 0.75)
        // = 0.75.
        float w = 1280 / KgGameLogic.instance().m_mapPixelSize.x;
        float h = Globals.instance().m_newHeight / KgGameLogic.instance().m_mapPixelSize.y;
        MIN_SCALE = Mathf.Max(w, h);
    }

    public void on_set_scale_min()
    {
        m_scale = new Vector3(MIN_SCALE, MIN_SCALE);
        transform.localScale = m_scale;

        float range_x = Mathf.Lerp(0f, 560f, (m_scale.x - 0.8f) / 0.7f);
        float x = transform.localPosition.x;

        if (-range_x > x)
        {
            x = -range_x;
        }
        else if (range_x < x)
        {
            x = range_x;
        }

        float range_y = Mathf.Lerp(0f, m_height, (m_scale.y - 0.8f) / 0.7f);
        float y = transform.localPosition.y;

        if (-range_y > y)
        {
            y = -range_y;
        }
        else if (range_y < y)
        {
            y = range_y;
        }

        transform.localPosition = new Vector3(x, y);
    }

    public void on_set_scale_1()
    {
        m_scale = new Vector3(1f, 1f);
        transform.localScale = m_scale;

        float range_x = Mathf.Lerp(0f, 560f, (m_scale.x - 0.8f) / 0.7f);
        float x = transform.localPosition.x;

        if (-range_x > x)
        {
            x = -range_x;
        }
        else if (range_x < x)
        {
            x = range_x;
        }

        float range_y = Mathf.Lerp(0f, m_height, (m_scale.y - 0.8f) / 0.7f);
        float y = transform.localPosition.y;

        if (-range_y > y)
        {
            y = -range_y;
        }
        else if (range_y < y)
        {
            y = range_y;
        }

        transform.localPosition = new Vector3(x, y);
    }

    public void on_set_scale_max()
    {
        m_scale = new Vector3(MAX_SCALE, MAX_SCALE);
        // The allowed range only grows with scale, so a position that was valid stays valid at the
        // maximum and is not re-clamped.
        transform.localScale = m_scale;
    }

    public void set_pos(Vector3 _pos)
    {
        transform.localPosition = set_available_pos(_pos);
    }

    /// <summary>
    /// Returns the position clamped to the scale-based range without moving anything; set_pos is
    /// the method that applies it.
    /// </summary>
    public Vector3 set_available_pos(Vector3 _pos)
    {
        float range_x = Mathf.Lerp(0f, 560f, (m_scale.x - 0.8f) / 0.7f);
        float x = _pos.x;

        if (-range_x > x)
        {
            x = -range_x;
        }
        else if (range_x < x)
        {
            x = range_x;
        }

        float range_y = Mathf.Lerp(0f, m_height, (m_scale.y - 0.8f) / 0.7f);
        float y = _pos.y;

        if (-range_y > y)
        {
            y = -range_y;
        }
        else if (range_y < y)
        {
            y = range_y;
        }

        return new Vector3(x, y);
    }

    public Vector3 get_available_pos(Vector3 _pos)
    {
        float w = KgGameLogic.instance().m_mapPixelSize.x * m_scale.x;

        // Half the amount by which the scaled map exceeds the 1280-wide view; e.g. a 2000-wide map
        // at scale 1 allows x from -360 to 360.
        float range_x = (w - 1280f) * 0.5f;
        float range_y = (KgGameLogic.instance().m_mapPixelSize.y * m_scale.y - Globals.instance().m_newHeight) * 0.5f;

        float x = _pos.x;
        if (-range_x > x)
        {
            x = -range_x;
        }
        else if (range_x < x)
        {
            x = range_x;
        }

        float y = _pos.y;
        if (-range_y > y)
        {
            y = -range_y;
        }
        else if (range_y < y)
        {
            y = range_y;
        }

        return new Vector3(x, y);
    }

    /// <summary>
    /// Same clamp, but the overshoot is added into _diff with its sign; e.g. range 360 and x 400
    /// give x 360 and _diff.x += 40, while x -400 gives _diff.x -= 40.
    /// </summary>
    public Vector3 get_available_pos(Vector3 _pos, ref Vector3 _diff)
    {
        float w = KgGameLogic.instance().m_mapPixelSize.x * m_scale.x;

        float range_x = (w - 1280f) * 0.5f;
        float range_y = (KgGameLogic.instance().m_mapPixelSize.y * m_scale.y - Globals.instance().m_newHeight) * 0.5f;

        float x = _pos.x;
        if (-range_x > x)
        {
            _diff.x -= -range_x - x;
            x = -range_x;
        }
        else if (range_x < x)
        {
            _diff.x += x - range_x;
            x = range_x;
        }

        float y = _pos.y;
        if (-range_y > y)
        {
            _diff.y -= -range_y - y;
            y = -range_y;
        }
        else if (range_y < y)
        {
            _diff.y += y - range_y;
            y = range_y;
        }

        return new Vector3(x, y);
    }
}
