/*
 * A popup that tracks at most one shown child object. Closing goes to the child first, so a popup
 * with an open child needs a second close to hide itself.
 */
using UnityEngine;

public class PopupBase : MonoBehaviour 
{
	public GameObject m_curChild = null;

	public virtual void on_show_popup() 
	{
		gameObject.SetActive (true);
	}

	public virtual void on_close_popup() 
	{
		// A child with its own PopupBase is closed through it, which recurses down the chain of
		// open children.
		if (m_curChild) 
		{
			PopupBase pb = m_curChild.GetComponent<PopupBase> ();
			if (null == pb) {
				m_curChild.SetActive (false);
			} else {
				pb.on_close_popup ();
			}
			m_curChild = null;
		} 
		else 
		{
			gameObject.SetActive (false);
		}
	}

	public void on_show_child( GameObject _child ) 
	{
		if (null == _child) {
			on_close_child();
			return;
		}

		// Switching children only deactivates the previous one and does not call its
		// on_close_popup.
		if (m_curChild) {
			m_curChild.SetActive (false);
		}

		m_curChild = _child;
		m_curChild.SetActive (true);
	}

	public void on_close_child() 
	{
		if (m_curChild) 
		{
			PopupBase pb = m_curChild.GetComponent<PopupBase> ();
			if (null == pb) {
				m_curChild.SetActive (false);
			} else {
				pb.on_close_popup ();
			}
			m_curChild = null;
		}
	}
}
