/*
 * Holds a player's items, units, upgrades and cleared stages in memory, and marks which area
 * changed through boolean dirty flags. Items and units sit in lists keyed by a type string, while
 * upgrades sit in one flat list searched by both id and type. Incoming items go through
 * add_item(ItemUserData). That method sends currency to Globals counters and unit types to
 * add_unit, and stores everything else in m_itemUserData, merging stacks unless the item is
 * unique. Item changes set m_dirty1, unit changes set m_dirty5 and upgrade changes set m_dirty6.
 * Some first acquisitions also write PlayerPrefs tutorial keys.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.Storage;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable] 
public class UserData
{
    /// <summary>
    /// Set by every item entry that is added, changed or removed here; nothing in this class resets
    /// it.
    /// </summary>
    public bool m_dirty1 = false;
    public bool m_dirty2 = false;
    public bool m_dirty3 = false;
    public bool m_dirty4 = false;
    /// <summary>
    /// Set by every unit change, including the HonPiece unlock in add_item and add_unit calls that
    /// find an existing unit and change nothing.
    /// </summary>
    public bool m_dirty5 = false;
    /// <summary>
    /// Set only by add_upgrade_user_data.
    /// </summary>
    public bool m_dirty6 = false;

    /// <summary>
    /// Within one type list, non-unique items keep one entry per id, while unique items may repeat
    /// an id.
    /// </summary>
    public Dictionary<string, List<ItemUserData>> m_itemUserData = new Dictionary<string, List<ItemUserData>>();
    /// <summary>
    /// A single flat list, so every lookup scans all entries and compares both id and type.
    /// </summary>
    public List<UpgradeUserData> m_upgrades = new List<UpgradeUserData>();        
    
    /// <summary>
    /// The add methods here append a unit only when its id is not already present under that type.
    /// </summary>
    public Dictionary<string, List<UnitUserData>> m_units = new Dictionary<string, List<UnitUserData>>();

    public List<_DataIC> m_listClearedStage = new List<_DataIC>();

    public Dictionary<string, ObscuredString> m_seure = new Dictionary<string, ObscuredString>();
    public Dictionary<string, ObscuredString> m_coupon = new Dictionary<string, ObscuredString>();

    /// <summary>
    /// Field initializers create only empty collections; the InGame and Food lists exist only after
    /// clear runs or an item of that type is added.
    /// </summary>
    public UserData()
    {
    }

    /// <summary>
    /// Empties items, upgrades and units, then creates empty InGame and Food lists. The
    /// cleared-stage list, m_seure and m_coupon keep their contents, and no dirty flag is set.
    /// </summary>
    public virtual void clear()
    {
        m_itemUserData.Clear();
        m_itemUserData["InGame"] = new List<ItemUserData>();
        m_itemUserData["Food"] = new List<ItemUserData>();

        m_upgrades.Clear();
        m_units.Clear();
    }

    public void add_item(List<ItemUserData> _items)
    {
        if (_items == null) return;
        for (int i = 0; i < _items.Count; i++)
        {
            ItemUserData temp = Helper.DeepCopy<ItemUserData>(_items[i]);
            add_item(temp);
        }
    }

    /// <summary>
    /// Scales each stack by _rate before adding it, and passes stacks of one through unchanged.
    /// Example: cnt 5 at rate 1.5 gives (int)7.5 = 7, while cnt 3 at rate 0.2 truncates to 0 and
    /// still goes through add_item.
    /// </summary>
    public void add_item(List<ItemUserData> _items ,float _rate)
    {
        if (_items == null) return;
        for (int i = 0; i < _items.Count; i++)
        {
            ItemUserData temp = Helper.DeepCopy<ItemUserData>(_items[i]);
            if (temp.cnt > 1)
            {
                temp.cnt = (int)(temp.cnt * _rate);
                m_dirty1 = true;
            }
            
            add_item(temp);
        }
    }

    public void add_item(_ItemInfo _Item, int _count)
    {
        // Builds an ItemUserData with unique 0 from the info's id and type, so it takes the normal
        // dispatch and merge path.
        add_item(new ItemUserData(_Item.id, _Item.type, _count, 0));
    }

    /// <summary>
    /// Routes by type. Hero, Pet, Hon and Mercenary become units through add_unit, and HonPiece may
    /// unlock its Hon first. Every other type, plus any leftover HonPieces, is stored as an item.
    /// </summary>
    public void add_item(ItemUserData _item)
    {
        if (_item == null) return;

        // Currency is credited straight to Globals, so Money and Cash never appear in
        // m_itemUserData and set no dirty flag here.
        if (_item.type == "Money")
        {
            Globals.instance().curGold += _item.cnt;
            return;
        }
        else if (_item.type == "Cash")
        {
            Globals.instance().curGems += _item.cnt;
            return;
        }
        else if (_item.type == "Hero")
        {
            // The first hero ever records its id and raises two tutorial keys, and PlayerPrefs is
            // saved at once.
            if(PlayerPrefs.GetInt("tuto_get_hero") == 0)
            {
                PlayerPrefs.SetInt("tuto_get_hero", 1);
                PlayerPrefs.SetInt("tuto_get_hero_id", _item.id);
                PlayerPrefs.SetInt("tuto_change_hero", 1);
                PlayerPrefs.Save();
            }

            add_unit(_item);
            Globals.instance().on_add_hero();
            return;
        }
        else if(_item.type == "Pet")
        {
            add_unit(_item);
            return;
        }
        else if(_item.type == "Hon")
        {
            add_unit(_item);
            return;
        }
        else if(_item.type == "HonPiece")
        {
            // Only the first HonPiece ever sets this tutorial key.
            if (PlayerPrefs.GetInt("tuto_get_hon") == 0)
            {
                PlayerPrefs.SetInt("tuto_get_hon", 1);
                PlayerPrefs.Save();
            }

            // Looks up the "Hon" unit with the piece's id through DataManager; the result is used
            // without a null check.
            UnitUserData userData = DataManager.instance().get_unit_user_data(_item.id, "Hon", true);
            //최초에 홀드석을 획득해도 캐릭터 언락이 안되는 경우 해결
            if (userData.gLv == 0 && _item.cnt >= 1)
            {
                userData.gLv = 1;
                _item.cnt -= 1;
                Globals.instance().on_add_hon();
                m_dirty5 = true;
            }

            if (_item.cnt < 1) return;
        }
        else if (_item.type == "Mercenary")
        {
            // The first mercenary raises two tutorial keys; add_unit then lifts an existing
            // mercenary still at gLv 0 to 1.
            if (PlayerPrefs.GetInt("tuto_get_mercenary") == 0)
            {
                PlayerPrefs.SetInt("tuto_get_mercenary", 1);
                PlayerPrefs.SetInt("tuto_change_mercenary", 1);
                PlayerPrefs.Save();
            }

            add_unit(_item);
            Globals.instance().on_add_mercenary();
            return;
        }

        // Non-unique items merge into the first entry with the same id and type. Unique items skip
        // this step and always get a new entry.
        if(_item.unique == 0)
        {
            ItemUserData temp = find_item(_item);
            if (temp != null)
            {                
                temp.cnt += _item.cnt;
                m_dirty1 = true;
                return;
            }           
        }

        // This key is set only when a new InGame entry is created, because merges return above.
        if (_item.type == "InGame" && PlayerPrefs.GetInt("tuto_get_item") == 0)
        {
            PlayerPrefs.SetInt("tuto_get_item_id", _item.id);
            PlayerPrefs.SetInt("tuto_get_item", 1);
            PlayerPrefs.Save();
        }

        if (!m_itemUserData.ContainsKey(_item.type)) m_itemUserData[_item.type] = new List<ItemUserData>();
        // The list receives the object DeepCopy returns for _item.
        m_itemUserData[_item.type].Add(Helper.DeepCopy<ItemUserData>(_item));
        m_dirty1 = true;		// 아이템 유저 데이터.	
    }

    /// <summary>
    /// Follows the same merge rule as add_item(ItemUserData) but has no type dispatch. Money, Cash
    /// or unit types passed here are stored as ordinary items, and no tutorial key is touched.
    /// </summary>
    public void add_item(int _id, string _type, int _count, int _unique=0)
    {
        if(_unique == 0)
        {
            ItemUserData temp = find_item(_id, _type);
            if(temp != null)
            {
                temp.cnt += _count;
                m_dirty1 = true;
                return;
            }            
        }
        
        if (!m_itemUserData.ContainsKey(_type)) m_itemUserData[_type] = new List<ItemUserData>();
        m_itemUserData[_type].Add(new ItemUserData(_id, _type, _count, _unique));
        m_dirty1 = true;		// 아이템 유저 데이터.	
    }

    /// <summary>
    /// Matches on type and id only and returns the first hit, so among unique items sharing an id
    /// only the earliest is found.
    /// </summary>
    public ItemUserData find_item(ItemUserData _item)
    {
        if (m_itemUserData.ContainsKey(_item.type))
        {
            List<ItemUserData> temp = m_itemUserData[_item.type];
            for (int i = 0; i < temp.Count; i++)
            {
                if (temp[i].id == _item.id)
                {
                    return temp[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// With _add true, a missing entry is created with count 0 and unique 0, along with its type
    /// list if needed, and m_dirty1 is set. get_item_user_data repeats this logic.
    /// </summary>
    public ItemUserData find_item(int _id, string _type, bool _add=false)
    {

        if (m_itemUserData.ContainsKey(_type))
        {
            List<ItemUserData> temp = m_itemUserData[_type];
            for (int i = 0; i < temp.Count; i++)
            {
                if (temp[i].id == _id)
                {
                    return temp[i];
                }
            }


            if (_add)
            {
                temp.Add(new ItemUserData(_id, _type, 0, 0));
                m_dirty1 = true;
                return temp[temp.Count - 1];
            }
        }
        else
        {
            if(_add)
            {
                List<ItemUserData> temp = new List<ItemUserData>();
                temp.Add(new ItemUserData(_id, _type, 0, 0));
                m_dirty1 = true;
                m_itemUserData[_type] = temp;
                return temp[temp.Count - 1];
            }
        }

        return null;
    }

    /// <summary>
    /// List.Remove drops the first element that Equals matches. m_dirty1 is set even when the type
    /// list is absent or nothing matched.
    /// </summary>
    public void delete_item(ItemUserData _item)
    {
        if (m_itemUserData.ContainsKey(_item.type))
        {
            m_itemUserData[_item.type].Remove(_item);
        }
        m_dirty1 = true;
    }

    /// <summary>
    /// Subtracts _count from the entry found by id and type, clamps at zero and leaves the entry in
    /// the list. Example: removing 5 from 2 held gives 0. It also returns 0 when no entry exists,
    /// so callers cannot tell the two cases apart.
    /// </summary>
    public int delete_item(ItemUserData _item, int _count)
    {
        
        ItemUserData temp = find_item(_item);
        if (temp == null) return 0;

        temp.cnt -= _count;
        if (temp.cnt == 0)
        {
        }
        else if(temp.cnt < 0)
        {
            temp.cnt = 0;
        }

        m_dirty1 = true;

        return temp.cnt;
    }
    /// <summary>
    /// Resolves the entry first; the overload it calls looks it up again by the same type and id
    /// and reaches the same entry.
    /// </summary>
    public int delete_item(int _id, string _type,int _count)
    {       
        ItemUserData temp = find_item(_id, _type);
        if (temp == null) return 0;

        return delete_item(temp, _count);
    }

    public int get_item_list_count(string _type)
    {
        if (m_itemUserData.ContainsKey(_type))
        {
            return m_itemUserData[_type].Count;
        }

        return 0;
    }

    public int get_item_count(int _id, string _type)
    {
        ItemUserData temp = find_item(_id, _type);
        if (temp == null) return 0;

        return temp.cnt;
    }

    /// <summary>
    /// Returns null when the type is absent or _index is at or past the end of the list.
    /// </summary>
    public ItemUserData get_item_by_index(string _type, int _index)
    {
        if(m_itemUserData.ContainsKey(_type) && m_itemUserData[_type].Count > _index)
        {
            return m_itemUserData[_type][_index];
        }
        return null;
    }

    /// <summary>
    /// Unlike delete_item, entries that reach zero are removed from the Food list. Example: 3 held
    /// and 5 requested leaves -2, which is logged before the entry is removed. Entries are matched
    /// by id alone, and nothing happens when no Food list exists.
    /// </summary>
    public void delete_food(List<ItemUserData> _list)
    {
        if(m_itemUserData.ContainsKey("Food"))
        {
            for (int i = _list.Count-1; i >= 0; i--)
            {
                var temp = m_itemUserData["Food"].Find(x => x.id == _list[i].id);
                temp.cnt -= _list[i].cnt;
                if (temp.cnt <= 0)
                {
                    if(temp.cnt < 0)
                    {
                        Debug.Log("Not Match Item Count!");
                    }
                    m_itemUserData["Food"].Remove(temp);
                }
            }
            m_dirty1 = true;            
        }
        
    }

    /// <summary>
    /// Returns DeepCopy's result for the list, and null rather than an empty list when the type has
    /// no list.
    /// </summary>
    public List<ItemUserData> get_item_list(string _type)
    {
        if (m_itemUserData.ContainsKey(_type))
        {
            return Helper.DeepCopy<List<ItemUserData>>(m_itemUserData[_type]);
        }
            
        return null;   
    }

    public ItemUserData get_item_user_data(int _id, string _type, bool _add)
    {
        if (m_itemUserData.ContainsKey(_type))
        {
            List<ItemUserData> temp = m_itemUserData[_type];
            for(int i=0; i<temp.Count; i++)
            {
                if(temp[i].id == _id)
                {
                    return temp[i];
                }
            }

            if (_add)
            {
                temp.Add(new ItemUserData(_id, _type, 0, 0));
                m_dirty1 = true;
                return temp[temp.Count - 1];
            }
        }
        else
        {
            if(_add)
            {
                List<ItemUserData> temp = new List<ItemUserData>();
                temp.Add(new ItemUserData(_id, _type, 0, 0));
                m_dirty1 = true;
                m_itemUserData[_type] = temp;
                return temp[temp.Count - 1];
            }
        }


        return null;
    }

    /// <summary>
    /// An existing unit is never replaced: only a Mercenary at gLv 0 is raised to 1, yet m_dirty5
    /// is set either way. A new unit is stored as the exact object passed in.
    /// </summary>
    public void add_unit(UnitUserData _item)
    {
        UnitUserData temp = find_unit(_item);

        if (temp != null)
        {
            if(_item.type == "Mercenary" && 0 == temp.gLv)
            {
                temp.gLv = 1;
            }
            m_dirty5 = true;
            return;
        }
        if (!m_units.ContainsKey(_item.type)) m_units[_item.type] = new List<UnitUserData>();
        m_units[_item.type].Add(_item);
        
        m_dirty5 = true;		// 동료  유저 데이터.
    }

    /// <summary>
    /// New Mercenary units are built with 1, 1 as the last two constructor arguments and other
    /// types with 0, 0. An existing Mercenary at gLv 0 is raised to 1.
    /// </summary>
    public void add_unit(ItemUserData _item)
    {

        UnitUserData temp = find_unit(_item.id, _item.type);

        if (temp != null)
        {
            if(_item.type == "Mercenary" && 0 == temp.gLv )
            {
                temp.gLv = 1;
            }
            m_dirty5 = true;
            return;
        }

        if (!m_units.ContainsKey(_item.type)) m_units[_item.type] = new List<UnitUserData>();

        if (_item.type == "Mercenary")
        {
            m_units[_item.type].Add(new UnitUserData(_item.id, _item.type, 1, 1));
        }
        else
        {
            m_units[_item.type].Add(new UnitUserData(_item.id, _item.type, 0, 0));
        }        
        
        m_dirty5 = true;
            
    }

    public UnitUserData find_unit(UnitUserData _item)
    {
        if (m_units.ContainsKey(_item.type))
        {
            List<UnitUserData> temp = m_units[_item.type];
            for(int i=0; i<temp.Count; i++)
            {
                if(temp[i].id == _item.id)
                {
                    return temp[i];
                }
            }
            
        }
        return null;
    }
    /// <summary>
    /// With _add true, a missing unit is created with 0, 0, along with its type list if needed, and
    /// m_dirty5 is set. get_unit_user_data repeats this logic.
    /// </summary>
    public UnitUserData find_unit(int _id, string _type, bool _add= false)
    {
        if (m_units.ContainsKey(_type))
        {
            List<UnitUserData> temp = m_units[_type];
            for (int i = 0; i < temp.Count; i++)
            {
                if (temp[i].id == _id)
                {
                    return temp[i];
                }
            }

            if(_add)
            {
                temp.Add(new UnitUserData(_id, _type, 0, 0));
                m_dirty5 = true;
                return temp[temp.Count - 1];
            }
        }
        else if(_add)
        {
            List<UnitUserData> temp = new List<UnitUserData>();
            temp.Add(new UnitUserData(_id, _type, 0, 0));
            m_dirty5 = true;
            m_units[_type] = temp;
            return temp[temp.Count - 1];
        }
        return null;
    }

    public UnitUserData get_unit_user_data(int _id, string _type, bool _add)
    {
        if (m_units.ContainsKey(_type))
        {
            List<UnitUserData> temp = m_units[_type];
            for (int i = 0; i < temp.Count; i++)
            {
                if (temp[i].id == _id)
                {
                    return temp[i];
                }
            }

            if (_add)
            {
                temp.Add(new UnitUserData(_id, _type, 0, 0));
                m_dirty5 = true;
                return temp[temp.Count - 1];
            }
        }
        else if(_add)
        {
            List<UnitUserData> temp = new List<UnitUserData>();
            temp.Add(new UnitUserData(_id, _type, 0, 0));
            m_dirty5 = true;
            m_units[_type] = temp;
            return temp[temp.Count - 1];
        }

        return null;
    }

    public int get_unit_count(string _type)
    {
        if (m_units.ContainsKey(_type))
        {
            return m_units[_type].Count;
        }
        
        return 0;
    }

    /// <summary>
    /// Returns the index of the first entry matching both id and type, or -1; the get and add
    /// upgrade methods build on this.
    /// </summary>
    public int find_upgrade_user_data(int _id, string _type)
    {
        for (int i = 0; i < m_upgrades.Count; ++i)
        {
            if (m_upgrades[i].id == _id && m_upgrades[i].type == _type) return i;
        }

        return -1;
    }

    public UpgradeUserData get_upgrade_user_data(int _id, string _type)
    {        
        int index = find_upgrade_user_data(_id, _type);
        if(index >= 0)
        {
            return m_upgrades[index];
        }

        return null;
    }	
    
    /// <summary>
    /// Overwrites the level of an existing entry or adds a new one; either marks m_dirty6.
    /// </summary>
    public void add_upgrade_user_data(int _id, string _type, int _level)
    {
        int index = find_upgrade_user_data(_id, _type);
        if(index >= 0)
        {
            // The stored level is overwritten, not increased, so a lower _level lowers it.
            m_upgrades[index].lv = _level;
        }
        else
        {
            m_upgrades.Add(new UpgradeUserData(_id, _type, _level));
        }
        m_dirty6 = true;
    }
}
