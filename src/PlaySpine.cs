/*
 * Plays a queue of Spine animations on a SkeletonAnimation or SkeletonGraphic found on this
 * object. It can deactivate the object when the last queued animation completes, or after a fixed
 * time. Each m_motions entry is comma-separated: name, loop flag, queue delay, and seconds to wait
 * before queuing the next entry.
 */
using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

public class PlaySpine : MonoBehaviour
{
	public float m_preDealy;
	public string[] m_motions;
	public bool m_autoDisable;
	public float m_fAutoDisable;

	private SkeletonAnimation m_spineAni;
	private SkeletonGraphic m_spineGraphicAni;
	/// <summary>
	/// Holds the last queued animation name; the Complete handlers compare against it before
	/// deactivating.
	/// </summary>
	private string m_lastAni = string.Empty;

	private void Start()
	{
		m_spineAni = GetComponent<SkeletonAnimation>();
		if (m_spineAni)
		{
			StartCoroutine(co_play());
			if (m_autoDisable)
			{
				if (m_spineAni.state != null)
				{
					m_spineAni.state.Complete += delegate (TrackEntry entry)
					{
						if (entry.Animation.name == m_lastAni)
						{
							Invoke("on_disable", 0.125f);
						}
					};
				}
			}
		}
		else
		{
			m_spineGraphicAni = GetComponent<SkeletonGraphic>();
			if (m_spineGraphicAni)
			{
				StartCoroutine(co_play_graphic());
				if (m_autoDisable)
				{
					if (m_spineGraphicAni.AnimationState != null)
					{
						m_spineGraphicAni.AnimationState.Complete += delegate (TrackEntry entry)
						{
							if (entry.Animation.name == m_lastAni)
							{
								Invoke("on_disable", 0.125f);
							}
						};
					}
				}
			}
		}
	}

	private void OnEnable()
	{
		// On the first enable, OnEnable runs before Start, while both components are still unset,
		// so the coroutines exit at once. Playback then starts from Start, and only later enables
		// replay from here.
		if (m_spineGraphicAni)
		{
			StartCoroutine(co_play_graphic());
		}

		StartCoroutine(co_play());

		// The timed disable does not depend on the animation queue and starts on every enable,
		// including the first.
		if (m_fAutoDisable != 0f)
		{
			StartCoroutine(co_disable());
		}
	}

	private void on_disable()
	{
		gameObject.SetActive(false);
	}

	private IEnumerator co_play()
	{
		if (m_spineAni == null)
		{
			yield break;
		}

		if (m_motions.Length == 0)
		{
			yield break;
		}

		if (m_preDealy > 0f)
		{
			yield return new WaitForSeconds(m_preDealy);
		}

		string[] info = m_motions[0].Split(',');
		// With no flag, the first entry loops only when it is the only entry. A given flag goes
		// through bool.Parse, which accepts true or false in any case and throws on anything else.
		bool isLoop = m_motions.Length == 1;
		if (info.Length > 1)
		{
			isLoop = bool.Parse(info[1]);
		}

		// Checked after the pre-delay, so a state that is still missing then ends playback.
		if (m_spineAni.state == null)
		{
			yield break;
		}

		m_spineAni.state.SetAnimation(0, info[0], isLoop);
		if (m_motions.Length == 1)
		{
			m_lastAni = info[0];
			yield break;
		}

		for (int i = 1; i < m_motions.Length; i++)
		{
			string[] info2 = m_motions[i].Split(',');
			bool isLoop2 = false;
			if (info2.Length >= 2)
			{
				// Later entries loop only on the exact text "true"; with no flag, only the last
				// entry loops.
				isLoop2 = info2[1] == "true";
			}
			else
			{
				isLoop2 = i == m_motions.Length - 1;
			}

			float delay = 0f;
			if (info2.Length >= 3)
			{
				delay = float.Parse(info2[2], CultureInfo.InvariantCulture);
			}

			// The third field is the queue delay, e.g. "jump,false,0.5" queues jump, not looping,
			// with a delay of 0.5.
			m_spineAni.state.AddAnimation(0, info2[0], isLoop2, delay);
            if (i == m_motions.Length - 1)
            {
                m_lastAni = info2[0];
            }

			// A fourth field pauses this coroutine for that many seconds before it queues the next
			// entry; otherwise it waits one frame.
			if (info2.Length == 4)
			{
				yield return new WaitForSeconds(float.Parse(info2[3], CultureInfo.InvariantCulture));
			}
			else
			{
				yield return null;
			}
		}
	}

	private IEnumerator co_play_graphic()
	{
		if (m_spineGraphicAni == null)
		{
			yield break;
		}

		if (m_motions.Length == 0)
		{
			yield break;
		}

		if (m_preDealy > 0f)
		{
			yield return new WaitForSeconds(m_preDealy);
		}

		string[] info = m_motions[0].Split(',');
		bool isLoop = m_motions.Length == 1;
		if (info.Length > 1)
		{
			isLoop = bool.Parse(info[1]);
		}

		// Unlike co_play, this path does not null-check the animation state.
		m_spineGraphicAni.AnimationState.SetAnimation(0, info[0], isLoop);
		if (m_motions.Length == 1)
		{
			m_lastAni = info[0];
			yield break;
		}

		for (int i = 1; i < m_motions.Length; i++)
		{
			string[] info2 = m_motions[i].Split(',');
			bool isLoop2 = false;
			if (info2.Length >= 2)
			{
				isLoop2 = info2[1] == "true";
			}
			else
			{
				isLoop2 = i == m_motions.Length - 1;
			}

			float delay = 0f;
			if (info2.Length >= 3)
			{
				delay = float.Parse(info2[2], CultureInfo.InvariantCulture);
			}

			m_spineGraphicAni.AnimationState.AddAnimation(0, info2[0], isLoop2, delay);
			if (i == m_motions.Length - 1)
			{
				m_lastAni = info2[0];
			}

			if (info2.Length == 4)
			{
				yield return new WaitForSeconds(float.Parse(info2[3], CultureInfo.InvariantCulture));
			}
			else
			{
				yield return null;
			}
		}
	}

	private IEnumerator co_disable()
	{
		yield return new WaitForSeconds(m_fAutoDisable);
		on_disable();
	}
}
