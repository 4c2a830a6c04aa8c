/*
 * Base for draggable objects: default OnDrag reports unhandled, DestroyClean does nothing.
 */
using UnityEngine;

public class TBIDraggable : MonoBehaviour {

	public TBShelfItem MyShelfItem;

	virtual public bool OnDrag (TBGUIController.VirtualTouch newTouch) { return false; }
	
	virtual public void DestroyClean (bool refreshlists = true, bool showExplosion = true)  {}
}
