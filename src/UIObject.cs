/*
 * Dims an icon to 30% alpha while this object is disabled and restores it to full on enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIObject : MonoBehaviour
{
	public RawImage m_iconAlpha;

	private void OnEnable()
	{
		if (m_iconAlpha)
		{
			m_iconAlpha.color = Color.white;
		}
	}

	private void OnDisable()
	{
		if (m_iconAlpha)
		{
			m_iconAlpha.color = new Color(1f, 1f, 1f, 0.3f);
		}
	}

	public void SetAlpha(Toggle _toggle)
	{
		if (_toggle.isOn)
		{
			// Tints this object's own RawImage, not m_iconAlpha, and uses 60% alpha when the
			// toggle is off.
			GetComponent<RawImage>().color = Color.white;
		}
		else
		{
			GetComponent<RawImage>().color = new Color(1f, 1f, 1f, 0.6f);
		}
	}

	public void SetActiveInverse(bool _active)
	{
		gameObject.SetActive(!_active);
	}
}
