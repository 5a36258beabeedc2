/*
 * Inspector data only: an array of linked transforms and an index, with no behavior.
 */
using UnityEngine;

public class PathLink : MonoBehaviour
{
    public Transform[] m_to;
    public int m_index;
}
