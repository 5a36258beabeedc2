/*
 * Spawns pooled projectiles for the agent that owns this launcher. fire and fire_pos store the
 * target, skill, destination point and position index in shared fields. They then start a
 * coroutine by name: "co_fire_" or "co_fire_pos_" followed by the skill's launcher string, so that
 * string must match a private coroutine name exactly. Each coroutine first yields on
 * KgGameLogic.co_wait_for_time(0), then pops a bullet prefab from PrefabPool, sets its owner to
 * the parent agent and hands it the stored skill plus a target agent or point. A later fire call
 * overwrites the shared fields, so only coroutines that copy them before yielding keep their own
 * aim.
 */
using UnityEngine;
using System.Collections;

public class Launcher : MonoBehaviour
{
    public GameObject m_pathDummy;

    [HideInInspector]
    public KgUnit m_bullet = null;

    /// <summary>
    /// Resolved once in Awake and written into every spawned bullet's m_parent.
    /// </summary>
    private Agent m_parent;
    /// <summary>
    /// Set through init; it picks the magic ball prefab, turns on beam explosion at grade 5 and
    /// selects the falling-object table at grade 4.
    /// </summary>
    private int m_grade;
    private float m_fDamage;
    private Agent m_target;
    private _AgentSkill m_skill;
    private Vector3 m_posTo;
    private int m_posIndex;

    void Awake()
    {
        // The Launcher has to sit exactly two levels below the Agent's transform for this lookup
        // to find it.
        m_parent = this.transform.parent.parent.GetComponent<Agent>();
    }

    public void init(int _level)
    {
        m_grade = _level;
    }

    public virtual void fire(Agent _target, ref _AgentSkill _skill, Vector3 _vTo, int _posIndex = 0)
    {
        // A null target returns before anything is stored, so the fields keep the previous shot's
        // values.
        if (null == _target)
            return;
        m_target = _target;
        m_skill = _skill;
        m_posTo = _vTo;
        m_posIndex = _posIndex;

        if (m_skill.launcher != null)
        {
            // For example, launcher "archer" starts co_fire_archer.
            StartCoroutine("co_fire_" + m_skill.launcher);
        }
    }

    public virtual void fire_pos(Agent _target, ref _AgentSkill _skill, Vector3 _vTo, int _posIndex = 0)
    {
        if (null == _target)
            return;
        m_target = _target;
        m_skill = _skill;
        m_posTo = _vTo;
        m_posIndex = _posIndex;

        if (m_skill.launcher != null)
        {
            // For example, launcher "cannon" starts co_fire_pos_cannon, which aims at the stored
            // point m_posTo instead of the target agent.
            StartCoroutine("co_fire_pos_" + m_skill.launcher);
        }
    }

    private IEnumerator co_fire_archer()
    {
        // The target and point are copied before the yield, so a fire call made during the wait
        // cannot change this arrow's aim.
        Agent currentTargetFly = m_target;

        Vector3 posTo = m_posTo;

        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var bltArrow = PrefabPool.instance().pop_unit("blt_arrow_1", "prefab", "/Bullet/").GetComponent<BltArrow>();
        bltArrow.m_parent = m_parent;

        // The owner has to be an ArcherTower here, because m_posOver is read from it to find the
        // point above the tower.
        var tower = m_parent as ArcherTower;
        var overPos = tower.transform.localPosition + tower.m_posOver.localPosition;

        var targetPos = currentTargetFly.transform.localPosition - overPos;

        // 윗방향
        var up = 0.75f * targetPos.x;
        var down = -0.75f * targetPos.x;
        // Both tests pass only when y > 0.75·|x|, meaning the target is mostly above the tower.
        // Target at (100, 80): up is 75, and 80 > 75, so the over-tower start is used. At (100,
        // 70) the arrow starts from the tower.
        if ((targetPos.y > up) && (targetPos.y > down))
        {
            // Example: a tower at local y 100 passes 478 - 100 = 378.
            bltArrow.set_start_tower_over(478 - (int)m_parent.transform.localPosition.y);
        }
        else
        {
            bltArrow.set_start_tower(0);
        }

        bltArrow.fire(ref m_skill, currentTargetFly, KgGameLogic.instance().local_position(this.transform.position), posTo, false);
    }

