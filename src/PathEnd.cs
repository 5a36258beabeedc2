/*
 * Inspector data only: an integer id and integer x and y offsets, with no behavior.
 */
using UnityEngine;

public class PathEnd : MonoBehaviour
{
    public int m_id = 0;
    public int m_dx = 0;
    public int m_dy = 0;
}
