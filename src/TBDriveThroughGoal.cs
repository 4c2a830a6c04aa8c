/*
 * Plays a child animation and a child audio source when the active car enters the trigger. Entries
 * within four seconds of the last accepted one are ignored, as are entries while the goal is
 * tilted more than 45 degrees.
 */
using UnityEngine;

public class TBDriveThroughGoal : MonoBehaviour
{
	private Animation anim;
	private AudioSource aud;
	
	/// <summary>
	/// Starting at -4 lets the first entry pass the four-second check.
	/// </summary>
	private float lastEnterTime = -4.0f;
	
	// Use this for initialization
	void Start ()
	{
		anim = GetComponentInChildren<Animation>();
		aud = GetComponentInChildren<AudioSource>();
	}
	
	void OnTriggerEnter(Collider other) {
		if (Time.time - lastEnterTime < 4) {
			return;
		}
		
		// confirm valid rotation.
		Vector3 gateRot = gameObject.transform.rotation.eulerAngles;
		if (gateRot.x > 180) gateRot.x -= 360;
		if (gateRot.z > 180) gateRot.z -= 360;
		if (gateRot.x > 45 || gateRot.x < -45 || gateRot.z > 45 || gateRot.z < -45) {
			// it's the slider down part.
			return;
		}		

		
		GameObject car = MeldaToSettings.ActiveCar();
		if (TBUtilities.GameObjectContainsCollider(car, other)) {
			anim.Play();
			aud.Play();
			
			lastEnterTime = Time.time;
		}
	}
}
