/*
 * Keeps two radius fields but only logs an error on Start that points to TBTriggerTrigger instead.
 */
using UnityEngine;

public class TBProximityTrigger : TBTrigger {
	
	public float		activateRadius = 10.0f;
	public float		deactivateRadius = -1.0f;
	
	public TBProximityTrigger()
	{
	}

	private void Start()
	{
		Debug.LogError("TBProximityTrigger is deprecated. Use TBTriggerTrigger with a properly sized collider instead.");
	}

}
