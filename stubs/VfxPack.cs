// Stand-in for the effect-pack scripts the projectile code talks to (global namespace, as in the
// pack): EffectSettings carries the projectile's target and sizes, AddMaterialOnHit takes the hit.
using System;
using UnityEngine;

public class CollisionInfo
{
    public RaycastHit Hit;
}

public class EffectSettings : MonoBehaviour
{
    public GameObject Target;
    public float ColliderRadius = 0.2f;
    public float MoveDistance = 20f;
    public bool IsVisible = true;
    public bool IsHomingMove;
    public int LayerMask = -1;
    public event EventHandler<CollisionInfo> CollisionEnter;
    public void OnCollisionHandler(CollisionInfo e) => CollisionEnter?.Invoke(this, e);
}

public class AddMaterialOnHit : MonoBehaviour
{
    public void UpdateMaterial(RaycastHit hit) { }
}
