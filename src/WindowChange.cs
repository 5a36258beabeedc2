/*
 * Overrides the rect resize callback with an empty body, so resizes do nothing here.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WindowChange : UIBehaviour
{
	protected override void OnRectTransformDimensionsChange()
	{
	}
}