    /// <summary>
    /// Works the same way as co_fire_archer, including the upward test, but uses prefab
    /// blt_arrow_5.
    /// </summary>
    private IEnumerator co_fire_poision_shot()
    {
        Agent currentTargetFly = m_target;

        Vector3 posTo = m_posTo;

        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var bltArrow = PrefabPool.instance().pop_unit("blt_arrow_5", "prefab", "/Bullet/").GetComponent<BltArrow>();
        bltArrow.m_parent = m_parent;

        var tower = m_parent as ArcherTower;
        var overPos = tower.transform.localPosition + tower.m_posOver.localPosition;

        var targetPos = currentTargetFly.transform.localPosition - overPos;

        // 윗방향
        var up = 0.75f * targetPos.x;
        var down = -0.75f * targetPos.x;
        if ((targetPos.y > up) && (targetPos.y > down))
        {
            bltArrow.set_start_tower_over(478 - (int)m_parent.transform.localPosition.y);
        }
        else
        {
            bltArrow.set_start_tower(0);
        }

        bltArrow.fire(ref m_skill, currentTargetFly, KgGameLogic.instance().local_position(this.transform.position), posTo, false);
    }

    private IEnumerator co_fire_gun_shot()
    {
        Agent currentTargetFly = m_target;
        Vector3 posTo = m_posTo;

        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var bltArrow = PrefabPool.instance().pop_unit("blt_arrow_4", "prefab", "/Bullet/").GetComponent<BltBullet>();
        bltArrow.m_parent = m_parent;
        // Gun shots skip the upward test and always use the plain tower start.
        bltArrow.set_start_tower(0);

        bltArrow.fire_gun_shot(ref m_skill, currentTargetFly, KgGameLogic.instance().local_position(this.transform.position), posTo);
    }

    private IEnumerator co_fire_big_shot()
    {
        Agent currentTargetFly = m_target;
        Vector3 posTo = m_posTo;

        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var bltArrow = PrefabPool.instance().pop_unit("blt_arrow_6", "prefab", "/Bullet/").GetComponent<BltBullet>();
        bltArrow.m_parent = m_parent;
        bltArrow.set_start_tower(0);

        bltArrow.fire_big_shot(ref m_skill, currentTargetFly, KgGameLogic.instance().local_position(this.transform.position), posTo);
    }

    /// <summary>
    /// Unlike the arrow coroutines, this one reads m_target and m_posIndex after the yield, so it
    /// uses whatever the fields hold when it resumes.
    /// </summary>
    IEnumerator co_fire_cannon()
    {
        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var pos = KgGameLogic.instance().local_position(this.transform.position);

        var bomb = PrefabPool.instance().pop_unit("blt_bomb_1", "prefab", "/Bullet/").GetComponent<BltBomb>();
        bomb.m_parent = m_parent;
        bomb.fire(ref m_skill, m_grade, m_posIndex, pos, m_target, false, BltBomb.EITEM_BOMB.NONE);
    }

    private IEnumerator co_fire_pos_cannon2()
    {
        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var pos = KgGameLogic.instance().local_position(this.transform.position);

        // Differs from co_fire_pos_cannon only in the prefab blt_bomb_2 and in aiming at m_target
        // rather than m_posTo.
        var bomb = PrefabPool.instance().pop_unit("blt_bomb_2", "prefab", "/Bullet/").GetComponent<BltBomb>();
        bomb.m_parent = m_parent;
        bomb.fire(ref m_skill, m_grade, m_posIndex, pos, m_target, false, BltBomb.EITEM_BOMB.NONE);
    }

    private IEnumerator co_fire_pos_cannon()
    {
        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var pos = KgGameLogic.instance().local_position(this.transform.position);

        var bomb = PrefabPool.instance().pop_unit("blt_bomb_1", "prefab", "/Bullet/").GetComponent<BltBomb>();
        bomb.m_parent = m_parent;
        // Passes the stored point m_posTo, so the bomb flies to a fixed spot instead of following
        // an agent.
        bomb.fire(ref m_skill, m_grade, m_posIndex, pos, m_posTo, false, BltBomb.EITEM_BOMB.NONE);

        yield return null;
    }

