/*
 * Draws a line from this object to its target every frame. With no target, the line ends where a
 * 2D raycast along transform.forward hits, or else 5000 units along that axis. init sets the
 * target and resets the width to m_width, and each inc_width call then widens both ends by
 * m_incWidth, so two calls from 20 give 28. co_enbale tweens the two end colors back and forth
 * between white and red, one second per leg, until the game is over or the component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BltLaser : MonoBehaviour
{
    public Agent m_target;

    // Attach a line renderer to the same game object in the inspector:
    private LineRenderer m_lineRenderer;
    public float m_width = 20.0f;
    public float m_incWidth = 4.0f;
    private float m_curWidth = 20.0f;

    // Use this for initialization
    private void Awake()
    {
        // Update relies on this cached LineRenderer, so one must sit on the same object.
        m_lineRenderer = GetComponent<LineRenderer>();
    }

    private void Update()
    {
        m_lineRenderer.SetPosition(0, transform.position);
        if (m_target) m_lineRenderer.SetPosition(1, m_target.transform.position);
        else
        {
            var hit = Physics2D.Raycast(transform.position, transform.forward);
            if (hit && hit.collider) m_lineRenderer.SetPosition(1, hit.point);
            else m_lineRenderer.SetPosition(1, transform.position + transform.forward * 5000);
        }
    }

    private void OnEnable()
    {
    }

    public void init(Agent _target)
    {
        m_target = _target;
        m_lineRenderer.startWidth = m_width;
        m_lineRenderer.endWidth = m_width;
        m_curWidth = m_width;
    }

    public void inc_width()
    {
        m_curWidth += m_incWidth;
        m_lineRenderer.startWidth = m_curWidth;
        m_lineRenderer.endWidth = m_curWidth;
    }

    private IEnumerator co_enbale()
    {
        while (!KgGameLogic.s_isGameOver && isActiveAndEnabled)
        {
            m_lineRenderer.DOColor(new Color2(Color.white, Color.red), new Color2(Color.red, Color.white), 1.0f);
            yield return StartCoroutine(KgGameLogic.co_wait_for_time(1.0f));
            m_lineRenderer.DOColor(new Color2(Color.red, Color.white), new Color2(Color.white, Color.red), 1.0f);
            yield return StartCoroutine(KgGameLogic.co_wait_for_time(1.0f));
        }
    }
}
