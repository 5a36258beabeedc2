/*
 * A pooled projectile sprite that flies from a start point to a landing point and hands the
 * landing off to game logic or applies the hit itself. Every public fire method stores the target
 * and skill, places the arrow, hides both sprites, activates the object, and starts a coroutine.
 * That coroutine first waits through co_wait_for_time(0), then works out the aim point and
 * duration and starts a DOTween tween tagged m_tagTween and scaled by the game speed. While the
 * tween runs, update_dir turns the arrow along its motion and, after a few updates, lifts the
 * tail's sorting. On completion, set_end fixes the landing sort order and angle before the
 * finalize coroutines run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class BltArrow : KgUnit 
{
	/// <summary>
	/// Head and tail are sorted independently by the set_start, set_middle and set_end methods.
	/// Both stay disabled from fire until the tween starts, so nothing is drawn at the start point
	/// during the wait.
	/// </summary>
	public SpriteRenderer m_head;
	public SpriteRenderer m_tail;
	public AudioClip m_audioHit;

	// 외부 참조용 마스터
	[HideInInspector]	public	Agent				m_parent;
	[HideInInspector]	public	_AgentSkill			m_skill;
	/// <summary>
	/// Arc shots aim at this agent's position. The gun-shot landing applies its hit only if the
	/// agent is still alive and attackable.
	/// </summary>
	[HideInInspector]	public	Agent				m_target;
						private	float				m_fDamage;

						/// <summary>
						/// True only after fire_gun_shot or fire_big_shot; is_skill_fire reads it.
						/// </summary>
						private	bool				m_bSkill;
						/// <summary>
						/// The poison values are zeroed in OnEnable, set by set_poision, and read
						/// only through the getters.
						/// </summary>
						private float				m_fPoisonDuration;
						private float				m_fPoisonHitDelay;
						private float				m_fPoisonDamagePerHit;
						/// <summary>
						/// Flight time of the straight gun and big shots, before the game-speed
						/// timeScale is applied.
						/// </summary>
						public	float				fDeathRayDelay = 0.35f;
						/// <summary>
						/// Position at the previous tween update; each fire method resets it to the
						/// start point so the first update_dir measures from there.
						/// </summary>
						private	Vector3				m_prevPos;
						private bool				m_bMassArcher;

						/// <summary>
						/// Only _fire_arch keeps its tween here; the other paths do not store
						/// theirs.
						/// </summary>
						private DG.Tweening.Tween	m_tween;

						/// <summary>
						/// Set only by set_start_tower_over, and it stops set_middle from moving
						/// the tail.
						/// </summary>
						private bool				m_isHide;
						/// <summary>
						/// Counts tween updates since the last set_start variant, so the tail
						/// switch in set_middle happens from the third update on.
						/// </summary>
						private int 				m_count;

						public float				m_fFlyTime = 1.0f;
						/// <summary>
						/// Added to the y of the fire_arch aim point, in place of the target's
						/// damage position.
						/// </summary>
						public float				m_fTargetYOffset = 10;


	public float		get_damage(){ return m_fDamage; }
	public float		get_duration(){ return m_fFlyTime; }
	public float		get_target_y_offset(){ return m_fTargetYOffset; }
	public bool			is_skill_fire(){ return m_bSkill; }
	public float		get_poison_duration() { return m_fPoisonDuration; } 
	public float		get_poison_hit_delay() { return m_fPoisonHitDelay; } 
	public float		get_poision_damage_per_hit() { return m_fPoisonDamagePerHit; } 

	/// <summary>
	/// The poison values are reset so that a reused pooled arrow carries none from an earlier shot;
	/// the arrow stays in s_listBullet only while enabled.
	/// </summary>
	public void OnEnable () 
	{
		this.enable_unit();
		this.m_fPoisonDuration = 0;
		this.m_fPoisonHitDelay = 0;
		this.m_fPoisonDamagePerHit = 0;
		KgUnit.s_listBullet.Add( this );
	}
	public void OnDisable()
	{
		KgUnit.s_listBullet.Remove( this );
		this.disable_unit();
	}

	public void set_start( int _order )
	{
		m_head.sortingLayerName = "Default";
		m_head.sortingOrder = _order;
		m_tail.sortingLayerName = "Default";
		m_tail.sortingOrder = _order;
		m_isHide = false;
		
		m_count = 0;
	}
	/// <summary>
	/// Puts the head above other effects on the Effect layer at order 1000 from the start, while
	/// the tail keeps the caller's order on Default.
	/// </summary>
	public void set_start_tower( int _order = 0 )
	{
		m_head.sortingLayerName = "Effect";
		m_head.sortingOrder = 1000;
		m_tail.sortingLayerName = "Default";
		m_tail.sortingOrder = _order;
		m_isHide = false;
		
		m_count = 0;
	}
	public void set_start_tower_over( int _order )
	{
		m_head.sortingLayerName = "Default";
		m_head.sortingOrder = _order;
		m_tail.sortingLayerName = "Default";
		m_tail.sortingOrder = _order;
		m_isHide = true;
		
		m_count = 0;
	}
	/// <summary>
	/// update_dir calls this on every update after the second, and repeated calls set the same
	/// values.
	/// </summary>
	public void set_middle()
	{
		if(m_isHide == true)
			return;
		
		m_tail.sortingLayerName = "Effect";
		m_tail.sortingOrder = 1000;
	}
	/// <summary>
	/// The head drops to the BG layer at order -1, and the angle is snapped into the 210 to 330
	/// degree range so the landed arrow points downward.
	/// </summary>
	public void set_end( int _order )
	{
		m_head.sortingLayerName = "BG";
		m_head.sortingOrder = -1;
		m_tail.sortingLayerName = "Default";
		m_tail.sortingOrder = _order;
		float z = transform.eulerAngles.z;
		// eulerAngles.z is read in 0 to 360. For example, 45 becomes 330, 120 becomes 210, 200
		// becomes 210, 345 becomes 330, and 250 is left as it is.
		if( z < 90.0f )
		{
			z = 330.0f;
		}
		else 	if( z < 180.0f )
		{
			z = 210.0f;
		}
		else 	if( z < 210.0f )
		{
			z = 210.0f;			
		}
		else 	if( z > 330.0f )
		{
			z = 330.0f;			
		}
		transform.eulerAngles = new Vector3( 0, 0, z );
	}

	public void set_poision( float fTotalDuration, float fHitDelay, float fDamagePerHit )
	{
		this.m_fPoisonDuration = fTotalDuration;		
		this.m_fPoisonDamagePerHit = fDamagePerHit;
		this.m_fPoisonHitDelay = fHitDelay;
	}

	/// <summary>
	/// This plain shot uses the fixed m_fFlyTime duration and the exact _ptTo, with no lead on a
	/// moving target.
	/// </summary>
	public void fire( float _damage, Agent _target, Vector3 _ptFrom, Vector3 _ptTo, bool _bMassArcher = false )
	{
		this.m_fDamage	= _damage;
		this.m_target	= _target;
		this.m_bMassArcher = _bMassArcher;
			this.transform.localPosition = _ptFrom;

		this.m_prevPos = _ptFrom;
		m_head.enabled = false;
		m_tail.enabled = false;
		this.gameObject.SetActive(true);
		
		StartCoroutine( co_fire( _ptFrom, _ptTo ) );
	}

	IEnumerator co_fire( Vector3 _ptFrom, Vector3 _ptTo )
	{
		// Waits only while the battle is paused (or the arrow neutralized); otherwise the tween
		// starts in the frame the arrow is fired.
		yield return StartCoroutine( this.co_wait_for_time( 0 ) );
		_fire_arch( _ptFrom, _ptTo, m_fFlyTime );
	}

	public void fire( ref _AgentSkill _skill, Agent _target, Vector3 _ptFrom, Vector3 _ptGuess, bool _bMassArcher = false )
	{
		this.m_skill = _skill;
		this.m_bSkill = false;
		this.m_target = _target;
		this.m_bMassArcher = _bMassArcher;
		this.transform.localPosition = _ptFrom;
		this.m_prevPos = _ptFrom;
		m_head.enabled = false;
		m_tail.enabled = false;
		this.gameObject.SetActive(true);

		StartCoroutine( co_fire( _ptFrom, _target, _ptGuess ) );
	}

	IEnumerator co_fire( Vector3 _ptFrom, Agent _target, Vector3 _ptGuess )
	{
		yield return StartCoroutine( co_wait_for_time( 0 ) );
		
		// The target is read after the wait, so the aim uses where it stands when the tween
		// starts.
		Vector3 ptTo = _target.transform.localPosition;
		float targetDis = Vector2.Distance( _ptFrom, ptTo );
		// Duration grows with distance and shrinks with game speed. For example, a distance of 460
		// at speed 1 gives (460 + 240) / 700 * 2 = 2 seconds.
		float duration = ( targetDis + 240 ) / 700 * 2 / KgGameLogic.get_game_speed();

		// A dead target has no movement to lead, so the caller's guessed point is used instead.
		if(_target.is_dead())
			ptTo = _ptGuess;
		else
		{
			// Leads a live target by the distance it would cover during the flight, for example a
			// speed of 50 over 2 seconds moves the aim 100 along its direction; z is cleared so
			// the path stays flat.
			ptTo += _target.get_direction() * ( duration * _target.get_move_speed() );
			ptTo.z = 0;
		}
		// The damage-position offset is added in both cases.
		ptTo += _target.get_damage_pos();
		_fire_arch( _ptFrom, ptTo, duration );
	}

	private void _fire_arch( Vector3 _ptFrom, Vector3 _ptTo, float duration = 0.75f )
	{
		// ymin is the lower end's y and yaspan the height difference, whichever end is lower.
		float yaspan = _ptFrom.y - _ptTo.y;
		float ymin = _ptTo.y;
		if( yaspan < 0 )
		{
			yaspan = - yaspan;
			ymin = _ptFrom.y;
		}

		// Distance is measured in units of 240 and floored at 0.5, so the lift of 30 * curDis is
		// at least 15. For example, (0,0) to (480,-60) gives curDis ≈ 2.02 and maxy ≈ 60.5.
		float curDis = Vector2.Distance( _ptFrom, _ptTo ) / 240;
		if( curDis < 0.5f )
			curDis = 0.5f;

		// The control points sit the extra lift above the higher end (the lower end plus the full height
		// difference), so the arc always peaks above both ends.
		float maxy = ymin + yaspan + 30 * curDis ;
		// The x control points sit at the quarter and three-quarter points of the span, for
		// example 120 and 360 for ends at 0 and 480.
		float xmid = (_ptFrom.x + _ptTo.x) * 0.5f;
		float fxa = (_ptFrom.x + xmid) * 0.5f;
		float fxb = (_ptTo.x + xmid) * 0.5f;

		_fire_arch( _ptFrom, _ptTo, fxa, fxb, maxy, maxy, duration );
	}

	private void _fire_arch( Vector3 _ptFrom, Vector3 _ptTo, float xa, float xb, float ya, float yb, float duration )
	{
		// Helper.bezierat_in is sampled at t = 0.25, 0.5 and 0.75 between the two ends, giving
		// five waypoints that the CatmullRom path passes through.
		Vector3[] path =
		{
			_ptFrom,
			new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.25f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.25f), 0 ),
			new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.5f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.5f), 0 ),
			new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.75f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.75f), 0 ),
			_ptTo
		};
		
		// The arrow faces along the first leg before any update, so its first drawn frame is
		// already aimed.
		Vector3 dir = path[1] - path[0];
		float angle = Mathf.Atan2( dir.y, dir.x ) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3( 0, 0, angle );
		
		m_head.enabled = true;
		m_tail.enabled = true;

		// InSine easing starts the flight slowly and speeds it up toward the landing. cb_finalize
		// runs when the tween completes.
		m_tween = this.transform.DOLocalPath( path, duration, DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.TopDown2D, 10 ).SetEase(Ease.InSine).OnUpdate( ()=>
		{ 
			update_dir();
		}).OnComplete( cb_finalize ).SetId( m_tagTween );
		
		m_tween.timeScale = KgGameLogic.get_game_speed();
	}

	/// <summary>
	/// Same setup as the skill overload of fire, but the flight uses a shorter duration formula,
	/// the y offset, and the two-part _fire_arch3 path.
	/// </summary>
	public void fire_arch( ref _AgentSkill _skill, Agent _target, Vector3 _ptFrom, Vector3 _ptGuess, bool _bMassArcher = false )
	{
		this.m_skill = _skill;
		this.m_bSkill = false;
		this.m_target = _target;
		this.m_bMassArcher = _bMassArcher;
		this.transform.localPosition = _ptFrom;
		this.m_prevPos = _ptFrom;
		m_head.enabled = false;
		m_tail.enabled = false;
		this.gameObject.SetActive(true);

		StartCoroutine( co_fire_arch( _ptFrom, _target, _ptGuess ) );
	}
	IEnumerator co_fire_arch( Vector3 _ptFrom, Agent _target, Vector3 _ptGuess )
	{
		yield return StartCoroutine( co_wait_for_time( 0 ) );
		
		Vector3 ptTo = _target.transform.localPosition;
		
		float targetDis = Vector2.Distance( _ptFrom, ptTo );
		// For example, a distance of 500 at speed 1 gives (500 + 200) / 700 * 1.5 = 1.5 seconds.
		float duration = ( targetDis + 200 ) / 700 * 1.5f / KgGameLogic.get_game_speed();
		
		if(_target.is_dead())
			ptTo = _ptGuess;
		else
		{
			ptTo += _target.get_direction() * ( duration * _target.get_move_speed() );
			ptTo.z = 0;
		}
		ptTo.y += m_fTargetYOffset;
		_fire_arch3( _ptFrom, ptTo, duration );
	}

	
	private void _fire_arch2( Vector3 _ptFrom, Vector3 _ptTo, float duration = 0.75f )
	{	
		float xspan = Mathf.Abs(_ptFrom.x - _ptTo.x);
		float maxY = xspan * 0.23f;
		
		if(maxY < 10)
			maxY = 10;

		this.transform.eulerAngles = new Vector3( 0, 0, 35 );
		
		m_head.enabled = true;
		m_tail.enabled = true;

		this.transform.DOLocalJump(_ptTo, maxY, 1, duration).OnUpdate( ()=>
		{ 
			update_dir();
		} ).OnComplete( cb_finalize ).SetId( m_tagTween ).timeScale = KgGameLogic.get_game_speed();
	}

	/// <summary>
	/// Builds the same arc control points as _fire_arch, then flies them with _fire_arch3.
	/// </summary>
	private void _fire_arch3( Vector3 _ptFrom, Vector3 _ptTo, float duration = 0.75f )
	{
		float yaspan = _ptFrom.y - _ptTo.y;
		float ymin = _ptTo.y;
		if( yaspan < 0 )
		{
			yaspan = - yaspan;
			ymin = _ptFrom.y;
		}
		
		float curDis = Vector2.Distance( _ptFrom, _ptTo ) / 240;
		if( curDis < 0.5f )
			curDis = 0.5f;
		
		float maxy = ymin + yaspan + 30 * curDis ;
		float xmid = (_ptFrom.x + _ptTo.x) * 0.5f;
		float fxa = (_ptFrom.x + xmid) * 0.5f;
		float fxb = (_ptTo.x + xmid) * 0.5f;
		
		_fire_arch3( _ptFrom, _ptTo, fxa, fxb, maxy, maxy, duration );
	}
	
	private void _fire_arch3( Vector3 _ptFrom, Vector3 _ptTo, float xa, float xb, float ya, float yb, float duration )
	{
		
		// path1 samples the first half of the curve, t = 0 to 0.5, in steps of 0.125.
		Vector3[] path1 =
		{
			_ptFrom,
			new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.125f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.125f), 0 ),
			new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.25f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.25f), 0 ),
			new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.375f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.375f), 0 ),
			new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.5f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.5f), 0 )
		};
		
		float path1Leng = Vector2.Distance( path1[0], path1[1] );
		path1Leng += Vector2.Distance( path1[1], path1[2] );
		path1Leng += Vector2.Distance( path1[2], path1[3] );
		path1Leng += Vector2.Distance( path1[3], path1[4] );
		
		Vector3[] path2 =
		{
			new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.625f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.625f), 0 ),
			new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.75f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.75f), 0 ),
			new Vector3( Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.875f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.875f), 0 ),
			_ptTo
		};
		
		// path2 begins where the first tween ends, so its length includes the leg from path1[4].
		float path2Leng = Vector2.Distance( path1[4], path2[0] );
		path2Leng += Vector2.Distance( path2[0], path2[1] );
		path2Leng += Vector2.Distance( path2[1], path2[2] );
		path2Leng += Vector2.Distance( path2[2], path2[3] );
		
		float leng = path1Leng + path2Leng;
		
		
		Vector3 dir = path1[1] - path1[0];
		float angle = Mathf.Atan2( dir.y, dir.x ) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3( 0, 0, angle );
		
		m_head.enabled = true;
		m_tail.enabled = true;

		Sequence s = DG.Tweening.DOTween.Sequence();

		// Each half gets time in proportion to its polyline length, with linear easing, which
		// keeps the speed about even. For example, halves of 300 and 200 over 1.5 seconds take 0.9
		// and 0.6 seconds.
		s.Append( this.transform.DOLocalPath( path1, duration * ( path1Leng / leng ), DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.TopDown2D, 10 ).SetEase(Ease.Linear).OnUpdate( ()=>
		{ 
			update_dir();
		} ) );
		// Only the second half completes the flight, so cb_finalize fires once, at the landing.
		s.Append( this.transform.DOLocalPath( path2, duration * ( path2Leng / leng ), DG.Tweening.PathType.CatmullRom, DG.Tweening.PathMode.TopDown2D, 10 ).SetEase(Ease.Linear).OnUpdate( ()=>
		{ 
			update_dir();
		}).OnComplete(cb_finalize) );
		
		// The id and timeScale are set on the sequence, which drives both halves.
		s.SetId( this.m_tagTween );
		s.timeScale = KgGameLogic.get_game_speed();
	}

	/// <summary>
	/// m_parent is not set anywhere in this class, yet the landing calls m_parent.fn_melee, so the
	/// caller must assign it before the shot lands.
	/// </summary>
	public void fire_gun_shot( ref _AgentSkill _skill, Agent monTarget, Vector3 _ptFrom, Vector3 _ptTo )
	{
		this.m_skill = _skill;
		// Marks the arrow as skill fire; fire and fire_arch clear it for a normal shot.
		this.m_bSkill = true;
		this.m_target = monTarget;
		this.transform.localPosition = _ptFrom;
		this.m_prevPos = _ptFrom;
		
		m_head.enabled = false;
		m_tail.enabled = false;
		this.gameObject.SetActive(true);
		
		StartCoroutine( co_fire_gun_shot( _ptFrom, _ptTo ) );
	}

	IEnumerator co_fire_gun_shot( Vector3 _ptFrom, Vector3 _ptTo )
	{
		yield return StartCoroutine( co_wait_for_time( 0 ) );

		// A straight shot faces its target line from the start.
		Vector3 vDir = _ptTo - _ptFrom;
		float angle = Mathf.Atan2( vDir.y, vDir.x ) * Mathf.Rad2Deg;
		this.transform.eulerAngles = new Vector3( 0, 0, angle );
		
		m_head.enabled = true;
		m_tail.enabled = true;

		// Moves in a straight line at constant speed over fDeathRayDelay and lands in
		// cb_finalize_gun_shot, which applies the hit itself.
		Tween tween = this.transform.DOLocalMove(_ptTo, fDeathRayDelay).SetEase(Ease.Linear).OnUpdate( ()=>
		{ 
			update_dir();
		} ).OnComplete( cb_finalize_gun_shot ).SetId( m_tagTween );
		tween.timeScale = KgGameLogic.get_game_speed();
	}

	/// <summary>
	/// Same straight flight as the gun shot, but it completes through cb_finalize and so takes the
	/// archer finalize path in KgGameLogic.
	/// </summary>
	public void fire_big_shot( ref _AgentSkill _skill, Agent monTarget, Vector3 _ptFrom, Vector3 _ptTo )
	{
		this.m_skill = _skill;
		this.m_bSkill = true;
		this.m_target = monTarget;
		this.transform.localPosition = _ptFrom;
		this.m_prevPos = _ptFrom;
		
		m_head.enabled = false;
		m_tail.enabled = false;
		this.gameObject.SetActive(true);
		
		StartCoroutine( co_fire_big_shot( _ptFrom, _ptTo ) );
	}

	IEnumerator co_fire_big_shot( Vector3 _ptFrom, Vector3 _ptTo )
	{
		yield return StartCoroutine( co_wait_for_time( 0 ) );
		
		Vector3 vDir = _ptTo - _ptFrom;
		float angle = Mathf.Atan2( vDir.y, vDir.x ) * Mathf.Rad2Deg;
		this.transform.eulerAngles = new Vector3( 0, 0, angle );
		
		m_head.enabled = true;
		m_tail.enabled = true;

		Tween tween = this.transform.DOLocalMove(_ptTo, fDeathRayDelay).SetEase(Ease.Linear).OnUpdate( ()=>
		{ 
			update_dir();
		} ).OnComplete( cb_finalize ).SetId( m_tagTween );
		tween.timeScale = KgGameLogic.get_game_speed();
	}

	void cb_finalize()
	{ 
		// Lower positions get higher sorting orders; the y is rounded, for example 100.6 becomes
		// 101 and gives order 379.
		set_end( 480-((int)(transform.localPosition.y+0.5f)));
		StartCoroutine( co_finalize() ); 
	}
	IEnumerator co_finalize()
	{ 
		yield return StartCoroutine( co_wait_for_time( 0 ) );
		// The mass-archer flag from the fire call decides which KgGameLogic finalize coroutine
		// takes over the landed arrow.
		if( m_bMassArcher )
			yield return StartCoroutine( KgGameLogic.instance().co_finalize_mass_archer( this ) );
		else
			yield return StartCoroutine( KgGameLogic.instance().co_finalize_archer( this ) );
	}

	void cb_finalize_gun_shot()
	{ 
		set_end( 480-((int)(transform.localPosition.y+0.5f)));
		StartCoroutine( co_finalize_gun_shot() ); 
	}
	public IEnumerator co_finalize_gun_shot()
	{ 
		yield return StartCoroutine( co_wait_for_time( 0 ) );
		// The hit, its sound and its effect happen only for a target that is still set, alive and
		// attackable.
		if ( null != m_target && !m_target.is_dead() && !m_target.m_isUnAttackable)
		{
			SoundPool.instance().play_sound(m_audioHit, transform, 1);
			// A null bullet name is replaced with an empty string before fn_melee receives it.
			if(m_skill.bullet == null)
				m_skill.bullet = "";
			m_parent.fn_melee(ref m_skill, m_skill.bullet, 1);
			// The hit effect is placed at the target's position and returned to the pool after 2
			// seconds.
			GameObject ef  = PrefabPool.instance().pop_unit("Eff_Hit_Arrow", "prefab", "/Effect/");
			ef.transform.localPosition = m_target.transform.localPosition;
			ef.SetActive(true);
			PrefabPool.instance().return_to_pool("Eff_Hit_Arrow", ef, 2.0f);
		}
		// The arrow is released after 0.125 seconds whether or not the hit was applied.
		this.release(0.125f);
	}
	void cb_finalize_big_shot()
	{ 
		set_end( 480-((int)(transform.localPosition.y+0.5f)));
		StartCoroutine( co_finalize_big_shot() ); 
	}
	public IEnumerator co_finalize_big_shot()
	{ 
		yield return StartCoroutine( co_wait_for_time( 0 ) );
		if ( null != m_target && !m_target.is_dead() && !m_target.m_isUnAttackable)
		{
			SoundPool.instance().play_sound(m_audioHit, transform, 1);
			if(m_skill.bullet == null)
				m_skill.bullet = "";
			m_parent.fn_melee(ref m_skill, m_skill.bullet, 1);
			GameObject ef  = PrefabPool.instance().pop_unit("Eff_Hit_Arrow", "prefab", "/Effect/");
			ef.transform.localPosition = m_target.transform.localPosition;
			ef.SetActive(true);
			PrefabPool.instance().return_to_pool("Eff_Hit_Arrow", ef, 2.0f);
		}
		this.release(0.125f);
	}

	void update_dir()
	{
		// The vector from the current position back to the previous one points backwards, so 180
		// is added to face the direction of travel.
		Vector3 vDir = m_prevPos - transform.localPosition;
		float angle = Mathf.Atan2( vDir.y, vDir.x ) * Mathf.Rad2Deg;
		transform.eulerAngles = new Vector3( 0, 0, angle + 180 );
		m_prevPos = transform.localPosition;
		// The counter grows on every update, so each later update after the second calls
		// set_middle.
		m_count++;
		if( m_count > 2 )
		{
			set_middle();
		}
	}
}
