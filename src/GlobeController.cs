/*
 * Drives a draggable snow globe whose contents fall toward a gravity direction that shifts with
 * how it is shaken. Start spawns randomly sized snow particles around the inner globe and collects
 * them, with the inner object, into one list. Update only records the pointer target while the
 * left button is held. FixedUpdate eases the globe toward that target, turns the lag between them
 * into a gravity vector, and applies it to every listed body. Bodies that leave the inner sphere
 * are pushed back by ApplyCollisionImpulse.
 */
using UnityEngine;
using System.Collections.Generic;
public class GlobeController : MonoBehaviour {
	public GameObject snowGlobe, innerGlobe, groundCollider, groundObject, innerObject, snowParticle;

	bool bDragging;
	public int numParticles = 30;
	List<GameObject> listMovingObjects = new List<GameObject>();
	List<Vector3> listPrevPositions = new List<Vector3> ();

	Vector3 vPrevMousePos, vPrevObjPos, vTargetMousePos, vSmoothMousePos;

	Vector3 vGravityPos, vSmoothGravityPos;
	Vector3 vGravity;
	Vector3 vMouseVelocity, vGravityPosVelocity;
	float fMagnitudeVelocity, fAngleVelocity;
	Vector3 vPen,vHit;
	float fGravityMagnitude,fGravityDamp = 200;
	float fSmoothGravityAngle, fTargetGravityAngle;
	public float restGravity = -0.981f;
	public float maxGravity = -1.5f;
	float fGravityTimer;
	float fMinExtent;
	float fPartialExtent;
	float fSqrMinExtent;
	public float skinWidth = 0.1f;

	void Start () {
		vSmoothMousePos = snowGlobe.transform.position;
		vTargetMousePos = snowGlobe.transform.position;
		vPrevObjPos = innerObject.rigidbody.position;
		vGravityPos = new Vector3(0, restGravity, 0);
		fGravityMagnitude = Mathf.Abs(restGravity);
		vPrevMousePos = new Vector3(0,0,0);
		// Smallest half-size of the inner object's collider bounds across the three axes.
		fMinExtent = Mathf.Min(Mathf.Min(innerObject.GetComponent<Collider>().bounds.extents.x, innerObject.GetComponent<Collider>().bounds.extents.y),innerObject.GetComponent<Collider>().bounds.extents.z);
		Debug.Log(fMinExtent);
		fPartialExtent = fMinExtent * (1.0f - skinWidth);
		fSqrMinExtent = fMinExtent * fMinExtent;
	
		listMovingObjects.Add(innerObject);
		listPrevPositions.Add(innerObject.transform.position);
		for(int i = 0; i < numParticles; i++) {
			Vector3 vPos = innerGlobe.transform.position;
			// Each x and y offset spans minus radius to plus radius, then shifts by -0.1. The z
			// offset stays within ±0.25, which keeps the flakes in a thin slab.
			vPos.x += (Random.value-0.5f)*GetComponent<SphereCollider>().radius*2-0.1f;
			vPos.y += (Random.value-0.5f)*GetComponent<SphereCollider>().radius*2-0.1f;
			vPos.z += (Random.value-0.5f)*0.5f;

			GameObject snowParticleClone = Instantiate(snowParticle, vPos, Quaternion.Euler(Random.value*360,Random.value*360,Random.value*360))as GameObject;
			// The scale falls between 0.01 and 0.05. The containment radius in FixedUpdate reads
			// this scale through localScale.x.
			float fScale = 0.01f+Random.value*0.04f;
			snowParticleClone.transform.localScale = new Vector3(fScale,fScale,fScale);
			listMovingObjects.Add(snowParticleClone);
			listPrevPositions.Add(vPos);
		}
	}
	
