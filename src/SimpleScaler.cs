/*
 * Waits a random 0.1 to 0.3 seconds, then tweens X and Y scale to the set values and back forever.
 * It uses the sprite target, or the image target when no sprite is set.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SimpleScaler : MonoBehaviour
{
	public float m_fScaleToX;
	public float m_fScaleToY;
	public float m_fDuration = 0.2f;
	public SpriteRenderer m_sprTarget;
	public Image m_imgTarget;

	private IEnumerator Start ()
	{
		yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));

		if (null != m_sprTarget)
		{
			// X and Y run as separate tweens with the same duration.
			m_sprTarget.transform.DOScaleX(m_fScaleToX, m_fDuration).SetLoops(-1, LoopType.Yoyo);
			m_sprTarget.transform.DOScaleY(m_fScaleToY, m_fDuration).SetLoops(-1, LoopType.Yoyo);
		}
		else
		{
			m_imgTarget.transform.DOScaleX(m_fScaleToX, m_fDuration).SetLoops(-1, LoopType.Yoyo);
			m_imgTarget.transform.DOScaleY(m_fScaleToY, m_fDuration).SetLoops(-1, LoopType.Yoyo);
		}
	}
}
