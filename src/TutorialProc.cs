using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;

public class TutorialProc : MonoBehaviour
{
	/// <summary>
	/// Order matters: steps are compared with &gt;= so the saved step only moves forward, and FIN
	/// ends the main tutorial.
	/// </summary>
	public enum STEP
	{
		INIT,		//최초
		STORY_1,	//스토리 1 보고 나서
		BUILD_TOWER,//탑 지을 때
		PNT_CALL_WAVE,	//웨이브보내기
		PNT_REINFORCE_BTN,	//증원버튼누르기
		PLACE_REINFORCE,	//증원빌때
		PNT_MASS_ARCHER_BTN,	//궁수버튼누르기
		ATTACK_MASS_ARCHER,		//궁수공격시
		NO_1,			//용병여관가면-배너단계
		PNT_HON_FIRST,			//혼시그 처음
		PNT_HON_SELECT,	//혼시그 선택
		PNT_HON_SUMMON,	//혼시그 소환
		FIN,
	}

	public enum TUTO
	{
		INIT,
		PNT_GET_MERCENARY,	//풀링 용병보상 포인트
		PNT_SELECT_MERCENARY,	//용병 이미지를 터치하면
		PNT_CHANGE_MERCENARY,	//바꾸기 버튼을 누르면
		PNT_GET_HERO,	//포인트를 모아서 반짝반짝
		PNT_SELECT_HERO,	//영웅 이미지를 터치하면
		PNT_CHANGE_HERO,	//바꾸기 버튼을 누르면
		PNT_GET_ITEM,	//용병장비가 획득 표시
		PNT_GO_INVENTORY,	//용병장비가 있다는 메시지 창 표시(Invenfory Move()->on_inventory())
		PNT_SHOW_INVENTORY,	//장비창 표시(Inventory on_show(bool _show, bool _playTime))
		PNT_OPEN_ITEMBOOK,	//장비도감 버튼을 누르면
		PNT_INFINITY,			//무한 모드 표시
		PNT_GET_HON,		//명예의 조각 획득
		PNT_SELECT_HON,		//눌러보세요
		PNT_SELECT2_HON, 	//눌러서 재료 넣어보기
		PNT_CHANGE_HON, 	//변신하기
		MAX,
	}



	public delegate void ClosedCallback();
	public Transform m_root = null;
	public GameObject m_pointerToLeft = null;
	public GameObject m_pointerToRight = null;
	public FollowLayer m_follow = null;
	public Image m_mentBG = null;
	public Text m_ment = null;
	
	[HideInInspector]
	public bool m_isTurorial = false;
	[HideInInspector]
	public bool m_isMovable = false;
	private STEP m_eCurStep = STEP.INIT;
	private TUTO m_eCurTuto = TUTO.INIT;
	private GameObject m_curPointer = null;
	private float m_orgAlpha = 0f;
	private Vector3 m_vOrgFingerPos;

	private ClosedCallback m_callback = null;


	private static TutorialProc s_instance = null;
	public static TutorialProc instance()
	{
		return s_instance;
	}
	
	public STEP getCurStep()
	{
		return m_eCurStep;
	}

	public TUTO getCurTuto()
	{
		return m_eCurTuto;
	}

	private void Awake()
	{
		s_instance = this;
    }
	
	// Use this for initialization
	private void Start()
	{
		// Resumes the saved main step; with no saved value this is 0, which is INIT.
		m_eCurStep = (STEP)PlayerPrefs.GetInt("TutStep");
	}
	
	private void OnDestroy()
	{
		s_instance = null;
	}

