/*
 * Waits a random 1 to 3 seconds, then grows the scale by 1.5 on each axis and back forever, e.g.
 * from 1 to 2.5.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScaleForever : MonoBehaviour
{
    IEnumerator Start()
    {
        yield return new WaitForSeconds(Random.Range(1f, 3f));

        transform.DOScale(1.5f, Random.Range(1f, 1.5f)).SetRelative(true).SetLoops(-1, LoopType.Yoyo);
    }
}
