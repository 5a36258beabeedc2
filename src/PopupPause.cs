/*
 * Runs the in-game pause menu. Enabling it requests an interaction ad and pauses the game logic.
 * Disabling it resumes play unless the game is over. The quit and restart buttons play a click
 * sound and record the wave, then start a coroutine. If ads are enabled and an interstitial is
 * loaded, the coroutine waits for the ad to finish before it loads the lobby or reloads the play
 * scene; restart also resets DOTween first.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using DG.Tweening.Core.Enums;

//--------------------------------------------------
// 일시정지 메뉴 - 재개, 로비, 다시 시작
//--------------------------------------------------

public class PopupPause : PopupBase
{
    //--------------------------------------------------
    // 메뉴가 켜질때 광고 표시 후 일시정지
    //--------------------------------------------------
    void OnEnable()
    {
		GoogleAdMob.instance().ShowInteractionAd();

		// The pause runs right after the ad request, without waiting for the ad.
		on_pause();
    }

    //--------------------------------------------------
    // 메뉴가 꺼질 때 재개 여부 판단
    //--------------------------------------------------
    void OnDisable()
    {
        // After a game over the popup can close without resuming, so the game logic stays stopped.
        if (!KgGameLogic.s_isGameOver)
            on_play();
    }

    //--------------------------------------------------
    // 일시정지
    //--------------------------------------------------
    public void on_pause()
    {
        TutorialProc.instance().hide();

        // The current selection is cleared before pausing.
        KgGameLogic.instance().m_scenePlay.clear_selected();
        KgGameLogic.instance().pause();
    }

    //--------------------------------------------------
    // 재개
    //--------------------------------------------------
    public void on_play()
    {
        // Unity's bool conversion is false for a null or destroyed instance, so in that case
        // resume is skipped.
        if (KgGameLogic.instance())
            KgGameLogic.instance().resume();
    }

    //--------------------------------------------------
    // 나가기
    //--------------------------------------------------
    public void on_btn_quit_game()
    {
        SoundPool.instance().play_sound("ui_memu_click2");
        KgGameLogic.instance().record_wave();
        StartCoroutine(co_show_ads_before_lobby());
    }

    IEnumerator co_show_ads_before_lobby()
    {
        // When ads are off, the scene loads at once.
        if (GoogleAdMob.instance().isShow())
        {
            // With no interstitial loaded, the lobby loads at once, with no 0.4 second delay.
            if (GoogleAdMob.instance().IsLoadedInterstitial == false)
            {
                LoadScene.instance().on_lobby_scene();
                yield break;
            }

            yield return new WaitForSeconds(0.4f);
            GoogleAdMob.instance().ShowInterstitial();
            // Polls once per frame until the ad clears its showing flag.
            while (GoogleAdMob.instance().showInterstitial)
                yield return null;
        }
        LoadScene.instance().on_lobby_scene();
    }

    //--------------------------------------------------
    // 다시 시작
    //--------------------------------------------------
    public void on_btn_restart()
    {
        SoundPool.instance().play_sound("ui_memu_click2");
        KgGameLogic.instance().record_wave();
        StartCoroutine(co_show_ads_before_play());
    }

    IEnumerator co_show_ads_before_play()
    {
        if (GoogleAdMob.instance().isShow())
        {
            if (GoogleAdMob.instance().IsLoadedInterstitial == false)
            {
                // Invoke finds the method by its string name, so this string must stay in step
                // with the reload_map method name.
                Invoke("reload_map", 0.125f);
                yield break;
            }

            yield return new WaitForSeconds(0.4f);
            GoogleAdMob.instance().ShowInterstitial();
            while (GoogleAdMob.instance().showInterstitial)
                yield return null;
        }
        Invoke("reload_map", 0.125f);
    }

    void reload_map()
    {
        // Clear(true) removes all tweens and DOTween's state, so Init must run again before the
        // new scene starts tweening.
        DOTween.Clear(true);
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

        LoadScene.instance().on_play_scene();
    }
}
