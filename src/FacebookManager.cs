/*
 * Every public Report method hands its event name and arguments to the one private report method,
 * which writes them to the Unity log. Callers reach these methods through a single instance that
 * is made on first use.
 */
using UnityEngine;

/// <summary>
/// Reports game events to the analytics service. The service is not rebuilt here: this stand-in
/// only logs each report.
/// </summary>
public class FacebookManager
{
	static FacebookManager s_instance = null;

	public static FacebookManager instance()
	{
		if (s_instance == null)
		{
			s_instance = new FacebookManager();
		}
		return s_instance;
	}

	void report(string _event, params object[] _values)
	{
		// string.Join lists the values in order, separated by a comma and a space. For example,
		// ReportSpentGolds("Shop", 50) logs FacebookManager SpentGolds: Shop, 50.
		Debug.Log("FacebookManager " + _event + ": " + string.Join(", ", _values));
	}

	public void ReportPurchase(string _productId, float _price, string _currency) { report("Purchase", _productId, _price, _currency); }
	public void ReportSaveFail(string _file, int _swap) { report("SaveFail", _file, _swap); }
	public void ReportSaveFailCloud(string _kind, string _user) { report("SaveFailCloud", _kind, _user); }
	public void ReportLoseNextGo(string _mode, int _level, int _wave, string _where) { report("LoseNextGo", _mode, _level, _wave, _where); }
	public void ReportSpentCredits(string _what, int _amount) { report("SpentCredits", _what, _amount); }
	public void ReportSpentGolds(string _what, int _amount) { report("SpentGolds", _what, _amount); }
}
