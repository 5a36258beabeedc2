/*
 * Moves a pooled bomb projectile along a straight, arched or lobbed path with DOTween and then
 * resolves its hit in cb_finalize or cb_next_cannon. Each fire overload resets damage and level
 * state, places the object and starts a coroutine that waits one frame before building the tween.
 * Every tween is tagged with m_tagTween and runs at the current game speed. On arrival the bomb
 * either hits once, leaves a ground fire that calls finalize_bomb repeatedly, or (for cannon
 * shots) sprays follow-up bombs around m_vDestPos until m_fLastTime has elapsed.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class BltBomb : KgUnit
{
	public enum EITEM_BOMB { NONE, BIG, SUPER, MEGA }
	public AudioClip m_audioHit;
	[HideInInspector]
	public Agent m_parent;
	[HideInInspector]
	public _AgentSkill m_skill;
	[HideInInspector]
	public Agent m_target;
	
	public float m_fFlyTime = 0.6f;

	int m_level;
	float m_fDamage = 0.0f;
	/// <summary>
	/// Hit radius in local units; it only drives area damage and the effect scale when m_fDamage is
	/// positive.
	/// </summary>
	float m_fRadius = 100f;
	bool m_withFire;
	bool m_isGroundFireOn;
	/// <summary>
	/// Total time budget for the repeating phases; it is compared against elapsed time scaled by
	/// game speed.
	/// </summary>
	float m_fLastTime;
	/// <summary>
	/// Interval between repeated ground-fire ticks or follow-up shots.
	/// </summary>
	float m_fTriggerTime;

	Vector3 m_vDestPos = new Vector3();
	/// <summary>
	/// s_vOrgScale is static, so it is shared by all bombs.
	/// </summary>
	static Vector3 s_vOrgScale = Vector3.zero;

	/// <summary>
	/// m_startY and m_endY are interpolated by tween progress in update_dir to pick a sorting
	/// order.
	/// </summary>
	float m_startY;
	float m_endY;
	Tween m_tween;

	public float get_duration() { return m_fFlyTime; }
	public bool is_ground_fire() { return m_isGroundFireOn; }

	public void set_last_time(float _time) { m_fLastTime = _time; }
	public void set_trigger_time(float _time) { m_fTriggerTime = _time; }

	/// <summary>
	/// Registers the bomb in the shared bullet list while it is active; OnDisable removes it again.
	/// </summary>
	public void OnEnable()
	{
		enable_unit();
		s_listBullet.Add(this);
	}

	public void OnDisable()
	{
		s_listBullet.Remove(this);
		disable_unit();
	}

	/// <summary>
	/// The sprite stays hidden until co_fire runs a frame later, so the bomb is not drawn at the
	/// launch point before its path exists.
	/// </summary>
	public void fire(ref _AgentSkill _skill, int _level, int _posIndex, Vector3 _ptFrom, Agent _target, bool _withFire = false, EITEM_BOMB _type = EITEM_BOMB.NONE)
	{
		m_fDamage = 0.0f;
		m_skill = _skill;
		m_level = _level;
		m_target = _target;
		m_withFire = _withFire;

		transform.localPosition = _ptFrom;
		gameObject.GetComponent<SpriteRenderer>().enabled = false;
		gameObject.SetActive(true);

		// 도착지점 예측 계산
		Vector3 ptTo = _target.transform.localPosition;
		float fDist = Vector2.Distance(_ptFrom, ptTo);
		// Lead time grows with distance and shrinks at higher game speed; e.g. distance 400 at
		// speed 1 gives (400+300)/700*0.625 = 0.625 s, so the aim point moves 0.625 s worth of the
		// target's travel along its direction.
		float fLeadTime = (fDist + 300.0f) / 700.0f * 0.625f / KgGameLogic.get_game_speed();
		Vector2 ptOffset = _target.get_direction() * (fLeadTime * _target.get_move_speed());
		ptTo += new Vector3(ptOffset.x, ptOffset.y, 0f);

		StartCoroutine(co_fire(_posIndex, _ptFrom, ptTo, _type));
	}

	/// <summary>
	/// Fires at a fixed point with no target, so no lead correction is applied.
	/// </summary>
	public void fire(ref _AgentSkill _skill, int _level, int _posIndex, Vector3 _ptFrom, Vector3 _ptTo, bool _withFire = false, EITEM_BOMB _type = EITEM_BOMB.NONE)
	{
		m_fDamage = 0.0f;
		m_skill = _skill;
		m_level = _level;
		m_target = null;
		m_withFire = _withFire;

		transform.localPosition = _ptFrom;
		gameObject.GetComponent<SpriteRenderer>().enabled = false;
		gameObject.SetActive(true);

		StartCoroutine(co_fire(_posIndex, _ptFrom, _ptTo, _type));
	}

	IEnumerator co_fire(int _posIndex, Vector3 _ptFrom, Vector3 _ptTo, EITEM_BOMB _eType)
	{
		yield return StartCoroutine(co_wait_for_time(0));

		m_startY = _ptFrom.y;
		m_endY = _ptTo.y;

		transform.localPosition = _ptFrom;
		gameObject.GetComponent<SpriteRenderer>().enabled = true;

		// 큰 폭탄
		if (_eType == EITEM_BOMB.SUPER)
		{
			Tween tweener = transform.DOLocalMoveY(_ptTo.y, m_fFlyTime)
				.SetEase(Ease.Linear)
				.OnUpdate(() => { update_dir(); })
				.OnComplete(cb_finalize)
				.SetId(m_tagTween);
			tweener.timeScale = KgGameLogic.get_game_speed();
			yield break;
		}

		// dy is the absolute height difference and y0 the lower of the two endpoints, so y0 + dy
		// is the higher endpoint.
		float dy = _ptFrom.y - _ptTo.y;
		float y0 = _ptTo.y;
		if (dy < 0)
		{
			dy = -dy;
			y0 = _ptFrom.y;
		}
		float dx = _ptTo.x - _ptFrom.x;
		float scale = 0.5f;
		if (_eType == EITEM_BOMB.BIG)
			scale = 0.75f;

		float dyhalf = 0;
		// The launch slot picks the arch height; e.g. slot 0 with dx = 200 and scale 0.5 gives
		// fromY + 2.75*100*0.5 = fromY + 137.5, slot 3 gives the higher endpoint minus 30, and
		// unknown slots go 60 above it.
		if (_posIndex == 0 || _posIndex == 6)
			dyhalf = _ptFrom.y + 2.75f * Mathf.Abs(dx * 0.5f) * scale;
		else if (_posIndex == 1 || _posIndex == 5)
			dyhalf = _ptFrom.y + 1.25f * Mathf.Abs(dx * 0.5f) * scale;
		else if (_posIndex == 2 || _posIndex == 4)
			dyhalf = _ptFrom.y - 0.25f * Mathf.Abs(dx * 0.25f) * (1 - scale);
		else if (_posIndex == 3)
			dyhalf = y0 + dy - 60.0f * (1 - scale);
		else
			dyhalf = y0 + dy + 120.0f * scale;
		// Both Bezier control points share the same height, placed at 40% and 70% of the
		// horizontal span.
		_fire_arch(_ptFrom, _ptTo, _ptFrom.x + dx * 0.4f, _ptFrom.x + dx * 0.7f, dyhalf, dyhalf);
	}

	void _fire_arch(Vector3 ptFrom, Vector3 ptTo, float xa, float xb, float ya, float yb)
	{
		Vector3[] arrPoint = new Vector3[4];
		arrPoint[0] = ptFrom;
		// The curve is sampled at eighths and split into two paths of four and five points; the
		// first segment of the second path starts at the last point of the first.
		arrPoint[1] = new Vector3(Helper.bezierat_in(ptFrom.x, xa, xb, ptTo.x, 0.125f), Helper.bezierat_in(ptFrom.y, ya, yb, ptTo.y, 0.125f), 0);
		arrPoint[2] = new Vector3(Helper.bezierat_in(ptFrom.x, xa, xb, ptTo.x, 0.250f), Helper.bezierat_in(ptFrom.y, ya, yb, ptTo.y, 0.25f), 0);
		arrPoint[3] = new Vector3(Helper.bezierat_in(ptFrom.x, xa, xb, ptTo.x, 0.375f), Helper.bezierat_in(ptFrom.y, ya, yb, ptTo.y, 0.375f), 0);

		float fArc0 = Vector2.Distance(arrPoint[0], arrPoint[1]);
		fArc0 += Vector2.Distance(arrPoint[1], arrPoint[2]);
		fArc0 += Vector2.Distance(arrPoint[2], arrPoint[3]);

		Vector3[] arrPoint2 = new Vector3[5];
		arrPoint2[0] = new Vector3(Helper.bezierat_in(ptFrom.x, xa, xb, ptTo.x, 0.5f), Helper.bezierat_in(ptFrom.y, ya, yb, ptTo.y, 0.5f), 0);
		arrPoint2[1] = new Vector3(Helper.bezierat_in(ptFrom.x, xa, xb, ptTo.x, 0.625f), Helper.bezierat_in(ptFrom.y, ya, yb, ptTo.y, 0.625f), 0);
		arrPoint2[2] = new Vector3(Helper.bezierat_in(ptFrom.x, xa, xb, ptTo.x, 0.750f), Helper.bezierat_in(ptFrom.y, ya, yb, ptTo.y, 0.75f), 0);
		arrPoint2[3] = new Vector3(Helper.bezierat_in(ptFrom.x, xa, xb, ptTo.x, 0.875f), Helper.bezierat_in(ptFrom.y, ya, yb, ptTo.y, 0.875f), 0);
		arrPoint2[4] = ptTo;

		float fArc1 = Vector2.Distance(arrPoint[3], arrPoint2[0]);
		fArc1 += Vector2.Distance(arrPoint2[0], arrPoint2[1]);
		fArc1 += Vector2.Distance(arrPoint2[1], arrPoint2[2]);
		fArc1 += Vector2.Distance(arrPoint2[2], arrPoint2[3]);
		fArc1 += Vector2.Distance(arrPoint2[3], arrPoint2[4]);

		float fArc = fArc0 + fArc1;
		float dist = Vector2.Distance(ptFrom, ptTo);
		// Total flight time is distance-based, e.g. distance 500 gives (500+200)/700*2 = 2 s, and
		// is split between the two paths by arc length so the bomb keeps an even speed across the
		// join.
		float fTime = (dist + 200.0f) / 700.0f * 2.0f;

		Sequence tween = DOTween.Sequence();
		tween.Append(transform.DOLocalPath(arrPoint, fTime * (fArc0 / fArc), PathType.CatmullRom, PathMode.TopDown2D, 10)
			.SetEase(Ease.Linear)
			.OnUpdate(() => { update_dir(); })
		);
		tween.Append(transform.DOLocalPath(arrPoint2, fTime * (fArc1 / fArc), PathType.CatmullRom, PathMode.TopDown2D, 10)
			.SetEase(Ease.Linear)
			.OnUpdate(() => { update_dir(); })
			.OnComplete(cb_finalize)
		);
		// The id and game-speed timeScale are set on the whole sequence, so both parts scale
		// together and can be found by m_tagTween.
		tween.SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();
	}

	void _fire_arch2(Vector3 ptFrom, Vector3 ptTo, float xa, float xb, float ya, float yb)
	{
		// Single five-point path sampled at quarters with sine easing, finishing through
		// cb_finalize.
		Vector3[] arrPoint = new Vector3[5];
		arrPoint[0] = ptFrom;
		arrPoint[1] = new Vector3(Helper.bezierat_in(ptFrom.x, xa, xb, ptTo.x, 0.25f), Helper.bezierat_in(ptFrom.y, ya, yb, ptTo.y, 0.25f), 0);
		arrPoint[2] = new Vector3(Helper.bezierat_in(ptFrom.x, xa, xb, ptTo.x, 0.5f), Helper.bezierat_in(ptFrom.y, ya, yb, ptTo.y, 0.5f), 0);
		arrPoint[3] = new Vector3(Helper.bezierat_in(ptFrom.x, xa, xb, ptTo.x, 0.75f), Helper.bezierat_in(ptFrom.y, ya, yb, ptTo.y, 0.75f), 0);
		arrPoint[4] = ptTo;

		float dist = Vector2.Distance(ptFrom, ptTo);
		float fTime = (dist + 200.0f) / 600.0f;

		Sequence tween = DOTween.Sequence();
		tween.Append(transform.DOLocalPath(arrPoint, fTime, PathType.CatmullRom, PathMode.TopDown2D, 10)
			.SetEase(Ease.InOutSine)
			.OnUpdate(() => { update_dir(); })
			.OnComplete(cb_finalize)
			.SetId(m_tagTween)
		);
		tween.timeScale = KgGameLogic.get_game_speed();
	}

	// 유탄 발사
	public void fire_cannon(ref _AgentSkill _skill, int _level, Vector3 _ptFrom, Vector3 _ptTo)
	{
		m_fDamage = 0.0f;
		m_skill = _skill;
		m_level = _level;

		transform.localPosition = _ptFrom;
		gameObject.SetActive(true);

		StartCoroutine(co_fire_cannon(_ptFrom, _ptTo));
	}

	/// <summary>
	/// The lob peaks 100 units above the midpoint and lands 50 units above the target; m_vDestPos
	/// keeps the true target point for the follow-up shots.
	/// </summary>
	IEnumerator co_fire_cannon(Vector3 ptFrom, Vector3 ptTo)
	{
		yield return StartCoroutine(co_wait_for_time(0));

		m_startY = ptFrom.y;
		m_endY = ptTo.y;

		float fHeight = 100f;
		m_vDestPos = ptTo;

		Vector3[] arrPoints = new Vector3[3];
		arrPoints[0] = ptFrom;
		arrPoints[2] = new Vector2(ptTo.x, ptTo.y + 50f);
		arrPoints[1] = Vector3.Lerp(arrPoints[0], arrPoints[2], 0.5f);
		arrPoints[1] = new Vector3(arrPoints[1].x, arrPoints[1].y + fHeight, arrPoints[1].z);

		// Only this path stores m_tween, so only cannon shots update their sorting order in
		// update_dir.
		m_tween = transform.DOLocalPath(arrPoints, m_fFlyTime, PathType.CatmullRom, PathMode.TopDown2D, 10)
			.SetEase(Ease.Linear)
			.OnUpdate(() => { update_dir(); })
			.OnComplete(cb_next_cannon)
			.SetId(m_tagTween);
		m_tween.timeScale = KgGameLogic.get_game_speed();
	}

	// 직사 발사
	public void fire_direct(ref _AgentSkill _skill, int _level, Vector3 _ptFrom, Vector3 _ptTo)
	{
		m_fDamage = 0.0f;
		m_skill = _skill;
		m_level = _level;

		transform.localPosition = _ptFrom;
		gameObject.SetActive(true);

		StartCoroutine(co_fire_direct(_ptFrom, _ptTo));
	}

	// 직사 발사
	public void fire_direct(int _level, Vector3 _ptFrom, Vector3 _ptTo, float _damage, float _radius)
	{
		m_fDamage = _damage;
		m_fRadius = _radius;
		m_level = _level;

		transform.localPosition = _ptFrom;
		gameObject.SetActive(true);

		Vector3 v3Diff = _ptTo - _ptFrom;
		// Rotates the sprite to face the travel direction, converting atan2 radians to degrees.
		float fAngle = Mathf.Atan2(v3Diff.y, v3Diff.x) * 180.0f / Mathf.PI;
		transform.eulerAngles = new Vector3(0, 0, fAngle);

		StartCoroutine(co_fire_direct(_ptFrom, _ptTo));
	}

	IEnumerator co_fire_direct(Vector3 ptFrom, Vector3 ptTo)
	{
		yield return StartCoroutine(co_wait_for_time(0));

		// Straight shots always take 0.5 s before game-speed scaling, whatever the distance.
		Tween tween = transform.DOLocalMove(ptTo, 0.5f, false)
			.SetEase(Ease.Linear)
			.OnComplete(cb_finalize)
			.SetId(m_tagTween);
		tween.timeScale = KgGameLogic.get_game_speed();
	}

	//---------------------------------------------------
	// 작열 대포
	void cb_finalize()
	{
		GameObject obj = PrefabPool.instance().pop_unit("Eff_Cannon_Crack", "prefab", "/Effect/");
		// Effect scale grows with level (level 2 gives 1.25); with damage it follows the radius
		// instead (radius 100 gives 1.25, radius 60 gives 0.75 which is raised to 1).
		float fScale = 1.0f + 0.125f * m_level;
		if (m_fDamage > 0.0f)
			fScale = m_fRadius * 1.25f / 100.0f;
		if (fScale < 1.0f)
			fScale = 1.0f;

		// Shifts the effect down by 10 units per unit of scale.
		obj.transform.localPosition = transform.localPosition + new Vector3(0f, fScale * -10f, 0f);
		obj.transform.localScale = Vector3.one * fScale;
		var sourceAttacked = obj.GetComponent<AudioSource>();
		if (sourceAttacked && m_audioHit)
			sourceAttacked.clip = m_audioHit;
		obj.SetActive(true);
		// The effect returns to its pool after 3 seconds.
		PrefabPool.instance().return_to_pool("Eff_Cannon_Crack", obj, 3.0f);

		// Fire bombs hide both sprites and stay alive for the ground-fire loop, which releases the
		// bomb itself.
		if (m_withFire)
		{
			transform.GetComponent<SpriteRenderer>().enabled = false;
			transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
			StartCoroutine(co_check_with_fire());
		}
		else
		{
			if (m_fDamage > 0.0f)
			{
				// Hits every living, attackable monster strictly inside m_fRadius of the impact
				// point.
				for (int i = 0; i < MonProc.s_listMonster.Count; ++i)
				{
					MonProc monProc = MonProc.s_listMonster[i];
					if (monProc == null)
						continue;

					float fDist = Vector2.Distance(monProc.transform.localPosition, transform.localPosition);
					if (!monProc.is_dead() && monProc.m_isUnAttackable == false && m_fRadius > fDist)
						monProc.damage(null, m_fDamage, eTowerType.eTYPE_CANNON);
				}
			}
			else
			{
				KgGameLogic.instance().finalize_bomb(this);
			}
			release(0.0f);
		}
	}

	// 캐논 다음 탄
	void cb_next_cannon()
	{
		// Hides the shell and its first child's sprite while the object stays alive to launch
		// follow-up shots from its position.
		transform.GetComponent<SpriteRenderer>().enabled = false;
		transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;
		StartCoroutine(co_next_cannon());
	}

	IEnumerator co_next_cannon()
	{
		yield return StartCoroutine(co_wait_for_time(0));
		float fTweenSpeed = KgGameLogic.get_game_speed();
		float fElTime = 0.0f;
		while (true)
		{
			// Elapsed time is advanced before the check, so with trigger 0.2, limit 1.0 and speed
			// 1, about four shots fire, each jittered by up to 0.05 s.
			float delay = m_fTriggerTime + Random.Range(-0.05f, 0.05f);
			fElTime += delay * fTweenSpeed;
			if (fElTime >= m_fLastTime)
				break;

			// Each shot lands 10 to 90 units left or right and 10 to 20 units above or below the
			// cannon's destination.
			float fRateX = Random.Range(0, 2) == 0 ? 1.0f : -1.0f;
			float fValX = Random.Range(10f, 90f);
			float fRateY = Random.Range(0, 2) == 0 ? 1.0f : -1.0f;
			float fValY = Random.Range(10f, 20f);

			Vector3 vDest = new Vector3(m_vDestPos.x + (fRateX * fValX), m_vDestPos.y + (fRateY * fValY), 0);
			BltBomb bomb = PrefabPool.instance().pop_unit("blt_bomb_1", "prefab", "/Bullet/").GetComponent<BltBomb>();
			bomb.fire_direct(ref m_skill, 2, transform.localPosition, vDest);
			SoundPool.instance().play_sound("tower3_shoot_1-1");

			yield return StartCoroutine(co_wait_for_time(delay));
		}
		// This ends with Destroy rather than release.
		Destroy(gameObject);
	}

	// 작열 대포 지상 화염 체크
	IEnumerator co_check_with_fire()
	{
		yield return StartCoroutine(co_wait_for_time(0));

		float fElTime = 0.0f;
		transform.GetComponent<SpriteRenderer>().enabled = false;

		// 지상 화염
		GameObject fxGround = PrefabPool.instance().pop_unit("sprBombMark", "prefab", "/Effect/");
		fxGround.transform.localPosition = transform.localPosition;
		Helper.set_cascade_opacity(fxGround.transform, 1.0f);
		fxGround.SetActive(true);
		m_isGroundFireOn = true;

		// Game speed is read once, so a change during the loop does not alter the tick count.
		float fTweenSpeed = KgGameLogic.get_game_speed();
		while (true)
		{
			// finalize_bomb runs once before the first wait and again after each wait that stays
			// under m_fLastTime.
			KgGameLogic.instance().finalize_bomb(this);
			yield return StartCoroutine(co_wait_for_time(m_fTriggerTime));

			fElTime += m_fTriggerTime * fTweenSpeed;
			if (fElTime >= m_fLastTime)
				break;
		}

		// The mark fades over 0.5 s and returns to the pool after 1 s.
		Helper.tween_cascade_opacity(fxGround.transform, 0, 0.5f);
		PrefabPool.instance().return_to_pool("sprBombMark", fxGround, 1f);

		release(0.0f);
	}

	void update_dir()
	{
		// Spins the sprite clockwise at 1000 degrees per second of frame time.
		transform.eulerAngles += new Vector3(0, 0, -1000.0f * Time.deltaTime);


		if (m_tween != null)
		{
			float t = m_tween.ElapsedPercentage();
			float fSortY = Mathf.Lerp(m_startY, m_endY, t);
			// Lower screen positions draw in front; e.g. an interpolated Y of 100 gives sorting
			// order 380.
			gameObject.GetComponent<SpriteRenderer>().sortingOrder = 480 - (int)(fSortY + 0.5f);
		}
	}
}
