/*
 * Activating or deactivating broadcasts this GameObject through Messenger<GameObject> under the
 * proximity activated or deactivated message strings.
 */
using UnityEngine;

public class TBTriggeredObjectBehaviour : TBObjectBehaviour {

	public virtual void doActivate(bool editMode) {
		Messenger<GameObject>.Broadcast(TBMessageStrings.ACTIVATED_PROXIMITY_OBJECT, gameObject);
	}

	public virtual void doDeactivate(bool editMode) {
		Messenger<GameObject>.Broadcast(TBMessageStrings.DEACTIVATED_PROXIMITY_OBJECT, gameObject);
	}
}
