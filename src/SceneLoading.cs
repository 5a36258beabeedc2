/*
 * Shows a loading screen while the next scene is prepared. Awake fixes the frame rate, resolution
 * and camera size and collects the localized tip lines. Start picks a random picture and tip,
 * loads tower, fighter and stage data when the next scene is "play", and waits for the bundle
 * manager. It then drives the scene's async load through the gauge, while a dotted label cycles
 * every second.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class SceneLoading : MonoBehaviour {
	public string[] m_imagePaths;
	public RawImage m_loadingImage;
	public TextMeshProUGUI m_text;
	public LoadingGauge m_loadingGauge;
	public float m_minDelay = 1.0f;
	
	private List<string> m_ments = new List<string>();
	private int m_newHeight = 720;

	void Awake(){
		Application.targetFrameRate = Globals.instance().APP_FPS;
		Screen.sleepTimeout	 = SleepTimeout.NeverSleep;

		// screen resize
		m_newHeight = 1280*Screen.height/Screen.width;
		Screen.SetResolution( 1280, m_newHeight, true );
		Camera.main.orthographicSize = m_newHeight/2;


		// Tips are read as loading_ment_1, loading_ment_2 and so on, up to the first key that
		// returns an empty string.
		if ( m_ments.Count == 0 ){
			int n  = 1;
			string ment = LocalTextLoader.instance().get_string( "loading_ment_"+n );
			while ( ment != string.Empty ){
				m_ments.Add( ment );
				++n;
				ment = LocalTextLoader.instance().get_string( "loading_ment_"+n );
			}
		}
	}

	// Use this for initialization
	IEnumerator Start () {
		m_loadingGauge.init();

		// Range(1, 100) yields 1 to 99, and the modulo maps it to an index within the array.
		int n = UnityEngine.Random.Range( 1, 100 )%m_imagePaths.Length;
		m_loadingImage.texture = Resources.Load<Texture>( "s_loading/Images/"+ m_imagePaths[n] );
		m_loadingImage.SetNativeSize();
		
		RectTransform rtImage = m_loadingImage.GetComponent<RectTransform>();
		// Images shorter than 80% of the screen height are enlarged with the same aspect ratio. At
		// height 720, an 800×400 image becomes 1152×576.
		if ( m_newHeight*0.8f > rtImage.sizeDelta.y ){
			float newWidth = rtImage.sizeDelta.x * (m_newHeight*0.8f) / rtImage.sizeDelta.y;
			rtImage.sizeDelta = new Vector2( newWidth, m_newHeight*0.8f );
		}

		n = UnityEngine.Random.Range( 1, 100 )%m_ments.Count;
		m_text.text = m_ments[n];


		GC.Collect();

		// 스테이지 정보 로딩
		if ( LoadScene.m_nextScene == "play" ){	
			// info loading
			TowerInfoLoader.instance().load();
			FighterInfoLoader.instance().load( Globals.instance().m_mode != string.Empty );

			// For regular stages, the stars earned on the level cap the chosen difficulty: under 3
			// forces Story, 3 caps it at Challenge, 4 caps it at Hard, and 5 or more leaves it as
			// chosen. A non-empty mode instead loads stage data by mode name.
			if ( Globals.instance().m_mode == string.Empty ){
				if ( Globals.instance().m_eDifficulty != Globals.DIFFICULTY.Story ){
					int nClearStar = Globals.instance().get_clear_state_star( (int)Globals.instance().m_level );
					if ( nClearStar < 3 ){	// 노멀 모드
						Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Story;
					}
					else if ( nClearStar < 4 ){
						if ( Globals.instance().m_eDifficulty > Globals.DIFFICULTY.Challenge ){ 
							Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Challenge;
						}
					}
					else if ( nClearStar < 5 ){	// 하드 모드
						if ( Globals.instance().m_eDifficulty > Globals.DIFFICULTY.Hard ){ 
							Globals.instance().m_eDifficulty = Globals.DIFFICULTY.Hard;
						}
					}
					
				}

				yield return StartCoroutine( StageInfoLoader.instance().co_load( (int)Globals.instance().m_level, Globals.instance().m_eDifficulty, true ) );
			}
			else {
				yield return StartCoroutine( StageInfoLoader.instance().co_load( (string)Globals.instance().m_mode, true ) );
			}
			
		}
		
		BundleManager.instance().load_scene( LoadScene.m_nextScene );
		
		// The minimum delay runs before the bundle check, so the screen stays up for at least
		// m_minDelay seconds.
		yield return new WaitForSeconds( m_minDelay );
		while ( ! BundleManager.instance().m_isLoaded ){
			yield return null;
		}
		

		StartCoroutine( co_start_loading( LoadScene.instance().done() ) );
		
		StartCoroutine( co_loading_text() );

		
	}

	/// <summary>
	/// Unity holds an async load's progress at 0.9 while activation is off, so the loop ends there
	/// and enabling activation lets the scene switch.
	/// </summary>
	public IEnumerator co_start_loading( AsyncOperation _asyncOperation ){
		// prevent allowing scene activation
		_asyncOperation.allowSceneActivation = false;

		// loop until not done
		while ( _asyncOperation.progress < 0.90f )
		{
			m_loadingGauge.set_amount( _asyncOperation.progress );
			yield return true;
		}

		m_loadingGauge.set_amount( _asyncOperation.progress );
		
				

		// once done, activate scene
		_asyncOperation.allowSceneActivation = true;
	}

	/// <summary>
	/// Runs until this object is destroyed with the scene, cycling through one, two and three dots.
	/// </summary>
	private IEnumerator co_loading_text(){
		while ( true ){
			yield return new WaitForSeconds( 1.0f );
			m_loadingGauge.m_ment.text = "loading.";
			yield return new WaitForSeconds( 1.0f );
			m_loadingGauge.m_ment.text = "loading..";
			yield return new WaitForSeconds( 1.0f );
			m_loadingGauge.m_ment.text = "loading...";
		}
	}
}
