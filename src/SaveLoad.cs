/*
 * Stores save data as comma-separated strings split into lists. SaveDataTKV keeps keys and values
 * in two lists paired by index. Its init fills them from comma strings, set_data updates or
 * appends, and get_data falls back to m_default. Its get_key_string and get_string join the lists
 * back into comma strings. SaveDataTV keeps only values addressed by position, and writing past
 * the end pads with the default.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;


//한종류의 세이브 데이터 관리 클래스
//사용하는 키의 타입이 같을 경우 쓰는 클래스
public class SaveDataTKV
{
	public string m_default;
	public string m_type=string.Empty;
	public List<string> m_key=new List<string>();
	public List<string> m_value=new List<string>();

	public SaveDataTKV() {}

	public void init(string _type, string _key, string _value, string _default="")
	{
		// An empty key string returns before anything is set, so m_type and m_default keep their
		// prior values too.
		if (_key==string.Empty) return;

		m_type=_type;

		string[] arrKey=_key.Split(',');
		for (int i=0; i<arrKey.Length; i++)
			m_key.Add(arrKey[i]);
		string[] arrValue=_value.Split(',');
		for (int i=0; i<arrValue.Length; i++)
			m_value.Add(arrValue[i]);

		// A mismatch is only logged, and both lists are kept as split.
		if (m_key.Count != m_value.Count)
			Debug.Log("Error! SaveDataTKV m_key.Count != m_value.Count type=" +m_type);
		
		m_default=_default;
	}

	public int get_count() { return m_key.Count; }

	//키값에 해당하는 index를 리턴. 없을 경우 -1
	public int find_key(string _key)
	{
		for (int i=0; i<m_key.Count; i++)
		{
			if (m_key[i]==_key)
				return i;
		}
		return -1;
	}

	public void set_data(string _key, string _value)
	{
		int n=find_key(_key);
		// An unknown key is appended to both lists at once, so it keeps the same index in each.
		if (n<0)
		{
			m_key.Add(_key);
			m_value.Add(_value);
		}
		else
		{
			m_value[n]=_value;
		}
	}
	public string get_data(string _key)
	{
		int n=find_key(_key);
		if (n<0)
		{
			return m_default;
		}
		return m_value[n];
	}

	public string get_key_by_index(int _index)
	{
		// An index at or past the end returns an empty string instead of m_default.
		if (m_key.Count <= _index)
			return string.Empty;
		return m_key[_index];
	}
	public string get_value_by_index(int _index)
	{
		if (m_value.Count <= _index)
			return string.Empty;
		return m_value[_index];
	}

	public string get_key_string()
	{
		string key=string.Empty;
		for (int i=0; i<m_key.Count; i++)
		{
			if (i>0)
				key+=",";
			key+=m_key[i];
		}
		return key;
	}
	public string get_string()
	{
		string value=string.Empty;
		for (int i=0; i<m_value.Count; i++)
		{
			if (i>0)
				value+=",";
			value+=m_value[i];
		}
		return value;
	}

	public void clear()
	{
		m_key.Clear();
		m_value.Clear();
	}
};

//한종류의 세이브 데이터 관리 클래스
public class SaveDataTV
{
	public string m_default;
	public string m_type=string.Empty;
	public List<string> m_value=new List<string>();

	public SaveDataTV() {}

	public void init(string _type, string _value, string _default="0")
	{
		m_type=_type;
		string[] arrValue=_value.Split(',');
		for (int i=0; i<arrValue.Length; i++)
			m_value.Add(arrValue[i]);
		m_default=_default;
	}

	public void set_data(int _index, string _value)
	{
		// For example, with two values, set_data(4,"x") adds the default at indices 2, 3 and 4,
		// then overwrites index 4 with "x".
		if (_index>=m_value.Count)
		{
			for (int i=m_value.Count; i<_index+1; i++)
				m_value.Add(m_default);
		}
			
		m_value[_index]=_value;
	}
	public string get_data(int _index)
	{
		if (_index>=m_value.Count)
			return m_default;
		return m_value[_index];
	}

	public string get_string()
	{
		string value=string.Empty;
		for (int i=0; i<m_value.Count; i++)
		{
			if (i>0)
				value+=",";
			value+=m_value[i];
		}
		return value;
	}
}
