/*
 * Keeps a stack of reusable Unity objects. pop hands out a stored object, or makes one with the
 * factory when the stack is empty. push returns an object to the stack, and repeated delete_last
 * calls trim the stack toward m_max. The constructors and build set the factory, prefill the stack
 * and set the limit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseObjectPool<T> where T : Object
{
    public delegate T CreateFunc();
    private CreateFunc create_fn;

    public string m_strKey;
    private Stack<T> m_objects;
    private bool m_deletable;
    /// <summary>
    /// Trim limit for delete_last; it stays 3 for the two constructors that do not set it.
    /// </summary>
    private int m_max = 3;

 	public BaseObjectPool()
	{
		m_objects = new Stack<T>();
	}

	public BaseObjectPool(CreateFunc fn)
    {
        create_fn = fn;
        m_objects = new Stack<T>();
    }

    public BaseObjectPool(int count, CreateFunc fn, int max = 0)
    {
        // A max of 0 makes the prefill count the limit too, e.g. (5, fn) keeps 5.
        if (max == 0)
        {
            max = count;
        }
        m_max = max;

        create_fn = fn;

        m_objects = new Stack<T>(count);
        for (int i = 0; i < count; ++i)
        {
            m_objects.Push(create_fn());
        }
    }

    public void build(int count, CreateFunc fn)
    {
        m_max = count;

        create_fn = fn;

        // Replaces the stack, so objects stored before build are dropped without being destroyed.
        m_objects = new Stack<T>(count);
        for (int i = 0; i < count; ++i)
        {
            m_objects.Push(create_fn());
        }
    }

    public T pop()
    {
        if (0 == m_objects.Count)
        {
            if (create_fn != null)
            {
                return create_fn();
            }
            else
            {
                return null;
            }
        }
        m_deletable = false;
        T t = m_objects.Pop();
        // Through UnityEngine.Object equality, an object destroyed while stored counts as null and
        // is replaced with a new one.
        if (t == null)
        {
            return create_fn != null ? create_fn() : null;
        }
        return t;
    }

    public T[] To_Array()
    {
        return m_objects.ToArray();
    }

    public void clear()
    {
        m_objects.Clear();
    }

    public void push(T obj)
    {
        m_objects.Push(obj);
    }

    // 필요악
    public void delete_last()
    {
        if (m_objects.Count <= m_max)
        {
            m_deletable = false;
            return;
        }
        // Removal needs two calls in a row over the limit, because pop clears the flag. With m_max
        // 3 and 5 stored, the first call arms the flag, the next two destroy one object each, and
        // then the count is 3.
        if (m_deletable) 
        {
            T t = m_objects.Pop();
            Object.Destroy(t, 0);
        }
        else
        {
            m_deletable = true;
        }
    }
}
