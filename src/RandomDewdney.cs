/// <summary>
/// Seeded linear congruential generator: each rand() is (m * previous + k) mod max, starting from
/// the seed s, so the same four numbers always give the same sequence.
/// </summary>
[System.Serializable]
public class RandomDewdney
{
	uint m_seed;
	uint m_mul;
	uint m_add;
	uint m_max = 1;

	public RandomDewdney()
	{
	}

	public void init(int _s, uint _m, uint _k, uint _max)
	{
		m_seed = (uint)_s;
		m_mul = _m;
		m_add = _k;
		m_max = _max == 0 ? 1 : _max;
	}

	/// <summary>
	/// Returns the next number, from 0 to max - 1.
	/// </summary>
	public int rand()
	{
		m_seed = (uint)(((ulong)m_mul * m_seed + m_add) % m_max);
		return (int)m_seed;
	}
}
