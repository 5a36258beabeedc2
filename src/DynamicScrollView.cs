/*
 * Builds a grid of copies of a template item inside a ScrollRect's content and lays them out by
 * child index, m_maxColumn items per line. Vertical lists grow downward or upward, and horizontal
 * lists grow to the right. initialize_list records the content's starting size, clears the old
 * children and spawns m_noOfItems items through initialize_new_item. It then sizes the content and
 * resets the scroll position. add_new_element appends one more item the same way, and
 * update_item_pos re-places every child with the same formulas after removals. The rest reads,
 * sets or animates the normalized scroll position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events; 



public class DynamicScrollView : MonoBehaviour
{
	public int m_noOfItems = 1;
	public GameObject	m_item;

	public RectTransform m_scrollContent;
	public ScrollRect m_scrollRect;

	public Vector2 m_CellSize;
	public Vector2 m_Spacing;

	/// <summary>
	/// Items per line. Child indices are divided by it, so it must be at least 1.
	/// </summary>
	public int m_maxColumn = 1;

	/// <summary>
	/// Sign of each line's vertical offset. -1 stacks lines downward and 1 stacks them upward;
	/// set_direction sets it, and set_content_size also applies it to the content height.
	/// </summary>
	int m_direction = 1;

	UnityAction<Component> m_callback;
	/// <summary>
	/// Receives the Button clicked inside an item. Listeners are attached only when an item is
	/// created, so it must be set before the items are built.
	/// </summary>
	public UnityAction<Component> CallBack
	{
		set { m_callback = value; }
		get { return m_callback;  }
	}

	/// <summary>
	/// Minimum content size. Together with m_height and m_sized it is captured once by
	/// initialize_list.
	/// </summary>
	float m_width;
	float m_height;
	bool m_sized = false;

	void Awake()
	{
		
	}

	public void set_content_size()
	{
		float height = m_height;
		float width = m_width;

		// Rounds up to whole lines: 7 children in 3 columns gives (7 + 2) / 3 = 3 lines.
		int lines = (m_scrollContent.transform.childCount + m_maxColumn - 1) / m_maxColumn;

		if (m_scrollRect.vertical)
		{
			// Spacing sits above, between and below the lines. With 3 lines, cell 100 and spacing
			// 10 this is 300 + 40 = 340.
			float _height = lines * m_CellSize.y + (lines + 1) * m_Spacing.y;
			// For a downward list (m_direction -1) the larger height is stored negated.
			height = m_direction * Mathf.Max(_height, height);
		}

		if (m_scrollRect.horizontal)
		{
			float _width = lines * m_CellSize.x + (lines + 1) * m_Spacing.x;
			width = Mathf.Max(_width, width);
		}

		// Sets both axes. An axis that does not scroll keeps the size captured at the first build.
		m_scrollContent.sizeDelta = new Vector2(width, height);
	}

	public void initialize_list(bool dir = true)
	{
		// These sizes are captured on the first build, before any item is added, and
		// set_content_size never shrinks below them; a rebuild keeps them.
		if (!m_sized)
		{
			m_width = m_scrollContent.rect.width;
			m_height = m_scrollContent.rect.height;
			m_sized = true;
		}

		set_direction(dir);
		clear_old_element();

		for (int i = 0; i < m_noOfItems; i++)
		{
			initialize_new_item();
		}

		set_content_size();

		// Show the end where the first item is placed: 1 for a downward vertical list, 0
		// otherwise; a horizontal list always places it at the left.
		if(m_scrollRect.vertical && m_direction < 0)
			m_scrollRect.verticalNormalizedPosition = 1.0f;
		else
			m_scrollRect.verticalNormalizedPosition = 0.0f;
		m_scrollRect.horizontalNormalizedPosition = 0.0f;
	}

	public void set_direction(bool bDown)
	{
		m_direction = bDown ? -1 : 1;
	}

	// 최초 생성	initalize_new_item 함수에서 처리
	// 아이템 추가
	public void update_item_pos()
	{
		// The middle column in 1-based terms, e.g. 2 for 3 columns. Columns are placed
		// symmetrically around it.
		float base_pos = (m_maxColumn + 1) * 0.5f;
		// Half a gap along the cross axis. It uses x spacing for vertical lists and y spacing for
		// horizontal ones.
		float halfSpacing = m_Spacing.x * 0.5f;
		if (m_scrollRect.horizontal)
		{
			halfSpacing = m_Spacing.y * 0.5f;
		}

		for ( int i = 0; i < m_scrollContent.transform.childCount; i++ )
		{
			Vector2 position = new Vector2(0.0f, 0.0f);
			int line = i / m_maxColumn;

			if (m_scrollRect.vertical)
			{
				// With 3 columns, column 0 gives x = 1 and lands one cell-plus-gap left of centre,
				// and column 2 gives x = -1 and lands to the right.
				float x = m_maxColumn - (i % m_maxColumn) - base_pos;
				position.x = -x * (m_CellSize.x + m_Spacing.x) - halfSpacing;
	
				position.y = -m_scrollContent.rect.height * 0.5f + m_direction * ((line + 0.5f) * m_CellSize.y + (line + 1) * m_Spacing.y);

			}
			else if(m_scrollRect.horizontal)
			{
				// With 3 columns, column 0 gives y = -1, so it is placed one cell-plus-gap above
				// centre.
				float y = (i % m_maxColumn) - base_pos + 1.0f;
				position.x = -m_scrollContent.rect.width * 0.5f + (line + 0.5f) * m_CellSize.x + (line + 1) * m_Spacing.x;
				position.y = -y * (m_CellSize.y + m_Spacing.y) - halfSpacing;
			}

			// These formulas match initialize_new_item, so re-laid items land exactly where new
			// ones would.
			m_scrollContent.transform.GetChild(i).localPosition = position;
		}
	}

	void clear_old_element()
	{
		// Destroy only takes effect at the end of the frame. DetachChildren then empties the
		// content at once, so items added right after start from index 0.
		for (int i = m_scrollContent.transform.childCount -1; 0 <= i; --i)
		{
			UnityEngine.Object.Destroy(m_scrollContent.transform.GetChild(i).gameObject);
		}
		m_scrollContent.transform.DetachChildren();
	}

	/// <summary>
	/// Takes child indices. They are sorted ascending and removed from the highest down, so each
	/// removal leaves the lower indices unchanged. Positions and content size are not touched, so
	/// update_item_pos and set_content_size are needed afterwards.
	/// </summary>
	public void delete_element(List<int> _list, bool _sort = true)
	{
		if( _sort )
			_list.Sort();

		for( int i = _list.Count -1; 0 <= i; --i )
		{
			Transform delete_obj = m_scrollContent.transform.GetChild(_list[i]);
			// Unparenting drops the child count immediately rather than at the end of the frame.
			delete_obj.parent = null;
			UnityEngine.Object.Destroy(delete_obj.gameObject);
		}
	}

	void initialize_new_item()
	{
		GameObject new_obj = GameObject.Instantiate(m_item);

		if (null != m_callback)
		{
			// Every Button anywhere in the item, the root included, gets a listener. The listener
			// reads m_callback when clicked, so a later CallBack assignment applies to it.
			RectTransform[] rectTransforms = new_obj.GetComponentsInChildren<RectTransform>();
			for (int i = 0; i < rectTransforms.Length; i++)
			{
				Button button = rectTransforms[i].GetComponent<Button>();
				if (null != button)
				{
					button.onClick.AddListener(delegate { m_callback(button); });
				}
			}
		}

		// Anchors every item at the content's bottom-left corner.
		new_obj.GetComponent<RectTransform>().anchorMin = new Vector2(0.0f, 0.0f);
		new_obj.GetComponent<RectTransform>().anchorMax = new Vector2(0.0f, 0.0f);

		Vector2 item_position = new Vector2(0.0f, 0.0f);

		// 커널럼 세팅 및 시작
		float base_pos = (m_maxColumn + 1) * 0.5f;
		float halfSpacing = m_Spacing.x * 0.5f;
		if (m_scrollRect.horizontal)
		{
			halfSpacing = m_Spacing.y * 0.5f;
		}
		// The item is not parented yet, so the current child count is its index. This gives the
		// same line and column update_item_pos would compute for it.
		int line = (m_scrollContent.transform.childCount) / m_maxColumn;
		if ( m_scrollRect.vertical)
		{
			float x = m_maxColumn - (m_scrollContent.transform.childCount % m_maxColumn) - base_pos;
			item_position.x = -x * (m_CellSize.x + m_Spacing.x) - halfSpacing;

			item_position.y = -m_scrollContent.rect.height * 0.5f + m_direction * ((line + 0.5f) * m_CellSize.y + (line + 1) * m_Spacing.y);
		}
		else if (m_scrollRect.horizontal)
		{
			float y = (m_scrollContent.transform.childCount % m_maxColumn) - base_pos + 1.0f;
			item_position.x = -m_scrollContent.rect.width * 0.5f + (line + 0.5f) * m_CellSize.x + (line + 1) * m_Spacing.x;
			item_position.y = -y * (m_CellSize.y + m_Spacing.y) - halfSpacing;
		}

		// Parents before setting localPosition, so the position is in the content's space.
		new_obj.transform.SetParent(m_scrollContent.transform, false);
		new_obj.SetActive(true);
		new_obj.transform.localPosition = item_position;
	}

	#region utility func.
	/// <summary>
	/// A vertical list takes priority; otherwise the horizontal position is returned.
	/// </summary>
	public float get_position()
	{
		if (m_scrollRect.vertical)
			return m_scrollRect.verticalNormalizedPosition;

		return m_scrollRect.horizontalNormalizedPosition;
	}

	public void set_position(float _to)
	{
		if (m_scrollRect.vertical)
			m_scrollRect.verticalNormalizedPosition = _to;
		else
			m_scrollRect.horizontalNormalizedPosition = _to;
	}

	/// <summary>
	/// Maps an item index to a normalized position: with 5 items, index 2 gives 2 / 4 = 0.5. One
	/// item or fewer returns early, which avoids dividing by zero.
	/// </summary>
	public void go_position(int _index, float _time = 0.5f)
	{
		if (m_noOfItems <= 1)
			return;

		if (m_scrollRect.vertical)
		{
			float from = m_scrollRect.verticalNormalizedPosition;
			float target = (float)_index / (m_noOfItems - 1);

			if (from == target)
				return;

			// A coroutine can't start on an object that is inactive, itself or through a parent, so
			// in that case the list jumps straight to the target.
			if (gameObject.activeInHierarchy)
				StartCoroutine(co_move_towards_vertical(_time, from, target));
			else
				m_scrollRect.verticalNormalizedPosition = target;
		}
		else
		{
			float from = m_scrollRect.horizontalNormalizedPosition;
			float target = (float)_index / (m_noOfItems - 1);

			if (from == target)
				return;

			if (gameObject.activeInHierarchy)
				StartCoroutine(co_move_towards_horizontal(_time, from, target));
			else
				m_scrollRect.horizontalNormalizedPosition = target;
		}

		
	}

	/// <summary>
	/// A zero width or height keeps that dimension's current rect size.
	/// </summary>
	public void set_size(float _w, float _h)
	{
		RectTransform rt = m_scrollRect.GetComponent<RectTransform>();

		if (_w == 0)
			_w = rt.rect.width;
		
		if (_h == 0)
			_h = rt.rect.height;
		
		rt.sizeDelta = new Vector2(_w, _h);
	}

	IEnumerator co_move_towards_vertical(float time, float from, float target)
	{
		float i = 0.0f;
		// With time 0.5, i grows by 2 per second and reaches 1 in about half a second. Lerp clamps
		// any overshoot on the last frame.
		float rate = 1.0f / time;
		while (i < 1.0f)
		{
			i += rate * Time.deltaTime;
			m_scrollRect.verticalNormalizedPosition = Mathf.Lerp(from, target, i);
			yield return null;
		}
	}

	IEnumerator co_move_towards_horizontal(float time, float from, float target)
	{
		float i = 0.0f;
		float rate = 1.0f / time;
		while (i < 1.0f)
		{
			i += rate * Time.deltaTime;
			m_scrollRect.horizontalNormalizedPosition = Mathf.Lerp(from, target, i);
			yield return null;
		}
	}

	#endregion

	/// <summary>
	/// m_noOfItems is resynced to the real child count, and the view is scrolled to the top.
	/// </summary>
	public void add_new_element()
	{
		initialize_new_item();

		set_content_size();
		m_noOfItems = m_scrollContent.transform.childCount;
		m_scrollRect.verticalNormalizedPosition = 1.0f;
	}
}

#region Other usesfull class type
/// <summary>
/// Two corners of a rectangle, both zero by default.
/// </summary>
public class ButtonBoundary
{
	public Vector2 min = Vector2.zero;
	public Vector2 max = Vector2.zero;
}
#endregion
