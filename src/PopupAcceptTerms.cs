/*
 * Terms popup with two toggles, for the privacy statement and the terms of service, that show the
 * accept button only while both are on. The accept button sets the flag exposed through accepted.
 * Escape toggles a quit confirmation panel whose buttons quit the application or close the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupAcceptTerms : PopupBase
{
    public Button m_btnAccept = null;
    public GameObject m_popupQuit = null;

    private bool m_accepted = false;

    private bool m_privacyStatement = false;
    private bool m_termOfServices = false;

    /// <summary>
    /// Only on_btn_accept writes the flag, so once it is true, unchecking a box later does not
    /// clear it.
    /// </summary>
    public bool accepted
    {
        get { return m_accepted; }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (m_popupQuit.activeSelf)
            {
                m_popupQuit.SetActive(false);
            }
            else
            {
                m_popupQuit.SetActive(true);
            }
        }
    }

    public void on_btn_accept_privacy_statement(bool _on)
    {
        m_privacyStatement = _on;
        check_accept();
    }

    public void on_btn_accept_term_of_services(bool _on)
    {
        m_termOfServices = _on;
        check_accept();
    }

    /// <summary>
    /// The accept button shows only while both boxes are checked.
    /// </summary>
    void check_accept()
    {
        m_btnAccept.gameObject.SetActive(m_privacyStatement && m_termOfServices);
    }

    public void on_btn_accept()
    {
        // Both boxes are checked again here, so a call while either is off leaves the flag false.
        m_accepted = m_privacyStatement && m_termOfServices;
    }

    public void on_btn_quit()
    {
        Application.Quit();
    }

    public void on_btn_cancel_quit()
    {
        m_popupQuit.SetActive(false);
    }

}