	/// <summary>
	/// Shows the pointer for eStep only if that step is later than the saved one and no pointer is
	/// up; the step is saved before the pointer shows.
	/// </summary>
	public void point(Vector3 vPos, STEP eStep, bool _isMovable, bool _isFollow, ClosedCallback _callback = null, bool _center = false)
	{
		//튜토리얼이 끝났거나 이미 Pick된 점이 있다면
		if (m_eCurStep >= STEP.FIN || null != m_curPointer)
			return;

		//이미 해본 튜토리얼이면
		if (m_eCurStep >= eStep)
			return;

		m_callback = _callback;

		m_eCurStep = eStep;
		int step = (int)m_eCurStep;
		PlayerPrefs.SetInt("TutStep", step);
		PlayerPrefs.Save();

		if (m_follow)
			m_follow.init(_isFollow);

		// A target right of x = 0 gets the left-pointing arrow, otherwise the right-pointing one.
		m_curPointer = (vPos.x > 0) ? m_pointerToLeft : m_pointerToRight;
		{
			m_curPointer.SetActive(true);
			m_curPointer.transform.position = vPos;
			m_curPointer.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			m_curPointer.GetComponent<Image>().DOFade(0.5f, 0.5f);
		}
		
		string msg = LocalTextLoader.instance().get_string("tut_" + step);
		// Text box hides when no localized text exists for this step key.
		m_mentBG.gameObject.SetActive(msg != string.Empty);
		if (_center)
			m_mentBG.transform.localPosition = new Vector3(0.0f, 280.0f);
		else
			m_mentBG.transform.localPosition = new Vector3(0.0f, 120.0f);
		m_ment.text = msg;

		m_isMovable = _isMovable;
		m_isTurorial = true;
	}


	/// <summary>
	/// Advances and saves the step without showing a pointer; it is blocked while a pointer is up,
	/// just like point.
	/// </summary>
	public void next(STEP eStep)
	{
		//튜토리얼이 끝났거나 이미 Pick된 점이 있다면
		if (m_eCurStep >= STEP.FIN || null != m_curPointer)
			return;
		
		//이미 해본 튜토리얼이면
		if (m_eCurStep >= eStep)
			return;

		m_eCurStep = eStep;
		PlayerPrefs.SetInt("TutStep", (int)m_eCurStep);
		PlayerPrefs.Save();

		m_isTurorial = false;
		
		if (m_follow)
			m_follow.init(false);
	}

			
	/// <summary>
	/// This runs the separate TUTO sequence under its own save key and has no ordering check, so
	/// any TUTO step can be shown again.
	/// </summary>
	public void point2(Vector3 vPos, TUTO eStep, bool _isMovable, bool _isFollow, float _closeTime = 0f)
	{
		//이미 Pick된 점이 있다면
		if (null != m_curPointer)
			return;

		m_eCurTuto = eStep;
		int step = (int)eStep;
		PlayerPrefs.SetInt("TutoStep", step);
		PlayerPrefs.Save();
		
		if (m_follow)
			m_follow.init(_isFollow);

		// Both arrows are cleared first so a stale one can't stay visible.
		m_pointerToLeft.SetActive(false);
		m_pointerToRight.SetActive(false);
		m_curPointer = (vPos.x > 0) ? m_pointerToLeft : m_pointerToRight;
		{
			m_curPointer.SetActive(true);
			m_curPointer.transform.position = vPos;
			m_curPointer.GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
			m_curPointer.GetComponent<Image>().DOFade(0.5f, 0.5f);
		}
		
		string msg = LocalTextLoader.instance().get_string("tuto_" + step);
		m_mentBG.gameObject.SetActive(msg != string.Empty);
		m_ment.text = msg;

		m_isMovable = _isMovable;
		m_isTurorial = true;

		if(_closeTime > 0f)
			StartCoroutine("co_point2", _closeTime);
	}

	private IEnumerator co_point2(float _closeTime)
	{
		yield return new WaitForSeconds(_closeTime);
		hide();
	}

	/// <summary>
	/// The callback runs on every hide, even when no pointer is up, and it is kept after running.
	/// </summary>
	public void hide()
	{
		// A timed close still pending is dropped, so it can't hide a later pointer.
		StopCoroutine("co_point2");
		m_isTurorial = false;
		if (m_follow)
			m_follow.init(false);
		
		m_mentBG.gameObject.SetActive(false);
		
		if (m_callback != null)
			m_callback();
		
		if (null == m_curPointer)
			return;
		
		m_curPointer.SetActive(false);
		m_curPointer = null;
	}
	
	// STEP 종료
	public void fin()
	{
		//튜토리얼이 끝났다면
		if (m_eCurStep >= STEP.FIN)
			return;
		
		m_eCurStep = STEP.FIN;
		PlayerPrefs.SetInt("TutStep", (int)m_eCurStep);
		PlayerPrefs.Save();
	}

	private void cb_hide()
	{
		m_curPointer.SetActive(false);
		m_curPointer = null;
	}
}
