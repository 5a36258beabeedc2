/*
 * Asks a reward server for a payout when the player presses OK. It posts the user's idx and a game
 * id with a 5 second timeout, while a wait indicator replaces the button. A network error only
 * restores the button. The response body is read as an integer. A positive amount adds that many
 * gems and opens an item info popup; anything else shows a failure message. Either way the
 * coroutine waits for that popup to close, then restores the button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Networking;
using CodeStage.AntiCheat.ObscuredTypes;

public class PopupReward : PopupBase
{
    /////////////////////////////////
    public Text m_text;

    public GameObject m_wait;
    public GameObject m_button;
    public Transform m_root;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnEnable()
    {
        StartCoroutine(co_start());
    }

    IEnumerator co_start()
    {
        m_button.SetActive(true);
        m_wait.SetActive(false);
        yield return null;
    }

    public void on_btn_ok()
    {
        StartCoroutine(co_check_reward());
    }

    IEnumerator co_check_reward()
    {
        m_button.SetActive(false);
        m_wait.SetActive(true);
        // This yields one frame so the wait indicator can appear before the request is built and
        // sent.
        yield return null;

        // Posting 방식으로 데이터를 보낸다.
        WWWForm form = new WWWForm();
        // idx는 사용자의 서버내 고유 식별자
        string idx = DataManager.instance().m_secureData.name;
        // The name must be at least 4 characters long, or Substring throws. The first four
        // characters are dropped.
        form.AddField("idx", idx.Substring(4));
        // gameid는 게임종류를 의미함.
        form.AddField("gameid", "1301");
        UnityWebRequest request = UnityWebRequest.Post("https://rewards.example:33364/GameData/GameReward.aspx", form);
        // The timeout is in seconds.
        request.timeout = 5;
        yield return request.Send();

        // isError covers transport failures. An HTTP error body that is not a number is parsed as
        // 0 below and shows the failure message.
        if (request.isError)
        {
            Debug.Log(request.error);
            request.Dispose();
            m_button.SetActive(true);
            m_wait.SetActive(false);
            yield break;
        }

        // 받아오는 결과는 int값이다.
        // 오류가 발생한 경우 0을 반환한다.
        Debug.Log(request.downloadHandler.text);
        int result;
        // A body that is not an integer becomes 0. For example, "12" adds 12 gems, while "" or
        // "ok" leads to the failure branch.
        if (!int.TryParse(request.downloadHandler.text, out result))
            result = 0;
        request.Dispose();
        if (result > 0)
        {
            // 보상지급
            Globals.instance().curGems += result;
            string title = LocalTextLoader.instance().get_string("ui_success");
            string item = LocalTextLoader.instance().get_string("ui_gem");

            // The item name and amount fill the reward template, and that text is then wrapped by
            // the second template.
            string desc = string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), item, result);
            desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), desc);

            PopupManager.instance().on_add_popup("popupItemInfo");
            PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, "Icon_Gem", m_root, false);

            // The loop ends once the top popup is gone or has a different name, so the added popup
            // must be named popupItemInfo.
            while (PopupManager.instance().curPopup && PopupManager.instance().curPopup.name == "popupItemInfo")
                yield return null;
        }
        else //지급실패
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("ui_support_fail"), this.gameObject, false, "supportFail", m_root);
            while (PopupOkCancel.instance().isOn())
                yield return null;
        }

        // This runs after both the success and the failure branches, so OK can be pressed again.
        m_button.SetActive(true);
        m_wait.SetActive(false);

    }


    public void on_btn_cancel()
    {
        PopupManager.instance().on_close_one_popup(false);
    }
}
