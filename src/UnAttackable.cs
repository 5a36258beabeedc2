/*
 * Empty component with no data or behavior, so only its presence on an object can matter.
 */
using UnityEngine;

public class UnAttackable : MonoBehaviour
{
}
