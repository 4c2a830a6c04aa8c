/*
 * Spawns a scene object when a drag starts on this menu item. DragBegin first raycasts from the
 * GUI controller's camera and calls the base drag only when this item's own collider is hit.
 * DraggingObject loads the prefab named by prefabName, drops it above the ground point under the
 * touch, adds a TBDraggable if the prefab lacks one, and freezes its Y position. DragEnd undoes
 * the freeze and removes any TBDraggable it added.
 */
using UnityEngine;
using System.Collections;

public class TBDraggableMenuItem : TBDraggable 
{
	public string prefabName;
	private Camera guiCamera;
	private GameObject projectorHolder;
	/// <summary>
	/// Set only when DraggingObject had to add a TBDraggable to the spawned object; DragEnd reads
	/// it to destroy that component and then resets it.
	/// </summary>
	private bool draggingWithTemporaryDraggable;
	
	/// <summary>
	/// Height added above the ground hit point, so a touch over ground at y = 2 spawns the object
	/// at y = 12.
	/// </summary>
	private static float HeightOffsetForNewObjects = 10f; 
	
	private Rigidbody[] innerRigidbodies;
	
	override protected TBDraggable DraggingObject(TBGUIController.VirtualTouch newTouch)
	{
		GameObject newObject = Instantiate(Resources.Load(prefabName, typeof(GameObject)), transform.position, transform.rotation) as GameObject;
		
		Ray screenRay = Camera.mainCamera.ScreenPointToRay(newTouch.position);
		// Shifting 1 by the Ground layer index builds a mask that lets only that layer through; if
		// no ground lies within 1000 units, the object stays at the menu item's position.
		var layerMask = 1 << (int)TBConstants.Layers.Ground;
		RaycastHit hit;
		if (Physics.Raycast(screenRay, out hit, 1000, layerMask)) 
		{
			Vector3 newPos = hit.point;
			newPos.y += HeightOffsetForNewObjects;
			newObject.transform.position = newPos;
		} 
				
		if (newObject.rigidbody == null) {
			newObject.AddComponent("TBTemporaryRigidbodyParent");
		}
		if (newObject.GetComponent("TBDraggable") == null) {
			newObject.AddComponent("TBDraggable");
			draggingWithTemporaryDraggable = true;
		}
		
		
		RigidbodyConstraints constraints = newObject.rigidbody.constraints;
		// Freezing Y keeps the object at its spawn height while dragged; DragEnd clears the same
		// bit.
		constraints = constraints | RigidbodyConstraints.FreezePositionY; // 4 == RigidbodyConstraints.FreezePositionY
		newObject.rigidbody.constraints = constraints;
		
		controller.adjustMenuAfterObjectDrag(newObject); // for the TBToolbar to put objects on the dock if the toggle is on.
		

		return newObject.GetComponent("TBDraggable") as TBDraggable;
	}
	
	override protected void DragBegin(TBGUIController.VirtualTouch newTouch) {
		Debug.Log("TBDraggableMenuItem DragBegin " + gameObject);

		// check for an initial 'hit' so panning on the menu doesn't trigger a drag.
		guiCamera = controller.gameObject.GetComponent<Camera>();
		Ray screenRay = guiCamera.ScreenPointToRay(newTouch.position);
		var layerMask = 1 << (int)TBConstants.Layers.GUIObject;
		RaycastHit hit;
		// On a miss, or a hit on another GUI object, base.DragBegin is skipped, so panning over
		// the menu starts no drag.
		if (Physics.Raycast(screenRay, out hit, 100, layerMask)) 
		{
			if (TBUtilities.GameObjectContainsCollider(gameObject, hit.collider)) {
				Debug.Log("hit!------------------------------------------");
				base.DragBegin(newTouch);
			}
		} 
	}
	override protected void DragEnd(TBGUIController.VirtualTouch newTouch) {
		// With nothing being dragged, no cleanup runs and base.DragEnd is skipped as well.
		if (TBEditor.draggingObject == null) {
			return;
		}
		
		if (TBEditor.draggingObject.gameObject.rigidbody != null) {
			RigidbodyConstraints constraints = TBEditor.draggingObject.gameObject.rigidbody.constraints;
			// ANDing with the complement clears only FreezePositionY and leaves the other
			// constraint bits as they were.
			constraints = constraints & ~RigidbodyConstraints.FreezePositionY; // 4 == RigidbodyConstraints.FreezePositionY
			TBEditor.draggingObject.gameObject.rigidbody.constraints = constraints;
		}
		
		if (draggingWithTemporaryDraggable) {
			// Prefabs that already carried a TBDraggable keep theirs; only the one added in
			// DraggingObject is destroyed.
			Destroy(TBEditor.draggingObject.gameObject.GetComponent("TBDraggable"));
			draggingWithTemporaryDraggable = false;
		}
		
		StartCoroutine(finishDrop());
		base.DragEnd(newTouch);
	}
	
	private IEnumerator finishDrop() {
		yield return new WaitForSeconds(0.8f);
		Destroy(projectorHolder);
		projectorHolder = null;
	}
}