    IEnumerator co_fire_homing()
    {
        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        SoundPool.instance().play_sound("tower3_shoot_3");

        var obj = PrefabPool.instance().pop_unit("blt_bomb_3", "prefab", "/Bullet/");
        // The homing missile is placed by world position, while the other shots pass a local
        // position from KgGameLogic.
        obj.transform.position = this.transform.position;
        obj.SetActive(true);

        Bullet bullet = obj.GetComponent<Bullet>();
        if (bullet)
        {
            bullet.init(ref m_skill, m_target);
            bullet.m_parent = m_parent;
        }

        HomingMissile bomb = obj.GetComponent<HomingMissile>();
        // This is handed to HomingMissile.init. When called, it scans MonProc.s_listMonster in
        // order and points both the Bullet and the missile at the first monster that qualifies,
        // returning false when none does.
        CheckDelegate retargeting = delegate ()
        {
            for (int index = 0; index < MonProc.s_listMonster.Count; index++)
            {
                MonProc monster = MonProc.s_listMonster[index];

                if (Agent.is_valid(monster) == false)
                    continue;

                if (monster.m_isUnAttackable)
                    continue;

                // Filter rules: isFly with isGround false allows only flying monsters; isFly with
                // isGround allows any; not isFly allows only non-flying ones.
                if (true == m_skill.mainTarget.isFly)
                {
                    if (false == m_skill.mainTarget.isGround && monster.m_unitInfo.isFlying == false)
                        continue;
                }
                else // isFly == false
                {
                    if (monster.m_unitInfo.isFlying == true)
                        continue;
                }

                bullet.m_target = monster;
                bomb.m_target = monster.m_skeletonUnit.gameObject;
                return true;
            }
            return false;
        };

        // The missile starts on the original target's skeleton object; m_pathDummy is passed along
        // with it.
        bomb.init(m_pathDummy, m_target.m_skeletonUnit.gameObject, retargeting);
    }

    IEnumerator co_fire_cannon_pos(float _lastTime, float _triggerTime)
    {
        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var pos = KgGameLogic.instance().local_position(this.transform.position);

        var bomb = PrefabPool.instance().pop_unit("blt_bomb_1", "prefab", "/Bullet/").GetComponent<BltBomb>();
        bomb.m_parent = m_parent;

        // Leads a moving target by its travel during the bomb's flight. Example: duration 1, game
        // speed 2 and move speed 40 give an offset of 1 / 2 × 40 = 20 units along the target's
        // direction.
        Vector2 vGuess = m_target.get_direction() * (bomb.get_duration() / KgGameLogic.get_game_speed() * m_target.get_move_speed());

        Vector3 vTarget = m_target.transform.localPosition + new Vector3(vGuess.x, vGuess.y, 0);

        // Both timings are set before fire, so the bomb has them when it launches.
        bomb.set_trigger_time(_triggerTime);
        bomb.set_last_time(_lastTime);
        bomb.fire(ref m_skill, m_grade, m_posIndex, pos, vTarget, false, BltBomb.EITEM_BOMB.NONE);
    }

    IEnumerator co_fire_cannon_with_fire(float _lastTime, float _triggerTime)
    {
        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var pos = KgGameLogic.instance().local_position(this.transform.position);

        var bomb = PrefabPool.instance().pop_unit("blt_bomb_1", "prefab", "/Bullet/").GetComponent<BltBomb>();
        bomb.m_parent = m_parent;
        bomb.set_trigger_time(_triggerTime);
        bomb.set_last_time(_lastTime);
        // Same as co_fire_cannon except that this flag is true.
        bomb.fire(ref m_skill, m_grade, m_posIndex, pos, m_target, true, BltBomb.EITEM_BOMB.NONE);
    }

    IEnumerator co_fire_magic_death_ray()
    {
        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var bltBeam = PrefabPool.instance().pop_unit("blt_beam", "prefab", "/Bullet/").GetComponent<BltMagic>();
        bltBeam.m_parent = m_parent;

        // Aims at the target's current position, with no lead.
        var vTarget = m_target.transform.localPosition;

        bltBeam.fire_magic_death_ray(ref m_skill, m_target, KgGameLogic.instance().local_position(this.transform.position), vTarget);
    }


