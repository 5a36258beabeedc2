/*
 * Shows loading progress given as 0 to 1: set_amount(0.456) fills 45.6% of the bar and shows "
 * 45.6%".
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingGauge : MonoBehaviour {

	public Image m_gauge;
    public Text m_percent;
    public Text m_ment;

    public void init()
    {
        m_gauge.fillAmount = 0.0f;
        m_percent.text = " 0%";
        m_ment.text = "Loading...";
    }

    public void set_amount(float _amount)
    {
        m_gauge.fillAmount = _amount;
        m_percent.text = string.Format(" {0:0.0}%", _amount * 100.0f);
    }

	
}
