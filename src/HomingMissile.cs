/*
 * Steers a 2D rigidbody toward a target each physics step, and can fly first toward a path dummy,
 * switching to the main target after a short timer. The missile stays idle from OnEnable until
 * init sets its targets and aims it. It ends when it hits its current target, loses its target, or
 * its Bullet's target is gone or dead, and destroy_missile can first let a retargeting callback
 * keep it flying. Pausing the game freezes its motion, and the game speed scales its turning rate.
 */
using UnityEngine;


public class HomingMissile : MonoBehaviour
{
    public float m_initialTargetChangeTimer = 0.0625f;
    public float m_speed = 270.0f;
    public float m_rotatingSpeed = 270.0f;
    public GameObject m_explosionPrefab = null;
    public GameObject m_target = null;
    public GameObject m_mainTarget = null;
    [HideInInspector]
    public Bullet m_bullet = null;
    public bool m_isTrackingInitialTarget = false;

    /// <summary>
    /// Counts down the dummy phase, and is reset from m_initialTargetChangeTimer on enable and at
    /// the switch.
    /// </summary>
    private float m_targetChangeTimer = 0.0f;
    private bool m_isDestoryed = false;
    /// <summary>
    /// Optional callback asked on non-hit endings; a true return keeps the missile alive.
    /// </summary>
    private CheckDelegate m_retarketing = null;
    private Rigidbody2D m_rb = null;


    void Awake()
    {
        m_rb = this.GetComponent<Rigidbody2D>();
        m_bullet = this.GetComponent<Bullet>();
    }

    void OnEnable()
    {
        // The missile is marked destroyed here, so FixedUpdate does nothing until init clears the
        // flag.
        m_targetChangeTimer = m_initialTargetChangeTimer; 
        m_isDestoryed = true;
    }

    void FixedUpdate()
    {
        if (m_isDestoryed)
        {
            return;
        }

        if (KgGameLogic.is_game_paused())
        {
            m_rb.angularVelocity = 0.0f;
            m_rb.velocity = Vector2.zero;
            return;
        }

        if (m_isTrackingInitialTarget)
        {
            // Time.deltaTime inside FixedUpdate is the fixed step, so with the default 0.0625 s
            // and a 0.02 s step the switch comes after about four steps.
            if (m_targetChangeTimer >= 0)
            {
                m_targetChangeTimer -= Time.deltaTime;
            }  
            else
            {
                m_targetChangeTimer = m_initialTargetChangeTimer;
                m_target = m_mainTarget;
                m_isTrackingInitialTarget = false;
            }          
        }

        if (m_target)
        {
            // The Bullet's own target, where there is a Bullet, is checked here, not m_target, so a
            // dead enemy ends the missile even while it is still heading for the dummy.
            if (m_bullet != null && (m_bullet.m_target == null ||  m_bullet.m_target.is_dead()))
            {
                destroy_missile(true);
                return;
            }

            Vector2 targetToMissileVector = (Vector2)(transform.position) - (Vector2)(m_target.transform.position);
            targetToMissileVector.Normalize();

            // The z of the cross product of the normalized target-to-missile vector and the facing
            // is a signed value in [-1, 1]: its sign picks the turn direction, and it shrinks as
            // the missile lines up.
            float rotatingAmount = Vector3.Cross(targetToMissileVector, transform.right).z;
            m_rb.angularVelocity = m_rotatingSpeed * rotatingAmount * KgGameLogic.get_game_speed();
            // Velocity always points along the missile's facing at full m_speed, so only the
            // angular velocity steers.
            m_rb.velocity = transform.right * m_speed;
        }
        else
        {
            destroy_missile(true);
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Only the current m_target counts, and during the dummy phase that is the dummy.
        if (other.gameObject == m_target)
        {
            destroy_missile(false);
        }
    }

    public void init(GameObject _pathDummy, GameObject _target, CheckDelegate _retargeting = null)
    {
        if (_pathDummy)
        {
            m_target = _pathDummy;
            m_mainTarget = _target;
            m_isTrackingInitialTarget = true;
        }
        else
        {
            m_target = _target;
            m_mainTarget = null;
            m_isTrackingInitialTarget = false;
        }

        m_retarketing = _retargeting;

        // The missile is turned to face its first target at once, so m_target must be non-null
        // here.
        Vector3 dif = m_target.transform.position - transform.position;
        transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg);
        m_isDestoryed = false;
    }

    public void destroy_missile(bool _bRetargeting = true)
    { 
        // When retargeting is allowed and the callback returns true, the missile keeps flying and
        // nothing below runs.
        if (_bRetargeting && m_retarketing != null && m_retarketing())
        {
            return;
        }

        // The callback is dropped so it is never asked again for this missile.
        m_retarketing = null;

        m_isDestoryed = true;

        if (null != this.GetComponent<AudioSource>())
            SoundPool.instance().play_sound(GetComponent<AudioSource>().clip, transform, 1f);

        if (m_explosionPrefab != null)
            Instantiate(m_explosionPrefab, transform.position, Quaternion.identity);

        // With a Bullet, the ending is handed to its on_finalize instead of destroying the object
        // here.
        if (m_bullet)
        {
            m_bullet.on_finalize();
        }
        else
        { 
            // Children are unparented first so Destroy does not take them with the missile.
            transform.DetachChildren();
            Destroy(this.gameObject);
        }
    }
}
