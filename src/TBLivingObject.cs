/*
 * An abstract base whose subclasses must implement IsActive; Start, doActivate and doDeactivate do
 * nothing unless they are overridden.
 */
using UnityEngine;

public abstract class TBLivingObject : MonoBehaviour {

	public virtual void Start() {
	}

	public abstract bool IsActive();

	public virtual void doActivate(bool editMode) {
	}

	public virtual void doDeactivate(bool editMode) {
	}
}
