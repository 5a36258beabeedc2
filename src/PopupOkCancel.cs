using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The message window with OK and, when asked, Cancel. It stays on an active object so instance()
/// works while no message shows; the window itself is m_window, which goes on the popup stack.
/// </summary>
public class PopupOkCancel : MonoBehaviour
{
	static PopupOkCancel s_instance = null;

	public GameObject m_window;
	public Text m_msg;
	public GameObject m_btnCancel;

	Transform m_orgParent = null;
	GameObject m_caller = null;
	Action m_onOk = null;
	Action m_onCancel = null;

	public static PopupOkCancel instance()
	{
		return s_instance;
	}

	void Awake()
	{
		s_instance = this;
		m_orgParent = m_window.transform.parent;
		m_window.SetActive(false);
	}

	void OnDestroy()
	{
		if (s_instance == this) s_instance = null;
	}

	public void show_msg_popup(string _msg, GameObject _caller, bool _cancel, string _name)
	{
		show(_msg, _caller, _cancel, _name, null, null, null);
	}

	/// <summary>
	/// Shows the window under _parent instead of on the popup stack, above a screen that is not a
	/// stacked popup.
	/// </summary>
	public void show_msg_popup(string _msg, GameObject _caller, bool _cancel, string _name, Transform _parent)
	{
		show(_msg, _caller, _cancel, _name, _parent, null, null);
	}

	public void show_msg_popup(string _msg, GameObject _caller, bool _cancel, string _name, Action _onOk, Action _onCancel = null)
	{
		show(_msg, _caller, _cancel, _name, null, _onOk, _onCancel);
	}

	void show(string _msg, GameObject _caller, bool _cancel, string _name, Transform _parent, Action _onOk, Action _onCancel)
	{
		if (isOn()) close();

		m_caller = _caller;
		m_onOk = _onOk;
		m_onCancel = _onCancel;

		m_window.name = _name;
		m_msg.text = _msg;
		m_btnCancel.SetActive(_cancel);

		if (_parent)
		{
			m_window.transform.SetParent(_parent, false);
			m_window.SetActive(true);
		}
		else if (PopupManager.instance())
		{
			PopupManager.instance().on_add_popup(m_window);
		}
		else
		{
			m_window.SetActive(true);
		}
	}

	/// <summary>
	/// The shown window, or null when no message is up.
	/// </summary>
	public GameObject curPopup()
	{
		return isOn() ? m_window : null;
	}

	public bool isOn()
	{
		return m_window.activeSelf;
	}

	/// <summary>
	/// Hides the window without running its callbacks.
	/// </summary>
	public void on_hide_popup()
	{
		m_window.SetActive(false);
		if (m_window.transform.parent != m_orgParent)
		{
			m_window.transform.SetParent(m_orgParent, false);
		}
		m_onOk = null;
		m_onCancel = null;
		m_caller = null;
	}

	public void on_btn_ok()
	{
		Action cb = m_onOk;
		close();
		if (cb != null) cb();
	}

	public void on_btn_cancel()
	{
		Action cb = m_onCancel;
		close();
		if (cb != null) cb();
	}

	void close()
	{
		if (PopupManager.instance() && PopupManager.instance().curPopup == m_window)
		{
			PopupManager.instance().on_close_one_popup();
		}
		on_hide_popup();
	}
}
