/*
 * Launches magic shots in five ways that share the skill, target and parent fields. A death ray is
 * stretched between two points, and a ball and a bomb ease toward where the target is predicted to
 * be. A fall plays Spine start, idle and end animations, and a beam stays on the target and deals
 * damage in ticks. Ball and death ray finish through KgGameLogic.finalize_magic, bomb and fall
 * deal area damage around the target with distance falloff, and the beam damages through
 * cb_beam_damage. Each fire path ends in release with a delay.
 */
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Spine;
using UnityEngine;
using AnimationState = Spine.AnimationState;
using System.Globalization;

public class BltMagic : KgUnit
{
    public AudioClip m_audioHit;
    public Spine.Unity.SkeletonAnimation m_spine;
    public GameObject m_effect;

    [HideInInspector] public Agent m_targetMon;
    [HideInInspector] public Agent m_parent;
    [HideInInspector] public _AgentSkill m_skill;
    /// <summary>
    /// When true, a beam tick that kills its target also deals area damage around it. OnEnable
    /// resets it, so a value set while the object is inactive is lost once a fire call activates
    /// it.
    /// </summary>
    [HideInInspector] public bool m_isExplosion = false;
    /// <summary>
    /// Gives the Spine animation prefix for the fall and the skill function key read by bomb and
    /// fall finalization.
    /// </summary>
    [HideInInspector] public string m_bullet = null;

    private Vector3 m_oldPos;

    private bool m_bSkill;
    public float c_fBltSpeed = 500.0f;
    /// <summary>
    /// Equals 0.55 s and is exposed through get_duration; the flight tweens below compute their own
    /// durations.
    /// </summary>
    public float m_fFlyTime = 1.65f / 3.0f;
    public float m_fTargetYOffset = 0.1f;

    public float get_duration()
    {
        return m_fFlyTime;
    }

    public float get_target_y_offset()
    {
        return m_fTargetYOffset;
    }

    public bool is_skill_fire()
    {
        return m_bSkill;
    }

    /// <summary>
    /// m_effect is shown again on every enable because bomb and fall finalization hide it.
    /// </summary>
    public void OnEnable()
    {
        enable_unit();
        s_listBullet.Add(this);
        m_isExplosion = false;
        if (m_effect)
            m_effect.SetActive(true);
    }

    public void OnDisable()
    {
        s_listBullet.Remove(this);
        disable_unit();
    }

    public void fire_magic_death_ray(ref _AgentSkill _skill, Agent _monTarget, Vector3 _ptFrom, Vector3 _ptTo)
    {
        m_skill = _skill;
        m_bSkill = true;
        m_targetMon = _monTarget;
        var sprite = GetComponent<SpriteRenderer>();
        sprite.color = Color.red;
        // Stretches the sprite along x to 100 times the distance and places it at the midpoint, so
        // points 3 units apart give an x scale of 300.
        transform.localScale =
            new Vector3(100.0f * Vector2.Distance(_ptTo, _ptFrom),
                1.0f);
        transform.localPosition = Vector2.Lerp(_ptTo, _ptFrom, 0.5f);

        gameObject.SetActive(true);
        StartCoroutine(co_fire_magic_death_ray(_ptFrom, _ptTo));
    }

