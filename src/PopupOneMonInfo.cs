/*
 * Shows one monster's portrait and stats while the game is paused: enabling pauses play, and
 * disabling resumes it unless the game is over and removes the monster's key from the new-monster
 * list. Callers pass a key to set_key, which takes a numeric index and a boss flag from it. It
 * then runs update_hon to load the Spine skeleton, start its idle loop and set the localized name
 * and description. Last it runs update_hon_info to fill the stat texts from the fighter data for
 * the same key. Tapping the portrait plays a random non-idle motion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using Spine.Unity;
using Spine;

public class PopupOneMonInfo : PopupBase
{
	public SkeletonGraphic m_spineMon;
	public Text m_nameMon;
	public Text m_descriptionMon;
	public Text m_hpMon;
	public Text m_attackMon;
	public GameObject m_bowMon;
	public Text m_attackBowMon;
	public Text m_defenceMon;
	public Text m_magicDefenceMon;
	public Text m_mobilityMon;

    List<string> m_listHonMotion = new List<string>();
	string m_key;
    /// <summary>
    /// Indices 37 to 40 reuse these skeleton numbers: index 39 gives 39 - 37 = 2 and m_monID[2] =
    /// 23, so "M23" is loaded; index 41 and above keeps its own number.
    /// </summary>
    int[]  m_monID = new int[] { 2, 7, 23, 32 };
    int m_honIndex;
    bool m_isBoss = false;
    
    // Awake is called when the script instance is being loaded.
    void Awake()
    {

    }

	// Use this for initialization
	IEnumerator Start () 
	{
        yield return null;
	}

    public void OnEnable()
    {
        on_pause();
    }

    public void OnDisable()
    {
        if (KgGameLogic.s_isGameOver == false)
        {
            on_play();
        }

        KgGameLogic.instance().m_newMonList.remove_new_monster(m_key);
    }

	/// <summary>
	/// Keys longer than seven characters are bosses, indexed by the text from position 7 on; other
	/// keys are indexed by the text from position 3 on. Either suffix must parse as an integer, or
	/// int.Parse throws before anything is loaded.
	/// </summary>
	public void set_key(string _key)
	{
		m_key = _key;
        m_isBoss = false;
        if (m_key.Length > 7)
        {
            m_isBoss = true;
            m_honIndex = int.Parse(m_key.Substring(7));
        }
        else
        {
            m_honIndex = int.Parse(m_key.Substring(3));
        }

		update_hon();
		update_hon_info();
	}

    public void on_pause()
    {
        TutorialProc.instance().hide();
        KgGameLogic.instance().m_scenePlay.clear_selected();
        KgGameLogic.instance().pause();
    }

    public void on_play()
    {
        KgGameLogic.instance().resume();
    }
   
    public void on_btn_mon_clicked()
	{
		// Random.Range with int bounds excludes the max, so any entry of m_listHonMotion may be
		// picked; a skeleton with no action motion plays nothing.
		if (m_listHonMotion.Count == 0)
			return;
		int nRandMotion = UnityEngine.Random.Range(0, m_listHonMotion.Count);
		m_spineMon.AnimationState.SetAnimation(0, m_listHonMotion[nRandMotion],  false);
		// Queues a looping idle behind the one-shot motion, so the portrait returns to rest after
		// it plays.
		m_spineMon.AnimationState.AddAnimation(0, "idle", true, 0);  
	}

	void update_hon()
	{   
        string honName = string.Format("M{0:D2}", m_honIndex);
        if (m_honIndex > 36)
        {
            int honIndex = m_honIndex - 37;
            if (honIndex < m_monID.Length)
            {
                honName = string.Format("M{0:D2}", m_monID[honIndex]);
            }
        }

        // Bosses load "B" plus their own two-digit index, which replaces any remap chosen above.
        if (m_isBoss)
            honName = string.Format("B{0:D2}", m_honIndex);

        m_spineMon.skeletonDataAsset = BundleManager.instance().load_resource<SkeletonDataAsset>("sp_avatar", honName, "/Monster/");
        m_spineMon.Initialize(true);  

        // The list is cleared first, so a reused popup does not keep the motions of the previous
        // skeleton.
        m_listHonMotion.Clear();
        ExposedList<Spine.Animation> listAnimation = m_spineMon.SkeletonData.Animations;
        for (int i = 0; i < listAnimation.Count; i++)
        {
            Spine.Animation ani = listAnimation.Items[i];
            if(ani.Name == "idle" || ani.Name == "death" || ani.Name == "revive") continue;
            m_listHonMotion.Add(ani.Name);
        }        

        m_spineMon.AnimationState.SetAnimation(0, "idle", true);  

        m_nameMon.text = LocalTextLoader.instance().get_string(m_key + ".name");
		m_descriptionMon.text = LocalTextLoader.instance().get_string(m_key + ".desc");
	}

	void update_hon_info() 
	{

        _Fighter fighter = FighterInfoLoader.instance().get_data(m_key);
        _UnitStat stat = fighter.stat;
        int hp = 0; 
        hp = (int)stat.fHp[0]; 
        m_hpMon.text = hp.ToString();

        // When fMapMax is present the range shows fMap to fMapMax, otherwise fAp to fApMax; only
        // element 0 of each stat array is read.
        if(stat.fMapMax != null)  
        {  
            int ap = (int)stat.fMap[0];
            int apMax = (int)stat.fMapMax[0];
            m_attackMon.text = ap.ToString() + "~" + apMax.ToString();
        }
        else  
        {  
            int ap = (int)stat.fAp[0];
            int apMax = (int)stat.fApMax[0];
            m_attackMon.text = ap.ToString() + "~" + apMax.ToString();
        }
		
        if(fighter.info.arrSkills.Length > 1)
        {
			// The bow row is shown only when the second skill uses "Arrow" and has a func entry
			// keyed by its bullet name.
			if(fighter.info.arrSkills[1].weapon == "Arrow" && fighter.info.arrSkills[1].funcs.ContainsKey(fighter.info.arrSkills[1].bullet)) 
			{
	            _FuncParam param = fighter.info.arrSkills[1].funcs[fighter.info.arrSkills[1].bullet];
	            int growthAtk = 0;
	            // The last value of the "ap" growth list is added to both ends of the range; "aap"
	            // is preferred over "ap" for the low end, and "ap_max" must exist.
	            if(fighter.info.arrSkills[1].growth.ContainsKey("ap")) 
	            {
	                int lastlv = fighter.info.arrSkills[1].growth["ap"].Length -1;
	                growthAtk = (int)fighter.info.arrSkills[1].growth["ap"][lastlv];
	            }

	            int ap = 0;     
	            if(param.param.ContainsKey("aap"))
	                ap = int.Parse(param.param["aap"][0]) + growthAtk;
	            else    
	                ap = int.Parse(param.param["ap"][0]) + growthAtk;
	            int apMax = int.Parse(param.param["ap_max"][0]) + growthAtk;
	            m_attackBowMon.text = ap.ToString() + "~" + apMax.ToString();
				m_bowMon.SetActive(true);
			}
			else
			{
				m_bowMon.SetActive(false);
			}
        }
        else  
        {
			m_bowMon.SetActive(false);
        }

        int def = 0;
        // Shows the reduction as 100 - 10000 / (100 + defence): defence 100 gives 100 - 50 = 50%,
        // and defence 0 gives 0%.
        def += (int)(100 - (10000 / (100 + stat.fDp[0])));
		m_defenceMon.text = (def).ToString() + "%" ;

		def = 0;
		def += (int)(100 - (10000 / (100 + stat.fMdp[0])));
		m_magicDefenceMon.text = (def).ToString() + "%" ;

		int speed = 0;  
        speed += (int)stat.fSpeed[0];
        m_mobilityMon.text = speed.ToString(); 
	}
}
