/*
 * Plays a scripted story scene read from an XML resource asset: init loads the numbered scene into
 * acts, each holding dialogue lines and avatar entries, hides the other canvases, optionally
 * starts music and runs co_act. co_act plays acts in order. For each act it starts one delayed
 * coroutine per line and per avatar, then waits until on_btn_next clears the shared m_waitNext
 * flag, stops whatever is still running and moves on. After the last act, clear_scene undoes init;
 * on_btn_skip jumps straight there.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using System.Xml;
using System.Globalization;

public class StoryTelling : MonoBehaviour
{
	/// <summary>
	/// Hidden while the story plays and shown again by clear_scene.
	/// </summary>
	public GameObject m_canvas = null;
	public GameObject m_canvasPopup = null;
	public GameObject m_main = null;
	public Spine.Unity.SkeletonGraphic m_spineAvatarLeft = null;
	public Spine.Unity.SkeletonGraphic m_spineAvatarRight = null;
	public UnityEngine.UI.Image m_mentBox = null;
	public Transform m_mentBoxTail = null;
	public UnityEngine.UI.Text m_name = null;
	public TextMeshProUGUI m_ment = null;

	/// <summary>
	/// True only when init started music, so clear_scene stops only music this scene began.
	/// </summary>
	private bool m_music = false;
	/// <summary>
	/// Set true at the start of each act and cleared by on_btn_next; line and avatar coroutines
	/// check it after their delay, so a late one does nothing once next is pressed.
	/// </summary>
	private bool m_waitNext = true;
	/// <summary>
	/// Reused across init calls; load_xml empties its act list before refilling it.
	/// </summary>
	private StoryScene m_story = new StoryScene();
	
	/// <summary>
	/// Set in Awake and reset in OnDestroy, so instance() is null outside that span.
	/// </summary>
	private static StoryTelling s_instance = null;
	public static StoryTelling instance()
	{
		return s_instance;
	}
	
	private void Awake()
	{
		s_instance = this;
	}
	
	// Use this for initialization
	private void Start()
	{
	}
	
	private void OnDestroy()
	{
		s_instance = null;
	}
	
	// 스토리 텔링 시작
	public void init(int _id, string _music = null)
	{
		load_xml(_id);
		m_canvas.SetActive(false);
		m_canvasPopup.SetActive(false);
		// Lets clicks reach the next and skip buttons on this canvas; clear_scene disables it
		// again.
		transform.GetComponent<GraphicRaycaster>().enabled = true;
		
		m_main.SetActive(true);
		
		m_music = false;
		if (_music != null)
		{
			m_music = true;
			SoundPool.instance().play_music(_music);
		}
		
		StartCoroutine(co_act());
	}
	
	// XML로 스토리 로드
	private void load_xml(int _id)
	{
		XmlDocument xmlDoc = new XmlDocument();
		// If the asset is missing the document stays empty, no acts load, and co_act goes straight
		// to clear_scene.
		TextAsset txt = Resources.Load("common/Data/storyTelling") as TextAsset;
		if (txt != null)
			xmlDoc.LoadXml(txt.text);
		
		if (m_story.m_acts == null)
			m_story.m_acts = new List<StoryAct>();
		else
			m_story.m_acts.Clear();
		
		m_story.m_id = _id;
		
		// Only the first element named "scene" plus the id (id 3 gives <scene3>) is used, and its
		// <act> children become the acts; with no match the list is empty and the loop is skipped.
		XmlNodeList scene = xmlDoc.GetElementsByTagName("scene" + _id);
		if (scene.Count > 0)
			scene = scene[0].SelectNodes("act");
		
		for (int i = 0; i < scene.Count; i++)
		{
			StoryAct act = new StoryAct();
			// Act ids are 1-based by position in the XML.
			act.m_id = i + 1;
			
			XmlNode nodeAct = scene[i];
			XmlAttributeCollection attrbutes = nodeAct.Attributes;
		    for (int j = 0; j < attrbutes.Count; j++)
		    {
		    	XmlAttribute attribute = attrbutes[j];
		    	if (attribute.Name == "name")
		    		act.m_name = attribute.InnerText;
		    }
			
			XmlNodeList mentList = nodeAct.SelectNodes("ment");
			act.m_ments = new List<StoryMent>();
			for (int j = 0; j < mentList.Count; j++)
			{
				StoryMent ment = new StoryMent();
				
				XmlNode nodeMent = mentList[j];
				XmlAttributeCollection mentAttrbutes = nodeMent.Attributes;
			    for (int k = 0; k < mentAttrbutes.Count; k++)
			    {
			    	XmlAttribute attribute = mentAttrbutes[k];
			    	// The "ment" value becomes the text key suffix used in co_ment, "st_" plus
			    	// story id plus this value.
			    	if (attribute.Name == "ment")
			    		ment.m_id = attribute.InnerText;
			    	else if (attribute.Name == "name")
			    		ment.m_name = attribute.InnerText;
			    	else if (attribute.Name == "tail")
			    		ment.m_tail = int.Parse(attribute.InnerText);
			    	else if (attribute.Name == "delay")
			    		ment.m_delayTime = float.Parse(attribute.InnerText, CultureInfo.InvariantCulture);
			    	else if (attribute.Name == "clear")
			    		ment.m_clear = int.Parse(attribute.InnerText);
			    }
				
				act.m_ments.Add(ment);
			}
			
			XmlNodeList avatarList = nodeAct.SelectNodes("avatar");
			act.m_avatars = new List<StoryAvatar>();
			for (int j = 0; j < avatarList.Count; j++)
			{
				StoryAvatar avatar = new StoryAvatar();
				avatar.m_motions = new List<string[]>();
				// Defaults to shown; a "show" attribute keeps it only for the exact text "true",
				// so "True" hides the avatar.
				avatar.m_show = true;
				
				XmlNode nodeAvatar = avatarList[j];
				XmlAttributeCollection attributes = nodeAvatar.Attributes;
			    for (int k = 0; k < attributes.Count; k++)
			    {
			    	XmlAttribute attribute = attributes[k];
			    	
			    	if (attribute.Name == "pos")
			    		avatar.m_pos = int.Parse(attribute.InnerText);
			    	else if (attribute.Name == "id")
			    		avatar.m_id = attribute.InnerText;
			    	else if (attribute.Name == "x")
			    		avatar.m_x = int.Parse(attribute.InnerText);
			    	else if (attribute.Name == "y")
			    		avatar.m_y = int.Parse(attribute.InnerText);
			    	else if (attribute.Name == "delay")
			    		avatar.m_delayTime = float.Parse(attribute.InnerText, CultureInfo.InvariantCulture);
			    	else if (attribute.Name == "enter")
			    		avatar.m_enterTime = float.Parse(attribute.InnerText, CultureInfo.InvariantCulture);
			    	else if (attribute.Name == "leave")
			    		avatar.m_leaveTime = float.Parse(attribute.InnerText, CultureInfo.InvariantCulture);
			    	else if (attribute.Name == "show")
			    		avatar.m_show = attribute.InnerText == "true";
			    	else if (attribute.Name.Substring(0, 6) == "motion")
			    		avatar.m_motions.Add(attribute.InnerText.Split(','));
			    }
				
				act.m_avatars.Add(avatar);
			}
			
			m_story.m_acts.Add(act);
		}
	}
	
	private IEnumerator co_ment(StoryMent _ment)
	{
		// Every line of an act starts together, so this delay counts from the start of the act.
		yield return new WaitForSeconds(_ment.m_delayTime);
		if (m_waitNext == false)
			yield break;
		
		// For story 2 and name "a" the key is "sta_2_a".
		m_name.text = LocalTextLoader.instance().get_string("sta_" + m_story.m_id + "_" + _ment.m_name);
		m_ment.text = LocalTextLoader.instance().get_string("st_" + m_story.m_id + "_" + _ment.m_id);
		// Tail 1 mirrors the tail and highlights the left avatar while graying the right; any
		// other value does the reverse.
		m_mentBoxTail.localScale = new Vector3(_ment.m_tail == 1 ? -1 : 1, 1);
		
		if (_ment.m_tail == 1)
		{
			m_spineAvatarLeft.color = Color.white;
			m_spineAvatarRight.color = Color.gray;
		}
		else
		{
			m_spineAvatarRight.color = Color.white;
			m_spineAvatarLeft.color = Color.gray;
		}
	}
	
	private IEnumerator co_avatar(StoryAvatar _avatar)
	{
		yield return new WaitForSeconds(_avatar.m_delayTime);
		if (m_waitNext == false)
			yield break;
		
		// Position 1 drives the left avatar; any other value drives the right.
		if (_avatar.m_pos == 1)
		{
			if (_avatar.m_show)
			{
				m_spineAvatarLeft.gameObject.SetActive(true);
				
				string path = "I_" + _avatar.m_id;
				// Loads the skeleton named "I_" plus the avatar id, and Initialize(true) rebuilds
				// the graphic for the new asset.
				m_spineAvatarLeft.skeletonDataAsset = BundleManager.instance().instantiate_resource<Spine.Unity.SkeletonDataAsset>("common", path, "/Ani_Spine/UI/");
				m_spineAvatarLeft.Initialize(true);
				
				// The first motion loops when it is the only one, unless its second field says
				// otherwise; bool.Parse ignores case here.
				bool isLoop = _avatar.m_motions.Count == 1;
				string[] info = _avatar.m_motions[0];
				if (info.Length > 1)
					isLoop = bool.Parse(info[1]);
				
				m_spineAvatarLeft.AnimationState.SetAnimation(0, info[0], isLoop);
				
				// Later motions are queued on track 0. Only an exact "true" loops; without a loop
				// field, only the last motion loops. A third field is the queue delay, and a
				// fourth makes this coroutine wait that many seconds before queuing the next, else
				// one frame. "walk,false,0,1.5" queues walk and waits 1.5 seconds.
				for (int i = 1; i < _avatar.m_motions.Count; i++)
				{
					info = _avatar.m_motions[i];
					
					isLoop = false;
					if (info.Length >= 2)
						isLoop = info[1] == "true";
					else
						isLoop = i == _avatar.m_motions.Count - 1;
					
					float delay = 0;
					if (info.Length >= 3)
						delay = float.Parse(info[2], CultureInfo.InvariantCulture);
					
					m_spineAvatarLeft.AnimationState.AddAnimation(0, info[0], isLoop, delay);
					
					if (info.Length == 4)
					{
						float waitTime = float.Parse(info[3], CultureInfo.InvariantCulture);
						yield return new WaitForSeconds(waitTime);
					}
					else
						yield return null;
				}
			}
			else
			{
				m_spineAvatarLeft.gameObject.SetActive(false);
			}
		}
		else
		{
			// Same sequence as the left branch, applied to the right avatar.
			if (_avatar.m_show)
			{
				m_spineAvatarRight.gameObject.SetActive(true);

				string path = "I_" + _avatar.m_id;
				m_spineAvatarRight.skeletonDataAsset = BundleManager.instance().instantiate_resource<Spine.Unity.SkeletonDataAsset>("common", path, "/Ani_Spine/UI/");
				m_spineAvatarRight.Initialize(true);
				
				bool isLoop = _avatar.m_motions.Count == 1;
				string[] info = _avatar.m_motions[0];
				if (info.Length > 1)
					isLoop = bool.Parse(info[1]);
				
				m_spineAvatarRight.AnimationState.SetAnimation(0, info[0], isLoop);
				
				for (int i = 1; i < _avatar.m_motions.Count; i++)
				{
					info = _avatar.m_motions[i];
					
					isLoop = false;
					if (info.Length >= 2)
						isLoop = info[1] == "true";
					else
						isLoop = i == _avatar.m_motions.Count - 1;
					
					float delay = 0;
					if (info.Length >= 3)
						delay = float.Parse(info[2], CultureInfo.InvariantCulture);
					
					m_spineAvatarRight.AnimationState.AddAnimation(0, info[0], isLoop, delay);
					if (info.Length == 4)
					{
						float waitTime = float.Parse(info[3], CultureInfo.InvariantCulture);
						yield return new WaitForSeconds(waitTime);
					}
					else
						yield return null;
				}
			}
			else
			{
				m_spineAvatarRight.gameObject.SetActive(false);
			}
		}
	}
	
	private IEnumerator co_act()
	{
		// Waits one frame after init before the first act begins.
		yield return null;
		
		if (m_story.m_acts == null)
			yield break;
		
		List<Coroutine> actRoutines = new List<Coroutine>();
		for (int i = 0; i < m_story.m_acts.Count; i++)
		{
			m_waitNext = true;

			StoryAct act = m_story.m_acts[i];
			if (act != null)
			{
				for (int j = 0; j < act.m_ments.Count; j++)
				{
					if (m_waitNext == false)
						break;
					
					actRoutines.Add(StartCoroutine(co_ment(act.m_ments[j])));
				}
				
				for (int j = 0; j < act.m_avatars.Count; j++)
				{
					if (m_waitNext == false)
						break;
					
					actRoutines.Add(StartCoroutine(co_avatar(act.m_avatars[j])));
				}
			}
		
			// Started coroutines keep running while this waits; once next is pressed, those of this
			// act still running are stopped, so no line or avatar of it shows over the next act.
			while (m_waitNext)
				yield return null;

			// Stopping them here means no delayed line or motion of this act fires during the next
			// one.
			foreach (Coroutine routine in actRoutines)
				StopCoroutine(routine);
			actRoutines.Clear();
		}
		
		// Reached only after every act has been advanced with next.
		clear_scene();
	}
	
	private void clear_scene()
	{
		m_main.SetActive(false);
		transform.GetComponent<GraphicRaycaster>().enabled = false;
		m_canvas.SetActive(true);
		m_canvasPopup.SetActive(true);
		
		if (m_music)
			SoundPool.instance().stop_music();
	}
	
	public void on_btn_next()
	{
		// Ends only the current act's wait; co_act moves on in the next frame.
		m_waitNext = false;
	}
	
	public void on_btn_skip()
	{
		// Stops co_act as well as every line and avatar coroutine, so no further act starts.
		StopAllCoroutines();
		clear_scene();
	}
}
