/*
 * Counts collisions with this object and drives the behaviours that TBTrigger collects: all are
 * activated on the first counted contact and deactivated when the count returns to zero. With
 * carExcusive set, only colliders under the active car's transform are counted.
 */
using UnityEngine;

public class TBContactTrigger : TBAnyObjectTrigger {
	
	/// <summary>
	/// Contacts currently counted; only the 0 to 1 and 1 to 0 changes notify behaviours.
	/// </summary>
	private int					numColliders	= 0;
	
	public TBContactTrigger()
	{
	}

	void OnCollisionEnter(Collision collision) {
		if (carExcusive && !TBUtilities.GameObjectContainsCollider(MeldaToSettings.ActiveCar(), collision.collider))
		{
			return;
		}
		++numColliders;
		if (numColliders == 1)
		{
			foreach (TBTriggeredObjectBehaviour b in behaviours)
			{
				b.doActivate(collision.gameObject != null);
			}
		}
	}

	void OnCollisionExit(Collision collision)
	{
		if (carExcusive && !TBUtilities.GameObjectContainsCollider(MeldaToSettings.ActiveCar(), collision.collider))
		{
			return;
		}
		--numColliders;
		// An exit with no matching counted enter is reset to zero and sends no deactivation.
		if (numColliders < 0)
		{
			numColliders = 0;
			return;
		}
		if (numColliders == 0)
		{
			foreach (TBTriggeredObjectBehaviour b in behaviours)
			{
				b.doDeactivate(collision.gameObject != null);
			}
		}
	}
}
