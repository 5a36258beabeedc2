using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using Spine.Unity;
using System;
using TMPro;
using DG.Tweening;

using GooglePlayGames;
using GooglePlayGames.BasicApi;


public class SceneLogo : MonoBehaviour
{
    public ParticleSystem	S_Par;
    public ParticleSystem	L_Par;

    public SkeletonGraphic	m_spineCI;
    public SpriteRenderer   m_srFader;


    public SceneLogo()
    {
    }

    void Awake()
    {
        Application.targetFrameRate    = Globals.instance ().APP_FPS;
        Screen.sleepTimeout         = SleepTimeout.NeverSleep;

        int height  = 1280 * Screen.height / Screen.width;

        Screen.SetResolution( 1280, height, true );

        DataManager.instance();
    }

    IEnumerator Start()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
                                                                                .EnableSavedGames()
                                                                                .Build();
        PlayGamesPlatform.InitializeInstance( config );
        PlayGamesPlatform.DebugLogEnabled   = true;
        PlayGamesPlatform.Activate();
        Social.localUser.Authenticate( OnAuthenticateHandler);
        
        StartCoroutine( co_ci_play() );

        if( S_Par.isPlaying == true )
        {
            S_Par.Stop();
        }

        yield return new WaitForSeconds( 0.5f );

        if( L_Par.isPlaying == true )
        {
            L_Par.Stop();
        }
#if UNITY_EDITOR
        yield return new WaitForSeconds( 0.0f );
#else
        yield return new WaitForSeconds( 3.25f );
#endif

        cb_load_next_scene();
    }

    IEnumerator co_ci_play()
	{
		m_spineCI.AnimationState.SetAnimation( 0, "idle2_2", false );

		yield return null;
	}
    #region callback
    void cb_load_next_scene ()
    {
        LoadScene.instance().on_lobby_scene();
    }
    #endregion
    void OnAuthenticateHandler( bool result, string errorMessage)
    {
        if( result == true )
        {
            Debug.Log( "pgs logined~" );
        }
        else
        {
            Debug.Log( "pgs login failed! : " + errorMessage );
        }

        if( (int)DataManager.instance().m_secureData.randomS == 0
        && DataManager.instance().m_secureData.randomK == 0 )
        {
            DataManager.instance().m_secureData.randomS      = UnityEngine.Random.Range( 1001, 65535 );
            DataManager.instance().m_secureData.randomM      = (uint)UnityEngine.Random.Range( 1001, 32767 );
            DataManager.instance().m_secureData.randomK      = (uint)UnityEngine.Random.Range( 1001, 65535 );

            DataManager.instance().m_rand.init( DataManager.instance().m_secureData.randomS, DataManager.instance().m_secureData.randomM, DataManager.instance().m_secureData.randomK, 1000000 );
            DataManager.instance().m_secureData.secureKey    = DataManager.instance().m_rand.rand();
        }
    }
}
