/*
 * Each frame, turns this object toward a point 6 units above the active car, but only while the
 * car is closer than MaxDistance.
 */
using UnityEngine;

public class TBLookAtParicleEffect : MonoBehaviour {
	
	public float MaxDistance = 75;
	
	void Update () {
		
		float distance = Vector3.Distance(this.transform.position, MeldaToSettings.ActiveCar().transform.position);
		if(distance < MaxDistance)
		{
			Vector3 lookTarget = new Vector3(MeldaToSettings.ActiveCar().transform.position.x,MeldaToSettings.ActiveCar().transform.position.y + 6.0f, MeldaToSettings.ActiveCar().transform.position.z);
			transform.LookAt(lookTarget);
		}
	}
}
