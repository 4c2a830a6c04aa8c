using UnityEngine;

public class TBAnyObjectTrigger : TBTrigger
{
	// If carExclusive, objects that aren't inside the car  GameObject (by transform containment) don't trigger the trigger.
	public bool			carExcusive		= true;
}
