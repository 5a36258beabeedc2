using UnityEngine.UI;

/// <summary>
/// Tells what a chest may hold.
/// </summary>
public class PopupChestInfo : PopupBase
{
	public Text m_desc;

	public void set_key(string _desc)
	{
		m_desc.text = _desc;
	}

	public void on_btn_close()
	{
		PopupManager.instance().on_close_one_popup();
	}
}
