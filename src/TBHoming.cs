/*
 * Sets up physics objects in level scenes: it records a home pose, tunes rigidbodies, saves joint
 * settings and attaches a TBDraggable to the topmost homing object. Scenes with index 0 or 1 skip
 * all setup. Objects without MyLivingObject give every child rigidbody its own TBHoming and
 * lighten their own body. On High devices they also add extra gravity on a repeating timer, while
 * a once-per-second check tracks whether the body has come to rest. AnimationFinished restores
 * saved body settings and RestoreJoint rebuilds a removed joint from the saved values.
 */
using UnityEngine;

public class TBHoming : MonoBehaviour {

	[HideInInspector]
	public Vector3 homePosition;
	[HideInInspector]
	public Quaternion homeRotation;

	bool bIsLevel;

	public static bool IsAnimating;
	TBDraggable draggable;
	
	bool bHasConfJoint;
	
	Vector3 jointAxis = Vector3.up;
	Vector3 jointSecAxis = Vector3.right;
	float jointAngLimit = 45;
	float jointAngSpring = 9000000;
	float jointAngDamper = 5;
	
	[HideInInspector]
	public float mass;
	[HideInInspector]
	public float drag;
	[HideInInspector]
	public float angularDrag;
	[HideInInspector]
	public bool isKinematic;
	[HideInInspector]
	public bool useGravity;
	[HideInInspector]
	public PhysicMaterial physicMaterial;
	
	public GameObject MyLivingObject;
	
	public float scaleableAmount;
	
	public bool DropToLowest;
	
	public bool NoExtraGravity;
	
	static int delayCounter;
	
	public float SnapScale = 1;
	
	public bool useOriginalColliderInEditor;
	
	[HideInInspector]
	public Rigidbody MyRB;
	[HideInInspector]
	public Transform MyTransform;
	[HideInInspector]
	public Vector3 startPosition;
	[HideInInspector]
	public Quaternion startRotation;
	[HideInInspector]
	public FS_ShadowSimple[] shadows;
	[HideInInspector]
	public Renderer[] MyRenderers;
	
	[HideInInspector]
	public bool dontAnimate;
	
	static float homingTime = 0.5f;

	private float additiveGravityMultiplier = 2.0f;

	void Awake () {
		
		bIsLevel = (Application.loadedLevel > 1);
		if (!bIsLevel) {
			return;
		}
		
		SetHome (gameObject.transform);
		MyTransform = transform;
		MyRB = rigidbody;
		shadows = GetComponentsInChildren<FS_ShadowSimple>(false);
		MyRenderers = GetComponentsInChildren<Renderer>(false);

		if (MyLivingObject == null) {

			Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();

			foreach (Rigidbody childBody in bodies) {
				TBHoming childHoming = childBody.gameObject.GetComponent<TBHoming>();
				if (!childHoming) {
					childHoming = childBody.gameObject.AddComponent<TBHoming>();
					// A newly added child inherits this object's gravity multiplier.
					childHoming.additiveGravityMultiplier = additiveGravityMultiplier;
				}
			}
			
			if (rigidbody != null) {
				// With the multiplier at 2 the mass becomes a third of its value.
				rigidbody.mass /= 1+additiveGravityMultiplier;
				// The first call comes after a random delay of 0 to 1 second, then once every
				// second.
				InvokeRepeating("CheckSleep", Random.value, 1);
				if (TBSystemSettings.DeviceLevel >= TBSystemSettings.Device_Performance.High && bIsLevel && MyLivingObject == null && !NoExtraGravity)
					InvokeRepeating("ExtraPhysics", Random.value, Time.fixedDeltaTime);
			}
		
			ConfigurableJoint confJoint = GetComponentInChildren<ConfigurableJoint>();
			if (confJoint != null) {
				bHasConfJoint = true;
				jointAxis = confJoint.axis;
				jointSecAxis = confJoint.secondaryAxis;
				jointAngLimit = confJoint.angularYLimit.limit;
				jointAngSpring = confJoint.angularYLimit.spring;
				jointAngDamper = confJoint.angularYLimit.damper;
			}
		}

		// Only the topmost TBHoming in a hierarchy gets a draggable; nested homing objects do not
		// get their own.
		if (transform.parent == null || !TBUtilities.HasAncestorWithComponent(transform.parent.gameObject, "TBHoming")) {

			draggable = gameObject.GetComponent<TBDraggable>();
			if (!draggable) draggable = gameObject.AddComponent<TBDraggable>();

			draggable.useOriginalColliderInEditor = useOriginalColliderInEditor;
			draggable.scaleableAmount = scaleableAmount;
			draggable.DropToLowest = DropToLowest;
			draggable.isLivingObject = (MyLivingObject != null);
			draggable.SnapScale = SnapScale;
		}
		
	}
	
