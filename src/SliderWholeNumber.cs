/*
 * Drives a Slider in whole steps. init_slider sets the limit, shows the matching images and sets
 * the top value, while set_value clamps to m_max.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderWholeNumber : MonoBehaviour
{
	public Image[] m_imageBackgrounds;
	public Image[] m_imageCovers;

	private Slider m_slider;
	private int m_max;

	private void Start()
	{
		m_slider = GetComponent<Slider>();

		// 값 셋팅: the value init_slider sets, which it skips when called before Start.
		set_value(m_max - 1);
	}

	private void OnEnable()
	{
	}

	public void init_slider(int _max)
	{
		m_max = _max;
		
		_max--;

		for (int i = 0; i < m_imageBackgrounds.Length; ++i)
		{
			// For init_slider(4), images 0 to 2 show and the value becomes 3. m_imageCovers needs
			// at least as many entries as m_imageBackgrounds.
			m_imageBackgrounds[i].gameObject.SetActive(i < _max);
			m_imageCovers[i].gameObject.SetActive(i < _max);
		}

		// 값 셋팅
		set_value(_max);
	}

	public void set_value(int _value)
	{
		if (m_slider == null)
		{
			return;
		}

		if (_value > m_max)
		{
			_value = m_max;
		}

		m_slider.value = _value;
	}
}