    IEnumerator co_fire_magic_ball()
    {
        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        // The prefab is chosen by grade; for example, grade 2 loads "blt_magic_2".
        var bltMBall = PrefabPool.instance().pop_unit("blt_magic_" + m_grade, "prefab", "/Bullet/").GetComponent<BltMagic>();
        bltMBall.m_parent = m_parent;

        bltMBall.fire_magic_ball(ref m_skill, m_target, KgGameLogic.instance().local_position(this.transform.position));
    }

    IEnumerator co_fire_magic_beam()
    {
        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var currentGo = PrefabPool.instance().pop_unit("blt_magic_3", "prefab", "/Bullet/");
        var bltMBall = currentGo.GetComponent<BltMagic>();
        bltMBall.m_parent = m_parent;

        // The flag is set in both branches, so a reused pooled instance never keeps the value from
        // an earlier shot.
        if (m_grade == 5)
        {
            bltMBall.m_isExplosion = true;
        }
        else
        {
            bltMBall.m_isExplosion = false;
        }

        bltMBall.fire_magic_beam(ref m_skill, m_target, KgGameLogic.instance().local_position(this.transform.position));

        LineProjectileCollision2D line = currentGo.transform.Find("Ray").GetComponent<LineProjectileCollision2D>();
        // The ray child is given the tower's local y as its base line.
        line.m_baseY = m_parent.transform.localPosition.y;

        // Keeps the latest beam or fall bullet reachable through m_bullet.
        m_bullet = bltMBall;
    }

    IEnumerator co_fire_magic_fall()
    {
        yield return StartCoroutine(KgGameLogic.co_wait_for_time(0));

        var currentGo = PrefabPool.instance().pop_unit("blt_magic_4", "prefab", "/Bullet/");
        var bltMBall = currentGo.GetComponent<BltMagic>();
        bltMBall.m_parent = m_parent;

        var ptTo = m_target.transform.localPosition;
        var sr = bltMBall.m_spine.GetComponent<MeshRenderer>();
        // Rounds the target's y to the nearest integer; y 100.4 gives 482 - 100 = 382.
        sr.sortingOrder = 482 - (int)(ptTo.y + 0.5f);
        const float duration = 0.5f;
        // Leads the target by 0.5 s of movement, then shifts the point to its damage position.
        ptTo += m_target.get_direction() * (duration * m_target.get_move_speed());
        ptTo += m_target.get_damage_pos();

        //가상 마우스 포지션
        var ptFrom = ptTo + new Vector3(0, 160);

        string fall = string.Empty;



        if (m_grade == 4)
        {
            string[] percentageName = {"anvil", "ice1", "stone1"};
            int[] percentage = {40, 70, 100};
            // The integer Random.Range excludes 100, so rand is 1–99. Values 1–40 give anvil,
            // 41–70 ice1 and 71–99 stone1. The last entry always matches, so fall is never left
            // empty.
            var rand = Random.Range(1, 100);

            for (var i = 0;i < percentageName.Length; i++)
            {
                if (percentage[i] >= rand)
                {
                    fall = percentageName[i];
                    break;
                }
            }

            // The portal appears at the fall's start point and goes back to the pool after 2.25.
            var eff = PrefabPool.instance().pop_unit("MT4_portal", "prefab", "/Bullet/");
            eff.transform.localPosition = ptFrom;
            eff.SetActive(true);
            PrefabPool.instance().return_to_pool("MT4_portal", eff, 2.25f);
        }
        else // MT6
        {
            // Used for every grade other than 4: 1–40 gives anvil, 41–70 ice2, 71–90 stone2 and
            // 91–99 wood.
            string[] percentageName = { "anvil", "ice2", "stone2", "wood" };
            int[] percentage = { 40, 70, 90, 100 };
            var rand = Random.Range(1, 100);

            for (var i = 0; i < percentageName.Length; i++)
            {
                if (percentage[i] >= rand)
                {
                    fall = percentageName[i];
                    break;
                }
            }

            var eff = PrefabPool.instance().pop_unit("MT6_portal", "prefab", "/Bullet/");
            eff.transform.localPosition = ptFrom;
            eff.SetActive(true);
            PrefabPool.instance().return_to_pool("MT6_portal", eff, 2.25f);
        }

        // The object falls from 160 units above the predicted point down to that point.
        bltMBall.fire_magic_fall(ref m_skill, m_target, ptFrom, ptTo, fall);

        m_bullet = bltMBall;
    }
}
