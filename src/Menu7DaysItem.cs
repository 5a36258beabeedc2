/*
 * Holds one list entry's title, description, icon and select, cover and check objects for other
 * code to set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class Menu7DaysItem : MonoBehaviour
{

	public TextMeshProUGUI m_title;
	public TextMeshProUGUI m_desc;
	public RawImage m_icon;
	public GameObject m_select;
	public GameObject m_cover;
	public GameObject m_check;

	private void Start() {
	}
	
	private void Update() 
	{	
	}
}
