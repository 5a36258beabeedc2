/*
 * Draws a beam with the LineRenderers from this object to an end point and moves a hit effect to
 * that end. When the shared EffectSettings has a Target, the beam aims at it in 2D: the settings'
 * transform is turned about Z, a Physics2D ray places the effect, and the sorting order comes from
 * m_baseY. Otherwise a 3D ray is cast forward up to MoveDistance + 1 on the settings' LayerMask,
 * and a change of hit collider runs CollisionLeave then CollisionEnter. Beam width is reset to
 * m_width on each init and grows by m_incWidth with each inc_width call.
 */
using UnityEngine;
using DG.Tweening;

public class LineProjectileCollision2D : MonoBehaviour {

	public GameObject EffectOnHit;
	public GameObject EffectOnHitObject;
	public GameObject ParticlesScale;
	public LineRenderer[] LineRenderers;
	
	public float m_width = 5f;
	public float m_incWidth = 2f;
	private float m_curWidth = 5f;
	
	[HideInInspector]
	public float m_baseY;
	
	private EffectSettings effectSettings;
	private Transform t;
	private Transform tEffectOnHit;
	private Transform tParticleScale;
	private RaycastHit hit;
	private RaycastHit oldRaycastHit;
	private bool isInitializedOnStart;
	private bool frameDroped;
	private ParticleSystem[] effectOnHitParticles;
	private EffectSettings effectSettingsInstance;
	
	/// <summary>
	/// Climbs the parent chain and searches each ancestor and its children for EffectSettings,
	/// stopping at the first match; if the root is reached without one, effectSettings stays null.
	/// </summary>
	void GetEffectSettingsComponent(Transform tr)
	{
		Transform parent = tr.parent;
		if (parent != null)
		{
			effectSettings = parent.GetComponentInChildren<EffectSettings>();
			if (effectSettings == null)
				GetEffectSettingsComponent(parent.transform);
		}
	}
	
	void Start()
	{
		t = transform;
		if (EffectOnHit != null)
		{
			tEffectOnHit = EffectOnHit.transform;
			effectOnHitParticles = EffectOnHit.GetComponentsInChildren<ParticleSystem>();
		}
		
		if (ParticlesScale != null)
			tParticleScale = ParticlesScale.transform;
		
		// Must run before InitializeDefault and Update, which read effectSettings without a null
		// check.
		GetEffectSettingsComponent(this.t);
		
		if (effectSettings == null)
			Debug.Log("Prefab root or children have not script \"PrefabSettings\"");
		
		InitializeDefault();
		// OnEnable runs before Start on the first activation, so this flag keeps it from
		// initializing until Start has cached the references; later re-enables do reset.
		isInitializedOnStart = true;
	}
	
	void OnEnable()
	{
		if (isInitializedOnStart)
			InitializeDefault();
	}
	
	void OnDisable()
	{
		CollisionLeave();
	}

	/// <summary>
	/// A fresh oldRaycastHit has no collider, so the first ray hit after any reset differs from it
	/// and fires CollisionEnter.
	/// </summary>
	void InitializeDefault()
	{
		hit = new RaycastHit();
		oldRaycastHit = new RaycastHit();
		frameDroped = false;
		
		m_curWidth = this.m_width;
		foreach(LineRenderer lr in LineRenderers)
		{
			lr.startWidth = m_curWidth;
			lr.endWidth = m_curWidth;
		}
	}
	
