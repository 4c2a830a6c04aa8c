/*
 * Plays the gate's child animation when the active car enters its trigger, then plays the gate's
 * audio twice and finally the delayedClip after timed waits. Entries within six seconds of the
 * last accepted one are ignored, as are entries while the gate is tilted past 45 degrees.
 */
using UnityEngine;
using System.Collections;

public class TBDriveNearStartGate : MonoBehaviour
{
	Animation anim;
	public AudioClip delayedClip;
	public float delayTime1;
	public float delayTime2;
	public float delayTime3;
	
	/// <summary>
	/// Starting at -6 lets the first entry pass the six-second check even at time zero.
	/// </summary>
	private float lastEnterTime = -6.0f;
	
	// Use this for initialization
	void Start ()
	{
		anim = gameObject.GetComponentInChildren<Animation>();
	}
	
	void OnTriggerEnter(Collider other) {
		if (Time.time - lastEnterTime < 6) {
			return;
		}
		
		// confirm valid rotation.
		Vector3 gateRot = gameObject.transform.rotation.eulerAngles;
		// eulerAngles gives 0 to 360, so 350 becomes -10 here and the ±45 test works on both
		// sides.
		if (gateRot.x > 180) gateRot.x -= 360;
		if (gateRot.z > 180) gateRot.z -= 360;
		if (gateRot.x > 45 || gateRot.x < -45 || gateRot.z > 45 || gateRot.z < -45) {
			// it's the slider down part.
			return;
		}
		
		GameObject car = MeldaToSettings.ActiveCar();
		if (TBUtilities.GameObjectContainsCollider(car, other)) {
			anim.Play();
			StartCoroutine("DelayedPlay");
			
			lastEnterTime = Time.time;
		}
	}
	
	IEnumerator DelayedPlay() {
		// The waits add up: delays of 1, 2 and 3 seconds play sounds at 1, 3 and 6 seconds after
		// entry.
		yield return new WaitForSeconds(delayTime1);
		gameObject.audio.Play();
		yield return new WaitForSeconds(delayTime2);
		gameObject.audio.Play();
		yield return new WaitForSeconds(delayTime3);
		gameObject.audio.PlayOneShot(delayedClip);
	}
}
