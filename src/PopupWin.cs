/*
 * Runs the stage-clear popup. On enable it locks the menu and hides the cards; unless the popup is
 * shown for a chapter, it reveals up to five stars, each with a shake of the body, and then drops
 * in a reward box. Tapping the box deals one flying card per reward from the game logic's reward
 * lists, and only then are the menu buttons unlocked. Quit, restart and next-stage each lock the
 * menu, optionally wait for an interstitial ad, and then load the lobby or play scene. m_isChapter
 * must be set before the object is enabled, because OnEnable reads it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using Com.LuisPedroFonseca.ProCamera2D;
using Spine;
using Spine.Unity;

public class PopupWin : PopupBase {
	public int MAX_STAR;
	public Transform m_body;
	public GameObject[] m_star;
	
	public SkeletonGraphic m_spineBox;
	public Button m_btnBox;

	public SkeletonGraphic[] m_spineCard;
	public ItemCard[] m_itemCard;

	public Button[] m_btnMenu;
	public Transform m_stone;

	/// <summary>
	/// on_start and co_star read this when the popup opens; true hides the stone and skips the star
	/// reveal.
	/// </summary>
	[HideInInspector] public bool m_isChapter = false;
	void Start(){}

	void OnEnable(){
		on_start();
	}

	void OnDisable(){
		// Resetting here makes the chapter flag last for one showing only, so the next enable
		// returns to the star reveal unless a caller sets it again.
		m_isChapter = false;
	}

	public void on_start(){

		// The buttons stay non-interactable until co_open_box has dealt every reward.
		for ( int i=0; i < m_btnMenu.Length; i++ ){
			m_btnMenu[i].interactable = false;
		}


		if ( ! m_isChapter ){
			m_stone.gameObject.SetActive(true);
			for ( int i=0; i < m_star.Length; i++ ){
				m_star[i].SetActive(false);
			}	
		}
		else {
			m_stone.gameObject.SetActive(false);
		}



		gameObject.SetActive(true);
		for ( int i =0; i < m_spineCard.Length; i++ ){
			// Each card's parent is parked at (0, 80), which is also the first point of the path
			// co_open_box later tweens it along.
			m_spineCard[i].transform.parent.localPosition = new Vector3( 0.0f, 80.0f  );
			m_spineCard[i].transform.parent.gameObject.SetActive(false);
		}

		// The box's Button component stays off until co_star finishes the entrance, so the box
		// can't be opened early.
		m_btnBox.enabled = false;
		StartCoroutine( co_star( (int)KgGameLogic.instance().m_cntClearStar) );
	}



	/// <summary>
	/// The box starts hidden at y 1400. Stars are revealed only for non-chapter popups, and each
	/// shake fires 0.5 s after its star appears.
	/// </summary>
	IEnumerator co_star( int _star ){
		m_spineBox.transform.localPosition = new Vector3( -6.0f, 1400.0f );
		m_spineBox.gameObject.SetActive(false);
		// star show
		if ( ! m_isChapter ){
			
			// Star one shows whatever _star is, and each further star needs a higher count. For
			// example, _star 3 shows stars 0 to 2, and the last wait ends 2.125 s after entry (1 +
			// 0.375 × 3).
			yield return new WaitForSeconds( 1.0f );
			
			m_star[0].SetActive(true);
			StartCoroutine( co_shake( 0.5f, 0.25f ) );

			yield return new WaitForSeconds( 0.375f );
			if ( _star > 1 ){
				m_star[1].SetActive(true);
				StartCoroutine( co_shake( 0.5f, 0.25f ) );

				yield return new WaitForSeconds( 0.375f );
				if ( _star > 2 ){
					m_star[2].SetActive(true);
					StartCoroutine( co_shake( 0.5f, 0.25f  ) );

					yield return new WaitForSeconds( 0.375f );
					if ( _star > 3 ){
						m_star[3].SetActive(true);
						// The fourth and fifth stars shake longer, for 0.375 s, and each is
						// followed by a 0.5 s wait instead of 0.375 s.
						StartCoroutine( co_shake( 0.5f, 0.375f  ) );

						yield return new WaitForSeconds( 0.5f );
						if ( _star > 4 ){
							m_star[4].SetActive(true);
							StartCoroutine( co_shake( 0.5f, 0.375f  ) );
							
							yield return new WaitForSeconds( 0.5f );
						}
					}
				}
			}
		}

		

		// reward box
		yield return new WaitForSeconds( 0.5f );
		
		m_spineBox.gameObject.SetActive(true);
		m_spineBox.AnimationState.SetAnimation(0, "enter", false);

		yield return null;
		// One frame after "enter" starts, the box moves to the origin, and "idle" is queued to
		// loop once "enter" ends.
		m_spineBox.transform.localPosition = Vector3.zero;
		m_spineBox.AnimationState.AddAnimation(0, "idle", true, 0f);

		yield return new WaitForSeconds( 1.0f );
		// The box becomes tappable one second after it settles.
		m_btnBox.enabled = true;
	}

	IEnumerator co_shake( float _delay = 0.5f, float _duration = 0.25f ){
		yield return new WaitForSeconds( _delay );
		// All shakes act on the same body transform, so shakes that overlap stack on one object;
		// the settings are strength 10, vibrato 15, randomness 90 and no snapping.
		m_body.DOShakePosition( _duration, 10, 15, 90f, false );
	}


	public void on_btn_quit_game(){
		SoundPool.instance().play_sound("ui_memu_click2");
		// The menu buttons lock until the scene loads, so a second tap starts nothing more.
		for ( int i=0; i < m_btnMenu.Length; i++ ) m_btnMenu[i].interactable = false;

		StartCoroutine( co_show_ads_before_lobby() );
	}
	IEnumerator co_show_ads_before_lobby(){
		// When isShow() is false, or no interstitial is loaded, the lobby loads at once. Otherwise
		// the code waits 0.4 s, shows the ad and polls every frame until showInterstitial turns
		// false.
		if ( GoogleAdMob.instance().isShow() ){
			if ( ! GoogleAdMob.instance().IsLoadedInterstitial ){
				LoadScene.instance().on_lobby_scene();
				yield break;
			}

			yield return new WaitForSeconds( 0.4f );
			GoogleAdMob.instance().ShowInterstitial();
			while ( GoogleAdMob.instance().showInterstitial ){
				yield return null;
			}	
		}
		
		
		LoadScene.instance().on_lobby_scene();
	}



	public void on_btn_restart(){
		SoundPool.instance().play_sound("ui_memu_click2");
		// The menu buttons lock until the scene loads, so a second tap starts nothing more.
		for ( int i=0; i < m_btnMenu.Length; i++ ) m_btnMenu[i].interactable = false;

		// Every tween is cleared before the ad and the reload, and reload_map clears again before
		// reinitialising.
		DOTween.Clear (true);
		StartCoroutine( co_show_ads_before_restart() );
	}
	IEnumerator co_show_ads_before_restart(){
		if ( GoogleAdMob.instance().isShow() ){
			if ( ! GoogleAdMob.instance().IsLoadedInterstitial ){
				// Invoke finds reload_map by its name string, so renaming that method silently
				// stops the restart.
				Invoke( "reload_map", 0.125f );
				yield break;
			}

			yield return new WaitForSeconds( 0.4f );
			GoogleAdMob.instance().ShowInterstitial();
			while ( GoogleAdMob.instance().showInterstitial ){
				yield return null;
			}	
		}
		
		Invoke( "reload_map", 0.125f );
	}
	private void reload_map(){
		DOTween.Clear (true);
        // DOTween is reinitialised with recycling off, safe mode on and only errors logged, after
        // the clear.
        DOTween.Init (false, true, LogBehaviour.ErrorsOnly);
		LoadScene.instance().on_play_scene();
	}



	public void on_btn_next_stage(){
		SoundPool.instance().play_sound("ui_memu_click2");
		// The menu buttons lock until the scene loads, so a second tap starts nothing more.
		for ( int i=0; i < m_btnMenu.Length; i++ ) m_btnMenu[i].interactable = false;


        // The level is advanced and then capped at m_stageMax. For example, level 10 of 10 stays
        // 10, which replays the last stage.
        Globals.instance().m_level++;
        if ( (int)Globals.instance().m_level > (int)Globals.instance().m_stageMax ){
            Globals.instance().m_level = (int)Globals.instance().m_stageMax;
        }
		DOTween.Clear (true);
		StartCoroutine( co_show_ads_before_play() );
	}
	IEnumerator co_show_ads_before_play(){
		if ( GoogleAdMob.instance().isShow() ){
			if ( ! GoogleAdMob.instance().IsLoadedInterstitial ){
				LoadScene.instance().on_play_scene();
				yield break;
			}
			yield return new WaitForSeconds( 0.4f );
			GoogleAdMob.instance().ShowInterstitial();
			while ( GoogleAdMob.instance().showInterstitial ){
				yield return null;
			}	
		}

		LoadScene.instance().on_play_scene();
	}


	public void on_btn_spin(){}
	public void on_btn_open_box(){
		m_btnBox.enabled = false;
		StartCoroutine(co_open_box() );
	}
	/// <summary>
	/// Rewards are gathered in the order first, default, random, and null lists are skipped. For
	/// each valid item the box plays "hit", a card enters, and one frame later it flies to its slot
	/// over 0.45 s, with 0.5 s between cards.
	/// </summary>
	IEnumerator co_open_box(){
		m_spineBox.AnimationState.SetAnimation(0, "open", false);
		SoundPool.instance().play_sound("UI_item_BOX_1-1");
		yield return new WaitForSeconds( 0.5f );

		List<ItemUserData> m_rewards = new List<ItemUserData>();
		if ( KgGameLogic.instance().m_firstRewards != null ) m_rewards.AddRange( KgGameLogic.instance().m_firstRewards );
		if ( KgGameLogic.instance().m_defaultRewards != null ) m_rewards.AddRange( KgGameLogic.instance().m_defaultRewards );
		if ( KgGameLogic.instance().m_randomRewards != null ) m_rewards.AddRange( KgGameLogic.instance().m_randomRewards );
		
		int len = m_rewards.Count;
		// Slots spread around the centre. With 3 rewards, gap is 72 and fStart is -1, so nx is
		// -172, 0 and 172; fewer rewards give wider spacing.
		int gap = (6-len)*24 ;
		float fStart = -(len-1)*0.5f;
		
		for ( int i =0; i < len; i++ ){
			ItemUserData itemData = m_rewards[i];
			_ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id( itemData.id, itemData.type );
			// An item with no info is skipped but keeps its index, so its slot and card stay
			// unused.
			if ( itemInfo.id <= 0 ){
				continue;
			}

            

            m_spineBox.AnimationState.SetAnimation(0, "hit", false);
			m_itemCard[i].gameObject.SetActive(false);
			m_spineCard[i].transform.parent.gameObject.SetActive(true);
			m_spineCard[i].AnimationState.SetAnimation( 0, "enter", false);
			SoundPool.instance().play_sound("UI_item_BOX_1-2");

			yield return null;


			m_itemCard[i].gameObject.SetActive(true);
			// The path rises from the parked point to height 240 halfway across, then lands at
			// (nx, 20).
			float nx = (100+gap) * ( fStart + i );
			Vector3[] aPath = { 
				new Vector3(0,80), 
				new Vector3(nx*0.5f, 240),
				new Vector3(nx, 20)
			};
			m_spineCard[i].transform.parent.DOLocalPath( aPath, 0.45f, PathType.Linear, PathMode.Full3D, 10, null ); 

			
			m_itemCard[i].init( itemData );
			yield return new WaitForSeconds( 0.5f );
		}
		

		m_spineBox.AnimationState.SetAnimation(0, "open_idle", true );

		for ( int i=0; i < m_btnMenu.Length; i++ ){
			m_btnMenu[i].interactable = true;
		}
		// On the last stage, the button at index 2 stays disabled after the unlock.
		if ( (int)Globals.instance().m_level == (int)Globals.instance().m_stageMax ){
			m_btnMenu[2].interactable = false;
		}
	}


}
