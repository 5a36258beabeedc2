/*
 * Plays this object's AudioSource when enabled or on demand. It skips playback when an attached
 * Toggle is off or when the global music or sound setting for its kind is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlaySound : MonoBehaviour
{
	public bool m_isBGM;
	public bool m_playAtCenter;
	public bool m_playOnAwake = true;
	public float m_valume = 1f;

	private void OnEnable()
	{
		if (m_playOnAwake)
		{
			Play();
		}
	}

	public void Play()
	{
		Toggle toggle = GetComponent<Toggle>();
		if (toggle && !toggle.isOn)
		{
			return;
		}

		if (m_isBGM)
		{
			if (!Globals.instance().musicOn)
			{
				return;
			}
		}
		else
		{
			if (!Globals.instance().soundOn)
			{
				return;
			}
		}

		AudioSource audioSource = GetComponent<AudioSource>();
		if (audioSource)
		{
			if (m_playAtCenter)
			{
				// Plays from the main camera position apart from this AudioSource, so the source's
				// volume is left unchanged.
				AudioSource.PlayClipAtPoint(audioSource.clip, Camera.main.transform.position, m_valume);
			}
			else
			{
				audioSource.volume = m_valume;
				audioSource.Play();
			}
		}
	}
}