	void Update () 
	{
		// The first Update after each reset only sets this flag and draws nothing.
		if (frameDroped == false)
		{
			frameDroped = true;
			return;
		}
					
		Vector3 targetPoint;
		if (effectSettings.Target)
		{
			targetPoint = effectSettings.Target.transform.position;
			
			var diretion = targetPoint - this.t.position;
			// Example: direction (1, 1) gives Atan2(1, 1) = 45 degrees about Z.
			var angles = Mathf.Atan2(diretion.y, diretion.x) * Mathf.Rad2Deg;
			effectSettings.transform.eulerAngles = new Vector3(0, 0, angles);
			
			diretion.Normalize();
			
			// The effect moves only when the 2D ray hits a collider, and is pulled back from the
			// target by ColliderRadius along the direction.
			var _hit = Physics2D.Raycast(this.transform.position, diretion);
			if (_hit)
			{
				if (_hit.collider && EffectOnHit != null)
					tEffectOnHit.position = targetPoint - (diretion * effectSettings.ColliderRadius);
			}
			
			if (EffectOnHit != null)
				tEffectOnHit.LookAt(targetPoint + diretion);
			
			// The +0.5 and int cast round m_baseY: 100.4 gives 480 - 100 = 380, 100.6 gives 480 -
			// 101 = 379.
			int iBaseY = 480 - (int)(m_baseY + 0.5f);
			
			foreach(LineRenderer lr in LineRenderers)
			{
				lr.sortingOrder  = iBaseY;
				lr.SetPosition(0, targetPoint);
				lr.SetPosition(1, t.position);
			}
			
			if (ParticlesScale != null)
			{
				var dist = Vector3.Distance(t.position, targetPoint);
				// Example: a beam 10 units long gives an X scale of 5.
				tParticleScale.localScale = new Vector3(dist / 2, 1, 1);
			}
		}
		else
		{
			// End point used when the ray hits nothing within range.
			targetPoint = t.position + t.forward * effectSettings.MoveDistance;
			RaycastHit hitInfo;
			
			if(Physics.Raycast(t.position, t.forward, out hitInfo, effectSettings.MoveDistance + 1, effectSettings.LayerMask))
			{
				hit = hitInfo;
				targetPoint = hitInfo.point;				
	
				// Enter and leave fire only when the collider changes, so holding the beam on one
				// object plays the hit particles once.
				if (oldRaycastHit.collider != hit.collider)
				{
					CollisionLeave();
					oldRaycastHit = hit;
					CollisionEnter();
									
					if (EffectOnHit != null)
						foreach(var particle in effectOnHitParticles)
						{
							particle.Play();
						}
				}
				
				if (EffectOnHit != null)
					tEffectOnHit.position = hit.point - t.forward * effectSettings.ColliderRadius;
			}
			else if (EffectOnHit != null)
			{
				foreach(var particle in effectOnHitParticles)
				{
					particle.Stop();
				}
			}
			
			// On a miss, hit still holds the last hit (or an empty one after a reset), so the
			// effect faces that old point and normal.
			if (EffectOnHit != null)
				tEffectOnHit.LookAt(hit.point + hit.normal);
			
			foreach(LineRenderer lr in LineRenderers)
			{
				lr.SetPosition(0, targetPoint);
				lr.SetPosition(1, t.position);
			}
			
			if (ParticlesScale != null)
			{
				var dist = Vector3.Distance(t.position, targetPoint);
				tParticleScale.localScale = new Vector3(dist / 2, 1, 1);
			}	
		}
		
	}
	
	void CollisionEnter()
	{
		if (EffectOnHitObject != null && hit.transform != null)
		{
			// An existing EffectSettings beside an AddMaterialOnHit on the hit object is reused
			// and shown; otherwise a new EffectOnHitObject is placed under the hit object's first
			// Renderer and given the hit.
			var script = hit.transform.GetComponentInChildren<AddMaterialOnHit>();
			effectSettingsInstance = null;
			if (script != null)
			{
				effectSettingsInstance = script.gameObject.GetComponent<EffectSettings>();
			}
			if (effectSettingsInstance != null)
			{
				effectSettingsInstance.IsVisible = true;
			}
			else
			{
				var hitTransform = hit.transform;
				var renderer = hitTransform.GetComponentInChildren<Renderer>();
				var hitGo = (GameObject)Instantiate(EffectOnHitObject);
				hitGo.transform.parent = renderer.transform;
				hitGo.transform.localPosition = Vector3.zero;
				hitGo.GetComponent<AddMaterialOnHit>().UpdateMaterial(this.hit);
				effectSettingsInstance = hitGo.GetComponent<EffectSettings>();
			}
		}
		
		
		// The hit goes to EffectSettings even when EffectOnHitObject is null.
		effectSettings.OnCollisionHandler(new CollisionInfo()
		{
			Hit = hit
		});
	}
	
	void CollisionLeave()
	{
		if (effectSettingsInstance != null)
		{
			effectSettingsInstance.IsVisible = false;
		}
	}	
	
	/// <summary>
	/// Example: m_width 5 and m_incWidth 2 give widths 7 then 9; a re-enable returns to 5.
	/// </summary>
	public void inc_width()
	{
		m_curWidth += this.m_incWidth;
		foreach(LineRenderer lr in LineRenderers)
		{
			lr.startWidth = m_curWidth;
			lr.endWidth = m_curWidth;
		}
	}
}
