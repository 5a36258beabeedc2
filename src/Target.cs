/*
 * Pairs an agent with a distance; CompareTo orders by ascending distance, so sorting a list puts
 * the nearest target first.
 */
using System;

public class Target : IComparable<Target>
{
    public Agent m_agent;
    public float m_distance;

    public Target(Agent _agent, float _distance)
    {
        m_agent = _agent;
        m_distance = _distance;
    }

    public int CompareTo(Target other)
    {
        if (this.m_distance < other.m_distance)
            return -1;
        else if (this.m_distance > other.m_distance)
            return 1;

        return 0;
    }
}
