/*
 * Flies a bullet sprite in a straight line from a start point to an end point with a linear
 * DOTween move, turning it to face its travel on each tween update. On arrival it has the parent
 * agent strike the target through fn_melee. A caller first picks a sorting setup with one of the
 * set_start methods, then calls fire_gun_shot or fire_big_shot, which run the same steps. While
 * enabled the bullet is held in s_listBullet. OnEnable zeroes the poison values, so set_poision
 * called while the object is inactive is wiped once a fire call activates it.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;

public class BltBullet : KgUnit
{
    public SpriteRenderer m_head;
    public AudioClip m_audioHit;

    [HideInInspector] public Agent m_parent;
    [HideInInspector] public _AgentSkill m_skill;
    [HideInInspector] public Agent m_target;

    private bool m_bSkill;
    /// <summary>
    /// Flight time is fixed, so speed follows distance: a 200-unit shot at game speed 1 moves 640
    /// units per second.
    /// </summary>
    public float m_fFlyTime = 0.3125f;
    private float m_fPoisonDuration;
    private float m_fPoisonHitDelay;
    private float m_fPoisonDamagePerHit;

    private Vector3 m_prevPos = Vector3.zero;
    private Tween m_tween;

    /// <summary>
    /// Set only by set_start_tower_over; while true, set_middle leaves the sprite on the Default
    /// layer for the whole flight.
    /// </summary>
    private bool m_isHide;
    /// <summary>
    /// Counts tween updates since the last set_start call. Only the set_start methods reset it, so
    /// firing again without one keeps the old count.
    /// </summary>
    private int m_count;

    public float get_duration()
    {
        return m_fFlyTime;
    }

    public bool is_skill_fire()
    {
        return m_bSkill;
    }

    public float get_poison_duration()
    {
        return m_fPoisonDuration;
    }

    public float get_poison_hit_delay()
    {
        return m_fPoisonHitDelay;
    }

    public float get_poision_damage_per_hit()
    {
        return m_fPoisonDamagePerHit;
    }


    public void OnEnable()
    {
        enable_unit();
        m_fPoisonDuration = 0.0f;
        m_fPoisonHitDelay = 0.0f;
        m_fPoisonDamagePerHit = 0.0f;
        // 전역컨테이너에 추가
        s_listBullet.Add(this);
    }

    public void OnDisable()
    {
        s_listBullet.Remove(this);
        disable_unit();
    }

    #region set_start

    /// <summary>
    /// Uses the Default layer with the caller's order and clears the hide flag and the update
    /// count.
    /// </summary>
    public void set_start(int _order)
    {
        m_head.sortingLayerName = "Default";
        m_head.sortingOrder = _order;
        m_isHide = false;
        m_count = 0;
    }

    /// <summary>
    /// The order argument is ignored; the sprite always goes to the Effect layer at order 1000.
    /// </summary>
    public void set_start_tower(int _order = 0)
    {
        m_head.sortingLayerName = "Effect";
        m_head.sortingOrder = 1000;
        m_isHide = false;
        m_count = 0;
    }

    public void set_start_tower_over(int _order)
    {
        m_head.sortingLayerName = "Default";
        m_head.sortingOrder = _order;
        m_isHide = true;
        m_count = 0;
    }

    #endregion

    #region set_middle

    public void set_middle()
    {
        if (m_isHide)
            return;
        m_head.sortingLayerName = "Effect";
        m_head.sortingOrder = 1000;
    }

    #endregion

    #region set_end

    /// <summary>
    /// Keeps the resting angle between 210 and 330 degrees: 45 becomes 330, 100 and 200 become 210,
    /// 250 stays, and 340 becomes 330.
    /// </summary>
    public void set_end(int _order)
    {
        m_head.sortingLayerName = "Default";
        m_head.sortingOrder = _order;
        var z = transform.eulerAngles.z;
        if (z < 90.0f)
            z = 330;
        else if (z < 180.0f)
            z = 210;
        else if (z < 210.0f)
            z = 210;
        else if (z > 330.0f)
            z = 330;
        transform.eulerAngles = new Vector3(0, 0, z);
    }

    #endregion

    public void set_poision(float fTotalDuration, float fHitDelay, float fDamagePerHit)
    {
        m_fPoisonDuration = fTotalDuration;
        m_fPoisonDamagePerHit = fDamagePerHit;
        m_fPoisonHitDelay = fHitDelay;
    }

    /// <summary>
    /// The head stays hidden until the coroutine has turned the bullet toward _ptTo, so it is not
    /// drawn at its old rotation.
    /// </summary>
    public void fire_gun_shot(ref _AgentSkill _skill, Agent monTarget, Vector3 _ptFrom, Vector3 _ptTo)
    {
        m_skill = _skill;
        m_bSkill = true;
        m_target = monTarget;
        transform.localPosition = _ptFrom;
        m_prevPos = _ptFrom;
        m_head.enabled = false;
        gameObject.SetActive(true);
        StartCoroutine(co_fire_gun_shot(_ptFrom, _ptTo));
    }

    private IEnumerator co_fire_gun_shot(Vector3 _ptFrom, Vector3 _ptTo)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));
        var vDir = _ptTo - _ptFrom;
        var angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(0, 0, angle);
        m_head.enabled = true;

        // Each update re-aims the bullet through update_dir. The tween is tagged with m_tagTween,
        // and its time scale follows the game speed.
        var tween = transform.DOLocalMove(_ptTo, m_fFlyTime).SetEase(Ease.Linear).OnUpdate(() =>
        {
            update_dir();
        }).OnComplete(cb_finalize_gun_shot).SetId(m_tagTween);
        tween.timeScale = KgGameLogic.get_game_speed();
    }


    public void fire_big_shot(ref _AgentSkill _skill, Agent monTarget, Vector3 _ptFrom, Vector3 _ptTo)
    {
        m_skill = _skill;
        m_bSkill = true;
        m_target = monTarget;
        transform.localPosition = _ptFrom;
        m_prevPos = _ptFrom;
        m_head.enabled = false;
        gameObject.SetActive(true);
        StartCoroutine(co_fire_big_shot(_ptFrom, _ptTo));
    }

    private IEnumerator co_fire_big_shot(Vector3 _ptFrom, Vector3 _ptTo)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));
        var vDir = _ptTo - _ptFrom;
        var angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(0, 0, angle);
        m_head.enabled = true;

        var tween = transform.DOLocalMove(_ptTo, m_fFlyTime).SetEase(Ease.Linear).OnUpdate(() =>
        {
            update_dir();
        }).OnComplete(cb_finalize_big_shot).SetId(m_tagTween);
        tween.timeScale = KgGameLogic.get_game_speed();
    }

    private void cb_finalize_gun_shot()
    {
        // Sorting order falls as the landing y grows: y 100.3 becomes 100.8, is cut to 100, and
        // gives order 380.
        set_end(480 - (int)(transform.localPosition.y + 0.5f));
        StartCoroutine(co_finalize_gun_shot());
    }

    public IEnumerator co_finalize_gun_shot()
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));
        // Only a live, attackable target is hit. Otherwise the bullet just releases, with no
        // effect, damage or sound.
        if (null != m_target && !m_target.is_dead() && !m_target.m_isUnAttackable)
        {
            var fx = PrefabPool.instance().pop_unit("Eff_Hit_Arrow");
            fx.transform.localPosition = m_target.transform.localPosition + m_target.get_damage_pos();
            fx.SetActive(true);
            PrefabPool.instance().return_to_pool("Eff_Hit_Arrow", fx, 0.75f);
            // fn_melee receives an empty string rather than null when the skill names no bullet.
            if (m_skill.bullet == null)
                m_skill.bullet = string.Empty;
            m_parent.fn_melee(ref m_skill, m_skill.bullet);
            // The hit sound plays 0.125 s after the damage call, and the bullet is then released
            // after a further 0.125 s delay.
            yield return StartCoroutine(co_wait_for_time(0.125f));
            SoundPool.instance().play_sound(m_audioHit, transform);
        }

        release(0.125f);
    }


    private void cb_finalize_big_shot()
    {
        set_end(480 - (int)(transform.localPosition.y + 0.5f));
        StartCoroutine(co_finalize_big_shot());
    }

    public IEnumerator co_finalize_big_shot()
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));
        if (null != m_target && !m_target.is_dead() && !m_target.m_isUnAttackable)
        {
            var fx = PrefabPool.instance().pop_unit("Eff_Hit_Arrow");
            fx.transform.localPosition = m_target.transform.localPosition + m_target.get_damage_pos();
            fx.SetActive(true);
            PrefabPool.instance().return_to_pool("Eff_Hit_Arrow", fx, 0.75f);
            if (m_skill.bullet == null)
                m_skill.bullet = string.Empty;
            m_parent.fn_melee(ref m_skill, m_skill.bullet);
            yield return StartCoroutine(co_wait_for_time(0.125f));
            SoundPool.instance().play_sound(m_audioHit, transform);
        }

        release(0.125f);
    }

    /// <summary>
    /// The angle of (previous minus current) plus 180 degrees is the heading of the latest step. On
    /// the third update, when m_count reaches 3, set_middle moves the sprite to the Effect layer.
    /// </summary>
    private void update_dir()
    {
        var vDir = m_prevPos - transform.localPosition;
        var angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(0, 0, angle + 180f);
        m_prevPos = transform.localPosition;
        m_count++;
        if (m_count > 2) set_middle();
    }
}
