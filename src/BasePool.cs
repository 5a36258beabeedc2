/*
 * Keeps the same stack pool for any type T, with a factory that receives the pool itself. pop
 * returns default(T) when the stack is empty and no factory is set, and delete_last only drops
 * items, destroying nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BasePool<T>
{
	public delegate T CreateFunc(BasePool<T> self);
	private CreateFunc create_fn;

	public string m_strKey;
	private Stack<T> m_pool;
	public int m_index;
	private bool m_deletable;
	private int m_max = 3;

	public BasePool()
	{
		m_pool = new Stack<T>();
	}

	public BasePool(CreateFunc fn)
	{
		create_fn = fn;
		m_pool = new Stack<T>();
	}

	public BasePool(int _count, CreateFunc fn, int _max = 0)
	{
		if (_max == 0)
		{
			_max = _count;
		}
		// A _max of 0 falls back to _count; build always sets the limit to its count.
		m_max = _max;

		create_fn = fn;

		m_pool = new Stack<T>(_count);
		for (int i = 0; i < _count; ++i)
		{
			m_pool.Push(create_fn(this));
		}
	}

	public void build(int _count, CreateFunc fn)
	{
		m_max = _count;

		create_fn = fn;

		m_pool = new Stack<T>(_count);
		for (int i = 0; i < _count; ++i)
		{
			m_pool.Push(create_fn(this));
		}
	}

	public void push(T obj)
	{
		m_pool.Push(obj);
	}

	public T pop()
	{
		if (m_pool.Count == 0)
		{
			if (create_fn != null)
			{
				return create_fn(this);
			}
			else
			{
				return default(T);
			}
		}
		m_deletable = false;
		return m_pool.Pop();
	}

	public void clear()
	{
		m_pool.Clear();
	}

	public T[] to_array()
	{
		return m_pool.ToArray();
	}

	// 필요악
	public void delete_last()
	{
		if (m_pool.Count <= m_max)
		{
			m_deletable = false;
			return;
		}

		if (m_deletable)
		{
			// Once the flag is armed by an earlier call over the limit, the top item is removed
			// and no reference to it is kept.
			m_pool.Pop();
		}
		else
		{
			m_deletable = true;
		}
	}
}