	bool shouldSleep;
void CheckSleep () {
		if (MyRB == null) MyRB = rigidbody;
		
		// While the body sleeps, shouldSleep keeps its last value.
		if (MyRB != null && !MyRB.IsSleeping()) {

			// Kinematic bodies count as resting; comparing squared speeds with squared thresholds
			// avoids square roots.
			if (MyRB.isKinematic) {
				shouldSleep = true;
			} else if ( 
			MyRB.velocity.sqrMagnitude <= MyRB.sleepVelocity*MyRB.sleepVelocity &&
			MyRB.angularVelocity.sqrMagnitude <= MyRB.sleepAngularVelocity*MyRB.sleepAngularVelocity) {
				shouldSleep = true;
			} else {
				shouldSleep = false;
			}
			
		}
	}
	
	void ExtraPhysics () {
		if (MyRB == null) MyRB = rigidbody;
		
		// Acceleration mode ignores mass, so the extra pull is twice gravity on top of normal
		// gravity when useGravity is on.
		if (!TBEditor.isEditing && MyRB != null && !MyRB.IsSleeping() && !shouldSleep && !IsAnimating)
			MyRB.AddForce(Physics.gravity*additiveGravityMultiplier, ForceMode.Acceleration);

		// Stops itself if the device level drops below High.
		if (TBSystemSettings.DeviceLevel < TBSystemSettings.Device_Performance.High)
			CancelInvoke("ExtraPhysics");
	}

	public void SetHome(Vector3 p, Quaternion r) {
		homePosition = p;
		homeRotation = r;
	}

	public void SetHome(Transform t) {
		SetHome(t.position, t.rotation);
	}

	public void AnimationFinished() {
		
		if (rigidbody != null) {
			// isKinematic and useGravity are restored from the stored fields; speeds are zeroed
			// only when the body ends up non-kinematic.
			if (rigidbody != null) rigidbody.isKinematic = isKinematic;
			if (!rigidbody.isKinematic) {
				rigidbody.velocity = Vector3.zero;
				rigidbody.angularVelocity = Vector3.zero;
			}
			rigidbody.useGravity = useGravity;
		}
		
		if (draggable != null) {
			draggable.HomingAnimationFinished();
		}

	}
	
	public void RestoreJoint() {
		ConfigurableJoint confJoint = GetComponentInChildren<ConfigurableJoint>();
		// A joint is rebuilt only when one existed at Awake and none is present now; Y and Z share
		// the same saved limit, spring and damper.
		if (confJoint == null && bHasConfJoint) {
			confJoint = gameObject.AddComponent<ConfigurableJoint>();
			confJoint.axis = jointAxis;
			confJoint.secondaryAxis = jointSecAxis;
			SoftJointLimit angLimits = new SoftJointLimit();
			angLimits.limit = jointAngLimit;
			angLimits.spring = jointAngSpring;
			angLimits.damper = jointAngDamper;
			confJoint.angularYLimit = angLimits;
			confJoint.angularZLimit = angLimits;
			confJoint.angularYMotion = ConfigurableJointMotion.Limited; 
			confJoint.angularZMotion = ConfigurableJointMotion.Limited;
			confJoint.anchor = Vector3.zero;
		}
		


	}
	
	static bool MaybeDelay() {
		delayCounter++;
		if (delayCounter % 7 == 0) {
			return true;
		} else {
			return false;
		}
	}
	
	public void TestDestroyConfJoint() {
		// Pairs with RestoreJoint, which can re-add the joint removed here.
		if (bHasConfJoint) DestroyImmediate(GetComponentInChildren<ConfigurableJoint>());
	}

}