    private IEnumerator co_fire_magic_death_ray(Vector3 _ptFrom, Vector3 _ptTo)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));
        // Placing m_oldPos one unit off ptFrom along the line between the points lets update_dir
        // align the sprite with that line.
        var vDir = _ptFrom - _ptTo;
        vDir.Normalize();
        m_oldPos = _ptFrom - vDir;
        update_dir();
        yield return StartCoroutine(co_wait_for_time(0.0f));
        cb_finalize();
    }


    public void fire_magic_ball(ref _AgentSkill _skill, Agent _monTarget, Vector3 _ptFrom)
    {
        m_skill = _skill;
        m_bSkill = true;
        m_targetMon = _monTarget;
        transform.localPosition = _ptFrom;
        gameObject.SetActive(true);
        StartCoroutine(co_fire_magic_ball(_ptFrom, _monTarget));
    }

    private IEnumerator co_fire_magic_ball(Vector3 ptFrom, Agent _target)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));

        // The target position is read after the first wait, so it reflects where the target is at
        // that moment.
        var ptTo = _target.transform.localPosition;


        // Flight time grows with distance: 450 units at game speed 1 gives (450 + 250) / 700 = 1
        // s. The aim point is then pushed ahead along the target's direction by that time
        // multiplied by its move speed, and shifted to its damage point.
        var fDuration = (Vector3.Distance(ptFrom, ptTo) + 250.0f) / 700.0f / KgGameLogic.get_game_speed();
        ptTo += _target.get_direction() * (fDuration * _target.get_move_speed()); //몬스터의 이동량 보정 
        ptTo += _target.get_damage_pos(); //몬스터의 타겟지점 보정
        ptTo.z = 0.0f; //혹시모를 에러방지
        var vDir = ptTo - ptFrom;
        vDir.Normalize();
        // With m_oldPos one unit behind ptFrom on the flight line, update_dir turns the ball to
        // face ptTo.
        m_oldPos = ptFrom - vDir;
        update_dir();

        var tween = transform.DOLocalMove(ptTo, fDuration).SetEase(Ease.InSine)
            .OnComplete(cb_finalize).SetId(m_tagTween);
        tween.timeScale = KgGameLogic.get_game_speed();
    }

    public void fire_magic_bomb(ref _AgentSkill _skill, Agent _monTarget, Vector3 _ptFrom)
    {
        // An invalid target releases the bomb at once, before any field is set or the object is
        // activated.
        if (false == Agent.is_valid(_monTarget))
        {
            release(0.0f);
            return;
        }

        m_skill = _skill;
        m_bSkill = true;
        m_targetMon = _monTarget;
        transform.localPosition = _ptFrom;
        gameObject.SetActive(true);
        // Unlike the ball, the bomb fixes its predicted landing point at call time with the same
        // lead formula, before the coroutine's first wait.
        var ptTo = _monTarget.transform.localPosition;

        var fDuration = (Vector3.Distance(_ptFrom, ptTo) + 250.0f) / 700.0f / KgGameLogic.get_game_speed();
        ptTo += _monTarget.get_direction() * (fDuration * _monTarget.get_move_speed()); //몬스터의 이동량 보정 
        ptTo += _monTarget.get_damage_pos(); //몬스터의 타겟지점 보정
        ptTo.z = 0.0f; //혹시모를 에러방지
        StartCoroutine(co_fire_magic_bomb(_ptFrom, ptTo, fDuration));
    }

    private IEnumerator co_fire_magic_bomb(Vector3 ptFrom, Vector3 ptTo, float fDuration)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));
        var vDir = ptTo - ptFrom;
        vDir.Normalize();
        m_oldPos = ptFrom - vDir;
        update_dir();

        var tween = transform.DOLocalMove(ptTo, fDuration).SetEase(Ease.InSine)
            .OnComplete(cb_finalize_bomb).SetId(m_tagTween);
        tween.timeScale = KgGameLogic.get_game_speed();
    }

    public void fire_magic_beam(ref _AgentSkill _skill, Agent _monTarget, Vector3 _ptFrom)
    {
        var setting = GetComponent<EffectSettings>();
        setting.Target = _monTarget.get_damage_pos_object();
        setting.IsHomingMove = false;
        m_isStoped = false;
        m_skill = _skill;
        m_bSkill = true;
        m_targetMon = _monTarget;
        transform.localPosition = _ptFrom;
        gameObject.SetActive(true);
        StartCoroutine(co_fire_magic_beam(_ptFrom, _monTarget));
    }

    private IEnumerator co_fire_magic_beam(Vector3 ptFrom, Agent _target)
    {
        yield return StartCoroutine(co_wait_for_time(0.0f));

        var fx = PrefabPool.instance().pop_unit("eff_magic_tower", "s_play", "/Prefabs/");
        fx.transform.position = transform.position;
        fx.transform.localScale = new Vector3(0.5f, 0.5f);
        fx.SetActive(true);

        var fxTarget = PrefabPool.instance().pop_unit("eff_magic_tower", "s_play", "/Prefabs/");
        fxTarget.transform.SetParent(m_targetMon.transform, false);
        fxTarget.transform.localPosition = m_targetMon.get_damage_pos();
        fxTarget.transform.localScale = new Vector3(0.25f, 0.25f);
        fxTarget.SetActive(true);

        // The parent must be a MagicTower, or this cast throws.
        var tower = (MagicTower)m_parent;

        // The first tick comes once elapsed time exceeds this interval; for example,
        // m_cooltimeTypeAP 0.5 and m_cooltimeTypeAA 0 give 1.5 s.
        var tickInterval = 1.0f + 1.0f * tower.m_cooltimeTypeAP + tower.m_cooltimeTypeAA;
        var func = m_skill.funcs[m_skill.bullet];
        // Parsing with the invariant culture reads decimal values the same way on every device
        // locale.
        var remainTime = float.Parse(func.param["duration"][0], CultureInfo.InvariantCulture);
        float startTime = remainTime;
        var index = 0;
        while (!m_isStoped && remainTime > 0.0f)
        {
            yield return StartCoroutine(co_wait_for_time(0.0f));

            if (null == m_targetMon || m_targetMon.is_dead() || m_targetMon.m_isUnAttackable)
                break;

            remainTime -= Time.deltaTime;
            // After each tick startTime moves back by 1 s, so later ticks come one second apart.
            // With duration 5 and interval 1.5, ticks fire after about 1.5, 2.5, 3.5 and 4.5 s.
            if (startTime - remainTime > tickInterval)
            {
                startTime -= 1.0f;
                cb_beam_damage(float.Parse(func.param["damage"][index], CultureInfo.InvariantCulture));
                index++;
                // Damage entries are used in order and the last one repeats: with entries 10 and
                // 20, the ticks deal 10, 20, 20 and so on.
                if (index >= func.param["damage"].Length)
                    index = func.param["damage"].Length - 1;


                // Each tick also widens the child named "Ray" through its
                // LineProjectileCollision2D.
                var line = transform.Find("Ray").GetComponent<LineProjectileCollision2D>();
                line.inc_width();
            }
        }

        // Reached when the time runs out, the beam is stopped, or the target dies or becomes
        // unattackable. Marking the beam stopped makes cb_beam_damage ignore any later call.
        m_isStoped = true;
        PrefabPool.instance().return_to_pool("eff_magic_tower", fxTarget, 0.125f);
        PrefabPool.instance().return_to_pool("eff_magic_tower", fx, 0.125f);
        release(0.125f);
    }

    public void fire_magic_fall(ref _AgentSkill _skill, Agent _monTarget, Vector3 _ptFrom, Vector3 _ptTo, string _fall)
    {
        m_skill = _skill;
        m_bSkill = true;
        m_targetMon = _monTarget;
        transform.localPosition = _ptFrom;
        gameObject.SetActive(true);
        m_bullet = _fall;
        StartCoroutine(co_fire_magic_fall(_ptFrom, _ptTo, _monTarget));
    }

    private IEnumerator co_fire_magic_fall(Vector3 ptFrom, Vector3 _ptTo, Agent _target)
    {
        m_isStoped = false; //기타 이펙트랑 혼동으로 false로 변경
        if (m_spine)
        {
            // The start animation plays only if the Spine data has one named after m_bullet, and
            // the drop waits for its full duration.
            var ani = m_spine.skeletonDataAsset.GetSkeletonData(true).FindAnimation(m_bullet + "_start");
            if (ani != null)
            {
                m_spine.state.SetAnimation(0, m_bullet + "_start", false);
                yield return StartCoroutine(co_wait_for_time(ani.duration));
            }
        }
        else
        {
            yield return StartCoroutine(co_wait_for_time(0.0f));
        }

        // The drop duration is 0.5 divided by game speed, giving 0.25 at speed 2.
        var fDuration = 0.5f / KgGameLogic.get_game_speed();
        if (m_spine) m_spine.state.SetAnimation(0, m_bullet + "_idle", false);
        var tween = transform.DOLocalMove(_ptTo, fDuration).SetEase(Ease.InSine)
            .OnComplete(cb_finalize_fall).SetId(m_tagTween);
        tween.timeScale = KgGameLogic.get_game_speed();
    }

    private void cb_finalize()
    {
        KgGameLogic.instance().finalize_magic(this);
        release(0.125f);
    }

    private void cb_finalize_bomb()
    {
        m_isStoped = true;
        if (m_effect)
            m_effect.SetActive(false);

        // duration stays 0 without a Spine end animation; otherwise the release also waits for
        // that animation's length.
        var duration = 0.0f;
        if (m_spine)
        {
            var ani = m_spine.skeletonDataAsset.GetSkeletonData(true).FindAnimation(m_bullet + "_end");
            if (ani != null)
            {
                m_spine.state.SetAnimation(0, m_bullet + "_end", false);
                duration = ani.duration;
            }
        }


        //스킬이 없으면 릴리즈 
        if (!m_skill.funcs.ContainsKey(m_bullet))
        {
            release(0.25f + duration);
            return;
        }

        //함수 파라미터 
        var func = m_skill.funcs[m_bullet];


        //범위공격  
        var fRange = 100.0f;
        // The radius index is the parent's level capped at the last entry. With entries 80, 100
        // and 120, level 1 gives 100 and level 5 gives 120. Without a radius entry the range is
        // 100.
        if (func.param.ContainsKey("radius") && m_parent != null)
        {
            var nLevel = func.param["radius"].Length - 1;
            if (nLevel > m_parent.m_nLevel)
                nLevel = (int)m_parent.m_nLevel;
            fRange = float.Parse(func.param["radius"][nLevel], CultureInfo.InvariantCulture);
        }

        for (var i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            var monster = MonProc.s_listMonster[i];
            if (monster == null)
                continue;
            // Distance is measured from the target's current position, not from where the bomb
            // landed.
            var fDistance = Vector2.Distance(monster.transform.localPosition, m_targetMon.transform.localPosition);
            if (false == monster.is_dead() && false == monster.m_isUnAttackable && fRange > fDistance)
            {
                // The damage scale falls linearly with distance: range 100 and distance 25 give
                // 0.75. Monsters at or beyond the range are skipped.
                m_parent.calc_damage(ref func, monster, false, m_skill.growth, (fRange - fDistance) / fRange,
                    m_skill.isCritical, eTowerType.eTYPE_MAGIC, gameObject);
            }
        }

        release(0.125f + duration);
    }

    private void cb_finalize_fall()
    {
        m_isStoped = true;
        if (m_effect)
            m_effect.SetActive(false);

        var duration = 0.0f;
        if (m_spine)
        {
            var ani = m_spine.skeletonDataAsset.GetSkeletonData(true).FindAnimation(m_bullet + "_end");
            if (ani != null)
            {
                m_spine.state.SetAnimation(0, m_bullet + "_end", false);
                duration = ani.duration;
            }
        }

        // A "wood" fall adds 100 gold and deals no damage.
        if (m_bullet == "wood")
        {
            KgGameLogic.instance().update_gold(KgGameLogic.instance().get_game_gold() + 100);
            release(0.25f + duration);
            return;
        }

        if (!m_skill.funcs.ContainsKey(m_bullet))
        {
            release(0.25f + duration);
            return;
        }

        //함수 파라미터 
        var func = m_skill.funcs[m_bullet];

        //범위공격  
        var fRange = 100.0f;
        if (func.param.ContainsKey("radius") && m_parent != null)
        {
            var nLevel = func.param["radius"].Length - 1;
            if (nLevel > m_parent.m_nLevel)
                nLevel = (int)m_parent.m_nLevel;
            fRange = float.Parse(func.param["radius"][nLevel], CultureInfo.InvariantCulture);
        }

        // Area damage follows the same radius and falloff rules as cb_finalize_bomb.
        for (var i = 0; i < MonProc.s_listMonster.Count; ++i)
        {
            var monster = MonProc.s_listMonster[i];
            if (monster == null)
                continue;
            var fDistance = Vector2.Distance(monster.transform.localPosition, m_targetMon.transform.localPosition);
            if (false == monster.is_dead() && false == monster.m_isUnAttackable && fRange > fDistance)
            {
                m_parent.calc_damage(ref func, monster, false, m_skill.growth, (fRange - fDistance) / fRange,
                    m_skill.isCritical, eTowerType.eTYPE_MAGIC, gameObject);
            }
        }

        release(0.125f + duration);
    }

    private void cb_beam_damage(float _fDamage)
    {
        if (m_isStoped)
            return;
        // Tick damage goes straight to the target with a null source; calc_damage and its falloff
        // are used only for the explosion.
        m_targetMon.damage(null, _fDamage);

        if (m_isExplosion && m_targetMon.is_dead())
        {
            // Without a function entry for the skill's bullet, the method returns here, so no
            // explosion effect is shown for that tick either.
            if (!m_skill.funcs.ContainsKey(m_skill.bullet))
                return;
            //함수 파라미터 
            var func = m_skill.funcs[m_skill.bullet];

            //범위공격  
            var fRange = 100.0f;
            if (func.param.ContainsKey("radius") && m_parent != null)
            {
                var nLevel = func.param["radius"].Length - 1;
                if (nLevel > m_parent.m_nLevel)
                    nLevel = (int)m_parent.m_nLevel;
                fRange = float.Parse(func.param["radius"][nLevel], CultureInfo.InvariantCulture);
            }

            for (var i = 0; i < MonProc.s_listMonster.Count; ++i)
            {
                var monster = MonProc.s_listMonster[i];
                if (monster == null)
                    continue;
                var fDistance = Vector2.Distance(monster.transform.localPosition, m_targetMon.transform.localPosition);
                if (false == monster.is_dead() && false == monster.m_isUnAttackable && fRange > fDistance)
                {
                    m_parent.calc_damage(ref func, monster, false, m_skill.growth, (fRange - fDistance) / fRange,
                        m_skill.isCritical, eTowerType.eTYPE_MAGIC, gameObject);
                }
            }
        }

        // The explosion effect plays on every tick that gets this far, not only on kills, and
        // returns to the pool after 2 s.
        var fx = PrefabPool.instance().pop_unit("Magic_Explosion");
        fx.transform.localPosition = m_targetMon.transform.localPosition;
        fx.SetActive(true);
        PrefabPool.instance().return_to_pool("Magic_Explosion", fx, 2.0f);
    }


    /// <summary>
    /// Faces the sprite along the step from m_oldPos to the current position, then stores the
    /// current position for the next call.
    /// </summary>
    private void update_dir()
    {
        var vDir = m_oldPos - transform.localPosition;
        var angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(0, 0, angle + 180f);
        m_oldPos = transform.localPosition;
    }
}
