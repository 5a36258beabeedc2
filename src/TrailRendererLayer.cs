/*
 * Copies the sorting layer and order to this object's TrailRenderer once, in Awake; later edits to
 * the fields are not applied.
 */
using UnityEngine;

public class TrailRendererLayer : MonoBehaviour
{
    public string m_sortingLayer = "Default";
    public int m_sortingOrder = 1;

    private void Awake()
    {
        TrailRenderer tr = GetComponent<TrailRenderer>();
        if (tr)
        {
            tr.sortingLayerName = m_sortingLayer;
            tr.sortingOrder = m_sortingOrder;
        }
    }
}
