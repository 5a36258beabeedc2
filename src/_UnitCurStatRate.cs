using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The sum of the stat changes a unit gets from buffs. Fields ending in P are fractions (a stat
/// "ap_p" of 10 adds 0.1, i.e. +10%), the others flat amounts: "ap" adds to every hit, "range" to
/// the attack range in pixels.
/// </summary>
public struct _UnitCurStatRate
{
	public float fAttackP;
	public float fAttack;
	public float fAttackRangeP;
	public float fAttackRange;

	public void clear()
	{
		fAttackP = 0f;
		fAttack = 0f;
		fAttackRangeP = 0f;
		fAttackRange = 0f;
	}

	/// <summary>
	/// Adds a buff's stats for the unit _key. A buff whose id list is set counts only for the units
	/// it names: id "AT_3" leaves AT_4 as it is. Each stat's first value is read.
	/// </summary>
	public void update_buff(_UpgradeBuff _buff, string _key)
	{
		if (_buff.id != null && _buff.id.Length > 0 && System.Array.IndexOf(_buff.id, _key) < 0)
			return;
		if (_buff.dicStat == null)
			return;

		foreach (KeyValuePair<string, string[]> stat in _buff.dicStat)
		{
			add_stat(stat.Key, float.Parse(stat.Value[0], CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// Stats other than ap_p, ap, range_p and range (e.g. the price cut buy_p) are left to whoever
	/// reads them.
	/// </summary>
	public void add_stat(string _name, float _value)
	{
		if (_name == "ap_p") fAttackP += _value * 0.01f;
		else if (_name == "ap") fAttack += _value;
		else if (_name == "range_p") fAttackRangeP += _value * 0.01f;
		else if (_name == "range") fAttackRange += _value;
	}
}
