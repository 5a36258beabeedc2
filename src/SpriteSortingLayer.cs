/*
 * Applies one sorting layer to all listed sprite renderers and gives them rising orders.
 */
using UnityEngine;

public class SpriteSortingLayer : MonoBehaviour
{
	public SpriteRenderer[] m_spriteRenderers;

	public void set_layer(string _layer)
	{
		for (int i = 0; i < m_spriteRenderers.Length; ++i)
		{
			m_spriteRenderers[i].sortingLayerName = _layer;
		}
	}

	public void set_order(int _order)
	{
		for (int i = 0; i < m_spriteRenderers.Length; ++i)
		{
			// Order rises with the array index, e.g. 5 with two sprites gives 5 and 6.
			m_spriteRenderers[i].sortingOrder = _order + i;
		}
	}
}
