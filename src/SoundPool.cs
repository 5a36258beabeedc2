/*
 * Caches audio clips by name and plays them through two shared sources: a 3D one moved to a given
 * transform and a 2D one moved to the main camera. Clips come from the inspector arrays or are
 * loaded on demand from Resources. A per-name flag, held by a coroutine for the clip's length in
 * game time, keeps the same effect from starting again while it plays. Music skips that check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundPool : MonoBehaviour {

	public AudioSource m_source2D = null;
	public AudioSource m_source3D = null;

	public AudioClip[] m_clipUI;
	public AudioClip[] m_clipEtc;
	Dictionary<string, AudioClip> m_soundPool = new Dictionary<string, AudioClip> ();

	Dictionary<string, bool> m_dicAudioPlaying = new Dictionary<string, bool>();

	static SoundPool s_instance = null;
	
	public static SoundPool instance() {
		return s_instance;
	}
	
	void Awake() 
	{
		s_instance = this;
	}

	void Start () 
	{
		for (int i=0; i<m_clipUI.Length; ++i) 
		{
			if( m_clipUI[i] ) {
				// Clips are keyed by asset name, and a name present in both arrays keeps the
				// m_clipEtc clip.
				m_soundPool[m_clipUI[i].name] = m_clipUI[i];
			}
		}
		
		for (int i=0; i<m_clipEtc.Length; ++i) 
		{
			if( m_clipEtc[i] ) {
				m_soundPool[m_clipEtc[i].name] = m_clipEtc[i];
			}
		}
	}

	void OnDestroy() 
	{
		s_instance = null;
	}

	public AudioClip get_audio_clip( string _name ) 
	{
		if (m_soundPool.ContainsKey (_name)) {
			return m_soundPool [_name];
		}

		// Only this folder is searched, so clips stored elsewhere must be cached first with
		// load_audio_clip. Failed loads are not cached, so each call for a missing name tries to
		// load again.
		AudioClip clip = Resources.Load<AudioClip> ("common/Sounds/" + _name);
		if (clip) {
			m_soundPool [_name] = clip;
		}

		return clip;
	}

	public void load_audio_clip( string _name, string _path = "common/Sounds/"   ) 
	{
		if (m_soundPool.ContainsKey (_name)) {
			return;
		}

		// The clip is cached under the bare name, so get_audio_clip finds it later whatever path
		// it came from.
		AudioClip clip = Resources.Load<AudioClip> (_path + _name);
		if (clip) {
			m_soundPool [_name] = clip;
		}
	}

	// effect sound
	public void play_sound( string _name, Transform _playPoint = null, float _volume = 1.0f ) 
	{
        if(false == Globals.instance().soundOn)
        {
            return;
        }

        if(is_playing_audio(_name))
        {
            return;
        }

		AudioClip clip = get_audio_clip (_name);
		if (clip) 
		{
			if (null != _playPoint) {
				m_source3D.transform.position = _playPoint.position;
				// Volume is set on the shared source, so it also changes sounds that source is
				// still playing.
				m_source3D.volume = _volume;
				m_source3D.PlayOneShot (clip);
			} else {
				m_source2D.transform.position = Camera.main.transform.position;
				m_source2D.volume = _volume;
				m_source2D.PlayOneShot (clip);
			}
            // The coroutine sets the flag before its first yield, so a second call in the same
            // frame is already blocked.
            StartCoroutine(co_audio_play(_name, clip.length));
		}
	}

    public void play_sound(AudioClip _clip, Transform _playPoint = null, float _volume = 1.0f)
    {
        if (false == Globals.instance().soundOn)
        {
            return;
        }

        if (_clip && is_playing_audio(_clip.name))
        {
            return;
        }

        if (_clip)
        {
            if (null != _playPoint)
            {
                m_source3D.transform.position = _playPoint.position;
                m_source3D.volume = _volume;
                m_source3D.PlayOneShot(_clip);
            }
            else
            {
                m_source2D.transform.position = Camera.main.transform.position;
                m_source2D.volume = _volume;
                m_source2D.PlayOneShot(_clip);
            }
            StartCoroutine(co_audio_play(_clip.name, _clip.length));
        }
    }

    // audio play
    public void play_music( string _name, float _volume = 1.0f ) 
	{
		if (false == Globals.instance().musicOn) {
			return;
		}

		AudioClip clip = get_audio_clip (_name);
		if (clip) 
		{
			m_source2D.transform.position = Camera.main.transform.position;
			m_source2D.volume = _volume;
			m_source2D.PlayOneShot (clip);
		}
	}

	public void stop_music() {
		if (m_source2D) {
			// Stop also ends clips started with PlayOneShot on this source, but their playing
			// flags stay set until their coroutines finish.
			m_source2D.Stop();
		}
	}

	IEnumerator co_audio_play(string _name, float _duration)
	{
        m_dicAudioPlaying[_name] = true;

		while (KgGameLogic.is_game_paused()) {
			yield return null;
		}

		// Elapsed time is scaled by game speed, so a 2-second clip at speed 2 clears its flag
		// after about one real second. Paused time does not count, and a speed of 0 keeps the flag
		// set.
		while (_duration > 0.0f) 
		{
			yield return null;
		
			_duration -= Time.deltaTime * KgGameLogic.get_game_speed();

			while(KgGameLogic.is_game_paused())
			{
				yield return null;
			}
		}
	
        m_dicAudioPlaying[_name] = false;
	}

    bool is_playing_audio(string _name)
    {
        if(m_dicAudioPlaying.ContainsKey(_name))
        {
            return m_dicAudioPlaying[_name];
        }
        else
        {
            return false;
        }
    }
}
