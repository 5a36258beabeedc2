/*
 * Game-over popup offering four ways out: back to a lobby menu, quit, restart, or continue by
 * paying gems. While enabled, it pulses the gem icon and shows the continue fee, which is the
 * continue fee times (continue count + 1). That count is static on KgGameLogic, so each continue
 * bought in a run raises the next price. The lobby and restart paths first show an interstitial ad
 * when ads are enabled and one is loaded. Continue changes the running game's state directly and
 * then closes the popup.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;

public class PopupLose : PopupBase
{
    public TextMeshProUGUI m_textContinue;

    public Transform m_rawIconGem;

    private GameObject m_fx;

    [SerializeField] private string[] m_whereToGo;

    void Update()
    {

    }

    void OnEnable()
    {
        gameObject.SetActive(true);
        // A loop count of -1 repeats the yoyo pulse forever, so OnDisable must kill it.
        m_rawIconGem.DOScale(1.25f, 0.375f).SetLoops(-1, LoopType.Yoyo);
        StartCoroutine(co_trigger_fx());
    }

    public void OnDisable()
    {
        m_rawIconGem.DOKill();
    }

    private IEnumerator co_trigger_fx()
    {
        // For example, a fee of 10 with one continue already used gives multiply 2 and the text
        // "-20".
        ObscuredFloat multiply = KgGameLogic.s_continueCount + 1;
        int fee = KgGameLogic.s_continueFee * (int)multiply;
        m_textContinue.text = "-" + fee;
        yield return new WaitForSeconds(0.3f);
    }

    public void on_btn_go_menu(int _menu)
    {
        // The button's index picks a label from m_whereToGo. An index outside the array throws, so
        // nothing after this line runs.
        FacebookManager.instance().ReportLoseNextGo(Globals.instance().get_difficulty_string(), Globals.instance().m_level, KgGameLogic.instance().m_idCurWave, m_whereToGo[_menu]);
        Globals.instance().m_showMenu = _menu;
        SoundPool.instance().play_sound("ui_memu_click2", null, 1f);
        StartCoroutine(co_show_ads_before_lobby());
    }

    public void on_btn_quit_game()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null, 1f);
        StartCoroutine(co_show_ads_before_lobby());
    }

    IEnumerator co_show_ads_before_lobby()
    {
        // With ads off, this goes straight to the lobby. With ads on but none loaded, it goes to
        // the lobby at once without the 0.4-second wait.
        if(GoogleAdMob.instance().isShow())
        {
            if(!GoogleAdMob.instance().IsLoadedInterstitial)
            {
                LoadScene.instance().on_lobby_scene();
                yield break;
            }
            yield return new WaitForSeconds(0.4f);
            GoogleAdMob.instance().ShowInterstitial();
            while(GoogleAdMob.instance().showInterstitial)
            {
                yield return null;
            }
        }
        LoadScene.instance().on_lobby_scene();
    }

    public void on_btn_restart()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null, 1f);
        FacebookManager.instance().ReportLoseNextGo(Globals.instance().get_difficulty_string(), Globals.instance().m_level, KgGameLogic.instance().m_idCurWave, "retry");
        StartCoroutine(co_show_ads_before_restart());
    }

    IEnumerator co_show_ads_before_restart()
    {
        if(GoogleAdMob.instance().isShow())
        {
            if(!GoogleAdMob.instance().IsLoadedInterstitial)
            {
                // The reload is delayed 0.125 seconds and is called by method name, so renaming
                // reload_map breaks this call.
                Invoke("reload_map", 0.125f);
                yield break;
            }
            yield return new WaitForSeconds(0.4f);
            GoogleAdMob.instance().ShowInterstitial();
            while(GoogleAdMob.instance().showInterstitial)
            {
                yield return null;
            }
        }
        Invoke("reload_map", 0.125f);
    }

    void reload_map()
    {
        // Destroys every active tween, including this popup's gem pulse, and re-initialises
        // DOTween before the play scene loads.
        DG.Tweening.DOTween.Clear(true);
        DG.Tweening.DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
        LoadScene.instance().on_play_scene();
    }

    public void on_btn_continue()
    {
        ObscuredFloat multiple = KgGameLogic.s_continueCount + 1;
        // With a fee of 10 and no continues yet, 10 gems are needed. After paying, the count
        // becomes 1, so the next continue needs 20.
        if (Globals.instance().curGems < KgGameLogic.s_continueFee * (float)multiple)
        {
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("not_enough_jade"));
            return;
        }
        FacebookManager.instance().ReportSpentCredits("Continue_" + KgGameLogic.s_continueCount, KgGameLogic.s_continueFee * (int)multiple);
        Globals.instance().curGems -= KgGameLogic.s_continueFee * (int)multiple;
        KgGameLogic.s_continueCount++;
        
        // Restores life to the level's starting value and clears the game-over flag. It then
        // restarts the once-per-second end check, which first fires after one second.
        KgGameLogic.instance().m_curGameLife = KgGameLogic.instance().m_curLevelData.nLife;
        KgGameLogic.s_isGameOver = false;
        KgGameLogic.instance().InvokeRepeating("check_game_end", 1f, 1f);
        KgGameLogic.instance().resume();
        // The coroutine is started on KgGameLogic rather than on this popup, so it keeps running
        // after on_close_popup.
        KgGameLogic.instance().StartCoroutine(KgGameLogic.instance().co_continue_game());
        on_close_popup();
    }
}
