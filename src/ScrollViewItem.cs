/*
 * Holds a list item's index and its count, with the count stored as an ObscuredInt.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class ScrollViewItem : MonoBehaviour
{
	public int m_index;
	public ObscuredInt m_count;
}
