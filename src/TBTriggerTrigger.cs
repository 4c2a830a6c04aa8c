/*
 * Counts colliders inside this trigger volume and notifies the behaviours collected by TBTrigger:
 * all are activated on the first entry and deactivated when the count returns to zero. With
 * carExcusive set, only colliders under the active car's transform count.
 */
using UnityEngine;

public class TBTriggerTrigger : TBAnyObjectTrigger
{
	private int					numColliders	= 0;
	
	public TBTriggerTrigger()
	{
	}
	
	private void OnTriggerEnter(Collider collider)
	{
		if (carExcusive && !TBUtilities.GameObjectContainsCollider(MeldaToSettings.ActiveCar(), collider))
		{
			return;
		}
		
		++numColliders;
		if (numColliders == 1)
		{
			foreach (TBTriggeredObjectBehaviour b in behaviours)
			{
				b.doActivate(collider.gameObject != null);
			}
		}		
	}
	
	private void OnTriggerExit(Collider collider)
	{
		if (carExcusive && !TBUtilities.GameObjectContainsCollider(MeldaToSettings.ActiveCar(), collider))
		{
			return;
		}
		
		--numColliders;
		// An unmatched exit is clamped to zero and still falls through to send deactivation.
		if (numColliders < 0)
		{
			numColliders = 0;
		}
		if (numColliders == 0)
		{
			foreach (TBTriggeredObjectBehaviour b in behaviours)
			{
				b.doDeactivate(collider.gameObject != null);
			}
		}
	}
	
}
