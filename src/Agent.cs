using UnityEngine;

/// <summary>
/// A battle unit that fights: the common base of towers, soldiers and monsters.
/// </summary>
public class Agent : KgUnit
{
}
