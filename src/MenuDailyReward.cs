using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Holds references only; other code must fill and toggle these for each reward entry.
/// </summary>
public class MenuDailyReward : MonoBehaviour
{
	public TextMeshProUGUI	m_title		;	// 表示tep
	public RawImage			m_icon		;	// アイコン
	/// <summary>
	/// Selection frame object, toggled by other code.
	/// </summary>
	public GameObject		m_select	;	// 右下の選択フレーム
	public GameObject		m_check		;	// 受け取り済み
	public Text				m_count		;	// 必要回数
	public GameObject		m_get		;	// 受け取りボタン有効


	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
