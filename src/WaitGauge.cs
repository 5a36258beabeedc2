/*
 * Spins the bar one full turn per second forever; Incremental adds another 360 degrees on each
 * loop.
 */
using UnityEngine;
using DG.Tweening;

public class WaitGauge : MonoBehaviour
{
	public Transform m_bar;

	private void Start()
	{
		m_bar.DORotate(new Vector3(0f, 0f, 360f), 1f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental);
	}
}