	void Update () {
		if(Input.GetMouseButtonDown(0)&& !bDragging) {
			bDragging = true;
		}
		if(Input.GetMouseButtonUp(0)) {
			bDragging = false;
		}
		if(bDragging){
			// Uses the camera-to-globe distance as the depth, so the pointer is projected onto a
			// point level with the globe.
			vTargetMousePos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x ,Input.mousePosition.y, Vector3.Distance(Camera.main.transform.position, snowGlobe.transform.position)));
		}
	}


	/// <summary>
	/// Moves the target back by the full penetration vector. It then replaces the velocity so that
	/// it points inward along the normal, keeping the old speed capped at 20.
	/// </summary>
	internal void ApplyCollisionImpulse(GameObject target, Vector3 penetration, Vector3 penetrationNormal, Vector3 lastPosition, float restitution, float friction)
	{
		// Simulate bounce and friction
		Vector3 movement = lastPosition-target.transform.position;
		
		Vector3 newMovementOrthogonal;
		Vector3 newMovementParallel;
		// Direction of orthogonal movement
		Vector3 movementNormal = (movement - Vector3.Dot(movement, penetrationNormal) * penetrationNormal).normalized;
		if (movementNormal.sqrMagnitude == 0)
		{
			movementNormal = Vector3.Cross(penetrationNormal, Vector3.forward);
			if (movementNormal.sqrMagnitude == 0)
			{
				movementNormal = Vector3.Cross(penetrationNormal, Vector3.up);
			}
		}
		// Calculate new parallel movement
		float movementMagnitude = Vector3.Dot(movement, penetrationNormal);
		newMovementParallel = penetrationNormal * movementMagnitude * -restitution;
		// Calculate new orthogonal movement
		movementMagnitude = Vector3.Dot(movement, movementNormal);
		newMovementOrthogonal = movementNormal * movementMagnitude * (1.0f - friction);
		movement = newMovementParallel + newMovementOrthogonal;
		// Decrease penetration
		target.rigidbody.position -= penetration;
		target.rigidbody.velocity = -penetrationNormal * Mathf.Clamp(target.rigidbody.velocity.magnitude,0,20);

	}
	void FixedUpdate () {
		// While the target stays still, magnitudeChange is always -1, so the timer gains 1/3 per
		// step. It reaches the fGravityDamp cap of 200 after 600 steps. Any pointer movement
		// resets it to 0.
		if(vTargetMousePos == vPrevMousePos) {
			float magnitudeChange = fGravityTimer-(fGravityTimer + 1);
			fGravityTimer -= magnitudeChange / 3;
			fGravityTimer = Mathf.Clamp(fGravityTimer, 0, fGravityDamp);
		} else {
			fGravityTimer = 0;
		}
		vSmoothMousePos = Vector3.SmoothDamp(vSmoothMousePos, vTargetMousePos, ref vMouseVelocity, 0.05f);

		// Only x and y follow the pointer, so the globe keeps its depth.
		Vector3 vTmp = snowGlobe.transform.position;
		vTmp.x = vSmoothMousePos.x;
		vTmp.y = vSmoothMousePos.y;
		snowGlobe.transform.position = vTmp;

		rigidbody.MovePosition(innerGlobe.transform.position);

		float magTmp = Mathf.Clamp(Vector3.Distance(vSmoothMousePos, vTargetMousePos), 0, 0.5f)-restGravity;

		fGravityMagnitude = Mathf.SmoothDamp(fGravityMagnitude, magTmp, ref fMagnitudeVelocity, 0.3f);
		fGravityMagnitude = Mathf.Clamp(fGravityMagnitude, Mathf.Abs(restGravity), Mathf.Abs(maxGravity));
		vGravityPos = innerGlobe.transform.position+(vSmoothMousePos - vTargetMousePos)*fGravityMagnitude;

		vSmoothGravityPos = Vector3.SmoothDamp(vSmoothGravityPos, vGravityPos, ref vGravityPosVelocity, 0.5f);
		float fTmpAngle = Mathf.Atan2(innerGlobe.transform.position.y - vSmoothGravityPos.y, innerGlobe.transform.position.x - vSmoothGravityPos.x);

		fSmoothGravityAngle = Mathf.SmoothDampAngle(fSmoothGravityAngle, fTmpAngle, ref fAngleVelocity, 0.2f);
		// As the idle timer fills, the angle blends toward π/2, which makes gravity point straight
		// down once the globe has rested.
		fSmoothGravityAngle = Mathf.Lerp(fSmoothGravityAngle, Mathf.PI/2, fGravityTimer/fGravityDamp);
		vGravity = new Vector3(Mathf.Cos(fSmoothGravityAngle),Mathf.Sin(fSmoothGravityAngle),0)*-fGravityMagnitude;
		vPrevMousePos =vTargetMousePos;
		Debug.DrawRay(innerGlobe.transform.position, vGravity, Color.magenta);
		for(int i = 0; i < listMovingObjects.Count; i++){
		GameObject current = listMovingObjects[i];
			current.rigidbody.velocity += vGravity*Time.fixedDeltaTime;
			// The sphere's radius is reduced by the body's scaled radius, so the body's surface,
			// not its centre, stays inside.
			float fRadius =  GetComponent<SphereCollider>().radius-current.GetComponent<SphereCollider>().radius*current.transform.localScale.x;
			if(Vector3.Distance( current.transform.position,	innerGlobe.transform.position)> fRadius){
				vHit = innerGlobe.transform.position+(current.transform.position-innerGlobe.transform.position).normalized*fRadius;
				vPen = current.transform.position-vHit;
				ApplyCollisionImpulse(current,vPen,vPen.normalized,vPrevObjPos,0.4f,0.3f);
			}
			// Each body is dragged by a quarter of the pointer's lead over the smoothed globe, so
			// the contents slosh ahead of the glass.
			current.rigidbody.velocity += (vTargetMousePos-vSmoothMousePos)*0.25f;
			Debug.DrawRay(current.transform.position,current.rigidbody.velocity,Color.red);
		
		// Snow flakes are turned to face the camera, and their rotation is frozen so physics does
		// not spin them.
		if(current.tag == "SnowParticle") {
				current.transform.LookAt(Camera.main.transform.position);
				current.rigidbody.freezeRotation = true;
			}
			listPrevPositions[i] = current.transform.position;
		}
	}
	void OnDrawGizmos() {
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(vSmoothMousePos, 0.2f);
		// The wire sphere's radius shows the current gravity strength.
		Gizmos.DrawWireSphere(innerGlobe.transform.position, fGravityMagnitude);
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(vSmoothGravityPos, 0.08f);
		Gizmos.color = Color.cyan;
		Gizmos.DrawSphere(innerGlobe.transform.position+vGravity, 0.05f);
		Gizmos.DrawRay(new Ray(innerGlobe.transform.position, vSmoothGravityPos-innerGlobe.transform.position));
		Gizmos.color = Color.green;
		Gizmos.DrawRay(new Ray(innerObject.transform.position, innerObject.rigidbody.velocity));
	}
}
