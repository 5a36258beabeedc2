/*
 * Data structs for targeting, skills, triggers, fighters and item rewards, plus a few methods that
 * derive runtime values from loaded data. _Fighter.add_growth_data turns a fighter's base stat and
 * per-level growth arrays into the stat for one level. _TriggerParam.reset_data picks
 * level-dependent counters. _SubItem and _ItemInfo roll randomised reward lists and recurse into
 * nested reward tables. Since these are structs, assignment copies the fields, while the lists,
 * arrays and dictionaries inside them stay shared between copies.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Describes what a skill aims at; curTarget and curPos hold runtime picks that init() clears.
/// </summary>
public struct _TargetParam
{
    public string id;
    public string[] type;
    public int[] nCount;
    public bool isFly;
    public bool isGround;
    public bool isMove;
    public bool isKeepTarget;
    public bool mySide;
    public float[] fRx;
    public string key;
    public Dictionary<string, string[]> param;

    public List<Agent> curTarget;   //현재 타겟 정보
    public List<Vector3> curPos;    //현재 포지션 정보

    /// <summary>
    /// Resets only the runtime lists and leaves the loaded settings untouched.
    /// </summary>
    public void init()
    {
        curTarget = null;
        curPos = null;
    }
}

/// <summary>
/// One skill's loaded settings, its target and function tables and its level, together with the
/// isCritical runtime flag.
/// </summary>
public struct _AgentSkill
{
    public string id;
    public int index;
    public float fCoolTime; //스킬의 쿨타임
    public int openLevel;
    public int gainExp;
    public string weapon;
    public string element;
    public string[] motion;
    public float[] motionRate;
    public float[] motionDelay;
    public int[] motionSound;
    public int[] rate;
    public int noRateSkill;
    public string criEffect;
    public string execFunc;
    public string launcher;
    public string bullet;
    public float fRange;
    public float fExecuteDelay;
    public int skillForNoTarget;
    public bool isPassive;
    public bool isPool;
    public _TargetParam mainTarget;
    public Dictionary<string, _TargetParam> targets;
    public Dictionary<string, _FuncParam> funcs;
    public Dictionary<string, float[]> growth;
    public int price;
    public int maxLevel;
    public int level;

    public bool isCritical;

    /// <summary>
    /// Clears per-use state. mainTarget is a field, so its init() resets the stored value in place
    /// rather than a copy.
    /// </summary>
    public void init()
    {
        isCritical = false;
        mainTarget.init();
    }
}

/// <summary>
/// Trigger settings with per-level arrays fCount and fCoolTime, plus runtime counters that
/// reset_data refills.
/// </summary>
public struct _TriggerParam
{
    public string id;
    public int index;
    public string type;
    public string op;
    public string[] value;
    public float[] fCount;
    public float fDelay;
    public float fDuration;
    public float[] fCoolTime;
    public int openLevel;
    public int nSkill;
    public bool isLoop;
    public bool isIdle;
    public string execute;
    public Dictionary<string, string> param;

    public int pooIndex;
    public float fRemainCount; //현재 반복카운트
    public float fCurDelay; //현재 딜레이
    public float fCurCoolTime; //현재 남은 쿨타임

    /// <summary>
    /// Reloads the repeat count and cooldown for a level and falls back to the last array entry
    /// once the level runs past the end. With fCount of length 3, _level 5 uses index 2 and _level
    /// 1 uses index 1. fCurDelay is not changed here.
    /// </summary>
    public void reset_data(int _level)
    {
        int cnt = fCount.Length - 1;
        if (cnt > _level)
        {
            cnt = _level;
        }
        fRemainCount = fCount[cnt];

        cnt = fCoolTime.Length - 1;
        if (cnt > _level)
        {
            cnt = _level;
        }
        fCurCoolTime = fCoolTime[cnt];
    }
}

/// <summary>
/// Fighter definition as built by FighterInfoLoader.load: base stat, growth arrays keyed by stat
/// name and indexed by growth level, and life and reward values.
/// </summary>
public struct _Fighter
{
    public string id;
    public string name;
    public _UnitInfo info;
    public _UnitStat stat;
    public Dictionary<string, float[]> growth;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt nLife;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt nRewardGold;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt nRewardMod;
    public int maxOpponent;
    public bool isCollected;
    public bool isOpen;

    /// <summary>
    /// Builds curStat for one growth level. For each stat that has a growth entry, it adds
    /// growth[key][_growthLevel] to every element, so _growthLevel must be inside each array that
    /// is present. hp, ap, ap_max, dp, map, map_max and mdp are then multiplied by _rate, even when
    /// they have no growth entry. speed, range, heal, accuracy, critical and cri_rate are only
    /// added to.
    /// </summary>
    public void add_growth_data(ref _UnitStat curStat, int _growthLevel, float _rate = 1.0f)
    {
        // 레벨이 곱해진 무한모드 스텟때문에 각각의 스텟에 레벨 * 성장스텟 으로 하면 안됨(기본스텟을 복사)
        curStat = Helper.DeepCopy(stat);

        // hp is scaled but has no floor: base 100 with growth 20 and rate 0.5 gives 60.
        if (growth.ContainsKey("hp"))
        {
            for (int i = 0; i < curStat.fHp.Length; ++i)
            {
                curStat.fHp[i] += growth["hp"][_growthLevel];
                curStat.fHp[i] *= _rate;
            }
        }
        else if (_rate != 1)
        {
            for (int i = 0; i < curStat.fHp.Length; ++i)
            {
                curStat.fHp[i] *= _rate;
            }
        }
        if (growth.ContainsKey("speed"))
        {
            for (int i = 0; i < curStat.fSpeed.Length; ++i)
            {
                curStat.fSpeed[i] += growth["speed"][_growthLevel];
            }
        }
        if (growth.ContainsKey("range"))
        {
            for (int i = 0; i < curStat.fMoveRange.Length; ++i)
            {
                curStat.fMoveRange[i] += growth["range"][_growthLevel];
            }
        }
        if (growth.ContainsKey("heal"))
        {
            for (int i = 0; i < curStat.fHeal.Length; ++i)
            {
                curStat.fHeal[i] += growth["heal"][_growthLevel];
            }
        }
        
        if (growth.ContainsKey("ap"))
        {
            for (int i = 0; i < curStat.fAp.Length; ++i)
            {
                curStat.fAp[i] += growth["ap"][_growthLevel];
                curStat.fAp[i] *= _rate;
                // A base value of at least 1 is never scaled below 1: base 3 with growth 0.5 and
                // rate 0.2 gives 0.7, which is raised to 1.
                if(stat.fAp[i] >= 1 && curStat.fAp[i] < 1)
                {
                    curStat.fAp[i] = 1;
                }
            }
        }
        else if (_rate != 1)
        {
            for (int i = 0; i < curStat.fAp.Length; ++i)
            {
                curStat.fAp[i] *= _rate;
            }
        }
        if (growth.ContainsKey("ap_max"))
        {
            for (int i = 0; i < curStat.fApMax.Length; ++i)
            {
                curStat.fApMax[i] += growth["ap_max"][_growthLevel];
                curStat.fApMax[i] *= _rate;
                if (stat.fApMax[i] >= 1 && curStat.fApMax[i] < 1)
                {
                    curStat.fApMax[i] = 1;
                }
            }
        }
        else if (_rate != 1 && curStat.fApMax != null)
        {
            // ap_max and map_max can be null on the base stat, so only their no-growth scaling
            // paths check for null first.
            for (int i = 0; i < curStat.fApMax.Length; ++i)
            {
                curStat.fApMax[i] *= _rate;
            }
        }

        if (growth.ContainsKey("dp"))
        {
            for (int i = 0; i < curStat.fDp.Length; ++i)
            {
                curStat.fDp[i] += growth["dp"][_growthLevel];
                curStat.fDp[i] *= _rate;
                if (stat.fDp[i] >= 1 && curStat.fDp[i] < 1)
                {
                    curStat.fDp[i] = 1;
                }
            }
        }
        else if (_rate != 1)
        {
            for (int i = 0; i < curStat.fDp.Length; ++i)
            {
                curStat.fDp[i] *= _rate;
            }
        }
        if (growth.ContainsKey("map"))
        {
            for (int i = 0; i < curStat.fMap.Length; ++i)
            {
                curStat.fMap[i] += growth["map"][_growthLevel];
                curStat.fMap[i] *= _rate;
                if (stat.fMap[i] >= 1 && curStat.fMap[i] < 1)
                {
                    curStat.fMap[i] = 1;
                }
            }
        }
        else if (_rate != 1)
        {
            for (int i = 0; i < curStat.fMap.Length; ++i)
            {
                curStat.fMap[i] *= _rate;
            }
        }
        if (growth.ContainsKey("map_max"))
        {
            for (int i = 0; i < curStat.fMapMax.Length; ++i)
            {
                curStat.fMapMax[i] += growth["map_max"][_growthLevel];
                curStat.fMapMax[i] *= _rate;
                if (stat.fMapMax[i] >= 1 && curStat.fMapMax[i] < 1)
                {
                    curStat.fMapMax[i] = 1;
                }
            }
        }
        else if (_rate != 1 && curStat.fMapMax != null)
        {
            for (int i = 0; i < curStat.fMapMax.Length; ++i)
            {
                curStat.fMapMax[i] *= _rate;
            }
        }

        if (growth.ContainsKey("mdp"))
        {
            for (int i = 0; i < curStat.fMdp.Length; ++i)
            {
                curStat.fMdp[i] += growth["mdp"][_growthLevel];
                curStat.fMdp[i] *= _rate;
                if (stat.fMdp[i] >= 1 && curStat.fMdp[i] < 1)
                {
                    curStat.fMdp[i] = 1;
                }
            }
        }
        else if (_rate != 1)
        {
            for (int i = 0; i < curStat.fMdp.Length; ++i)
            {
                curStat.fMdp[i] *= _rate;
            }
        }
        if (growth.ContainsKey("accuracy"))
        {
            for (int i = 0; i < curStat.fAccuracy.Length; ++i)
            {
                curStat.fAccuracy[i] += growth["accuracy"][_growthLevel];
            }
        }
        // Adds to every critical multiplier entry; load sets the array to {2.0} when the unit data
        // left it empty.
        if (growth.ContainsKey("critical"))
        {
            for (int i = 0; i < curStat.fCritical.Length; ++i)
            {
                curStat.fCritical[i] += growth["critical"][_growthLevel];
            }
        }
        // cri_rate growth was multiplied by 100 at load, so it is added here on that scale.
        if (growth.ContainsKey("cri_rate"))
        {
            for (int i = 0; i < curStat.fCriticalRate.Length; ++i)
            {
                curStat.fCriticalRate[i] += growth["cri_rate"][_growthLevel];
            }
        }
       
    }
}

/// <summary>
/// One entry of a reward table. It is either a fixed item with a count-to-max amount, or, when
/// subItem is non-empty, a nested table whose rolled rewards are multiplied by that amount.
/// </summary>
public struct _SubItem
{
    public int id;
    public string type;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt count;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt max;
    public float percent;
    public List<_SubItem> subItem;

    /// <summary>
    /// One roll from 0 to 99 serves the whole table. Entries under 100 percent form cumulative
    /// bands, and only the first band whose running total exceeds the roll is granted; entries at
    /// 100 or more are always granted. With 30, 50 and 100, a roll of 40 skips the first (30),
    /// takes the second (80) and adds the third. If the bands sum to no more than the roll, none of
    /// them is granted.
    /// </summary>
    public List<ItemUserData> get_reward()
    {
        List<ItemUserData> rewards = new List<ItemUserData>();
        float fPer = UnityEngine.Random.Range(0.0f, 99.0f);
        float fCur = 0;
        bool isGetData = false;
        for (int i = 0; i < subItem.Count; ++i)
        {
            _SubItem item = subItem[i];
            if (item.percent < 100.0f)
            {
                if (isGetData)
                {
                    continue;
                }
                fCur += item.percent;
                if (fPer < fCur)
                {
                    isGetData = true;
                    set_reward(ref rewards, item);
                }
            }
            else
            {
                set_reward(ref rewards, item);
            }
        }
        return rewards;
    }

    /// <summary>
    /// Unity's integer Random.Range excludes its upper bound, so count 2 with max 5 yields 2, 3 or
    /// 4; a max at or below count keeps count.
    /// </summary>
    void set_reward(ref List<ItemUserData> _rewards, _SubItem item)
    {
        int nCount = item.count;
        if (item.max > nCount)
        {
            nCount = UnityEngine.Random.Range(nCount, item.max);
        }

        // Nested table: each of its rolled rewards is multiplied by this entry's amount, so a
        // nested 3 with nCount 2 becomes 6, and no reward for item.id itself is added.
        if (item.subItem != null && item.subItem.Count > 0)
        {
            List<ItemUserData> rewards = item.get_reward();
            for (int j = 0; j < rewards.Count; ++j)
            {
                ItemUserData _data = rewards[j];
                _data.cnt = _data.cnt * nCount;
                _rewards.Add(_data);
            }
            return;
        }
		_rewards.Add(new ItemUserData(item.id, item.type, nCount, 0));
    }
}

/// <summary>
/// Item definition; a subItem list makes it a reward container whose contents get_reward rolls.
/// </summary>
public struct _ItemInfo
{
    public int id;
    public string type;
    public string strName;
    public string strPicFile;
    public bool isOpen;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt nPrice;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt nSale;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat fValue;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat fValue2;
    public int grade;
    public Dictionary<string, string> dicStat;
    public List<_SubItem> subItem;
    public List<_ItemLevel> levels;
    public _ItemUpgradeInfo upgradeInfo;

    /// <summary>
    /// Same roll as _SubItem.get_reward over this item's table, except that an item with no subItem
    /// list returns null instead of an empty list.
    /// </summary>
    public List<ItemUserData> get_reward()
    {
        if (subItem == null)
        {
            return null;
        }

        List<ItemUserData> rewards = new List<ItemUserData>();
        float fPer = UnityEngine.Random.Range(0.0f, 99.0f);
        float fCur = 0;
        bool isGetData = false;
        for (int i = 0; i < subItem.Count; ++i)
        {
            _SubItem item = subItem[i];
            if (item.percent < 100.0f)
            {
                if (isGetData)
                {
                    continue;
                }
                fCur += item.percent;
                if (fPer < fCur)
                {
                    isGetData = true;
                    set_reward(ref rewards, item);
                }
            }
            else
            {
                set_reward(ref rewards, item);
            }
        }
        return rewards;
    }

    /// <summary>
    /// Mirrors the _SubItem logic, but nested tables are rolled through _SubItem.get_reward, so
    /// deeper levels recurse there.
    /// </summary>
    public void set_reward(ref List<ItemUserData> _rewards, _SubItem item)
    {
        int nCount = item.count;
        if (item.max > nCount)
        {
            nCount = UnityEngine.Random.Range(nCount, item.max);
        }

        if (item.subItem != null && item.subItem.Count > 0)
        {
            List<ItemUserData> rewards = item.get_reward();
            for (int j = 0; j < rewards.Count; ++j)
            {
                ItemUserData _data = rewards[j];
                _data.cnt = _data.cnt * nCount;
                _rewards.Add(_data);
            }
            return;
        }
        _rewards.Add(new ItemUserData(item.id, item.type, nCount, 0));
    }
}
