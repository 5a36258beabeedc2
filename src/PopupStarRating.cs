/*
 * Store-rating popup: OK plays a click, opens a market page, adds 100 gems and closes the popup,
 * while cancel only plays the click and closes it.
 */
using UnityEngine;
using DG.Tweening;

public class PopupStarRating : PopupBase
{
    static PopupStarRating s_instance = null;
    public static PopupStarRating instance() { return s_instance; }

    void Awake()
    {
        // The last instance to wake wins, and instance() returns null until some instance has
        // woken.
        s_instance = this;
    }
    void OnEnable()
    {

    }

    public void check_rating()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.quararix.toutiaoads.MyIap");
        // Calls the static Java method query through JNI, which works only in an Android player.
        jc.CallStatic("query");
        jc.Dispose();

    }

   

    public void on_btn_ok()
    {
        SoundPool.instance().play_sound("ui_memu_click2");
        Application.OpenURL("market://details?id=com.velrovo.hdking");
        Globals.instance().curGems += 100;
        PopupManager.instance().on_close_one_popup();
    }

    public void on_btn_cancel()
    {
        SoundPool.instance().play_sound("ui_memu_click2");
        PopupManager.instance().on_close_one_popup();
    }
}
