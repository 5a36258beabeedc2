/*
 * Sets one sorting layer on all listed mesh renderers and stacks their orders.
 */
using UnityEngine;

public class SortingLayer : MonoBehaviour
{
    public MeshRenderer[] m_meshRenderers;

    public void set_layer (string _layer)
	{
		for (int i = 0; i < m_meshRenderers.Length; ++i)
		{
			m_meshRenderers[i].sortingLayerName = _layer;
		}
	}

	public void set_order (int _order)
	{
		for (int i = 0; i < m_meshRenderers.Length; ++i)
		{
			// Each renderer sits one above the previous: order 10 with three renderers gives 10,
			// 11, 12.
			m_meshRenderers[i].sortingOrder = _order + i;
		}
	}
}
