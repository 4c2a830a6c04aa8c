using UnityEngine;

public class TBDraggableShelf : TBIDraggable {	
	public Vector3 dragPosOffset;
	private bool isDragging;
	
	public FixedJoint dragSpring;
	private GameObject dragHandle;
	
	private Vector3 lastScreenDragPoint;
	
	private float dragMagnifyFactor = 133; // the amount the drag should be multiplied to account for camera view angle scaling for this item.
	
	private Vector3 dragStartTouchPoint;
	private Vector3 dragStartShelfPoint;
	
	private Plane editPlane = new Plane();
	
	private TBShelfItem[] shelfItems;
	
	private float itemSize = 36.1f;
	private float itemsPerIpadScreenWidth = 5;
	private TBGUIController controller;
	
	private Vector3 dragHandleTargetPos;
	
	private float maxX = 618; 
	private float minX;
	private float leftPadding = 0.6f; // number of shelf items we need to keep to my left.
	
	private TBMainCamera tbMainCamera;
	
	public void Start() {
		controller = (TBGUIController) FindObjectOfType(typeof(TBGUIController));
		tbMainCamera = (TBMainCamera) FindObjectOfType(typeof(TBMainCamera));
		TBShelfSetup shelfSetup = (TBShelfSetup) FindObjectOfType(typeof(TBShelfSetup));
		
		int numItems = shelfSetup.itemConfigs.Length;
		
		
				
		
		Debug.Log("before aspect adjustment, minX = " + minX + ", maxX = " + maxX);
		
		float aspectXDiff = Camera.mainCamera.aspect - 1.333f;
		float aspectXDiffToXPixel = 72; // number of pixels to adjust for 1.77 aspect ratio.
		maxX -= aspectXDiff * aspectXDiffToXPixel;
		
		float cameraYaspect = Camera.mainCamera.aspect * 0.75f;
		minX = maxX - numItems * itemSize + itemsPerIpadScreenWidth * cameraYaspect * itemSize - itemSize * leftPadding;
		
		Debug.Log("after aspect adjustment, minX = " + minX + ", maxX = " + maxX);
	}
	
	override public bool OnDrag(TBGUIController.VirtualTouch newTouch) {
		if (TBEditor.isEditing) {
			if ( ! isDragging) {
				DragBegin(newTouch);
				// eat the drag touch
				return true;
			} else {
				if (newTouch.phase == TouchPhase.Moved || newTouch.phase == TouchPhase.Stationary) {
					DragInProgress(newTouch);
					// eat the drag touch
					return true;
				} else if (newTouch.phase == TouchPhase.Ended || newTouch.phase == TouchPhase.Canceled) {
					DragEnd(newTouch);
					return false;  // drag isn't over yet, this allows for claiming the touch at end of drag to make a spoiler toggle.
				} else {
					Debug.LogWarning("what phase is this? " + newTouch.phase);
					return false;  // don't eat the touch, could be a panel prep being stolen by the menu.
				}
			}
		} else {
			return false;
		}
	}
	
	virtual protected void DragBegin(TBGUIController.VirtualTouch newTouch) {
		Debug.Log("shelf DragBegin " + newTouch.position + " at frame: " + Time.frameCount);
		
		if (isDragging) {
			//exit when already dragging this thing.
			return;
		}
		
		rigidbody.isKinematic = false;
		
		isDragging = true;
		
		if (dragHandle) {
			Destroy(dragHandle);
			dragHandle = null;
		}
		
		dragHandle = new GameObject("Dragger");
		dragHandle.AddComponent("Rigidbody"); // for the dragger to add force to the dragged item.
		dragHandle.rigidbody.isKinematic = true;
		
		
		// set drag plane so new drags on new touch positions can come from wherever rather than touch needing to hit the current item.
		
		
		Vector3 planeMarker = newTouch.position;
		// get original shelf y
		Vector3 shelfCenter = rigidbody.worldCenterOfMass;
		planeMarker.y = shelfCenter.y;
		planeMarker.z = shelfCenter.z;
		editPlane.SetNormalAndPosition(Vector3.up, planeMarker);
		
		// set drag dot Y&Z point to current shelf Y&Z to account for drifting
		dragHandle.transform.position = dragHandleTargetPos = shelfCenter;
		
		// adjust drag touch by offset point from touch to drag handle.
		dragPosOffset = newTouch.position - shelfCenter;
		dragPosOffset.y = 0;
		dragPosOffset.z = 0;
		
		dragStartTouchPoint = newTouch.position;
		dragStartShelfPoint = shelfCenter;
		
		dragSpring = dragHandle.AddComponent<FixedJoint>();
		dragSpring.connectedBody = rigidbody;
	}	
	
	void FixedUpdate() {
		if (dragHandle) {
			
			// this gets the drag object to lerp to wherever it's supposed to be.				
			float lerpFactor = Time.fixedDeltaTime * tbMainCamera.smoothing;
			Vector3 currentPos = dragHandle.transform.position;
			dragHandle.transform.position = Vector3.Lerp(currentPos, dragHandleTargetPos, lerpFactor);
			
			if (!isDragging && Vector3.Distance(dragHandle.transform.position, dragHandleTargetPos) < 0.1) {
				Destroy(dragHandle);
				dragHandle = null;
			} else {
				if (shelfItems == null) {
					shelfItems = GetComponentsInChildren<TBShelfItem>();	
				}
				
				foreach(TBShelfItem shelfItem in shelfItems) {
				}
			}
		}
	}	
	
	virtual protected void DragInProgress(TBGUIController.VirtualTouch newTouch) {
		if (!isDragging) {
			return;
		}
		
		if (dragHandle == null) {
			// sometimes there's a timing error.
			Debug.LogWarning("how can we get a drag in progress with no drag handle? this makes no sense.");
			return;
		}
		
		Vector3 diff = newTouch.position - dragStartTouchPoint;
		diff = diff/Camera.mainCamera.pixelHeight;
		
		Vector3 newPos = dragStartShelfPoint + diff * dragMagnifyFactor;
		newPos.y = dragStartShelfPoint.y;
		newPos.z = dragStartShelfPoint.z;
		
		// clamp to min and max.
		newPos.x = Mathf.Clamp(newPos.x, minX, maxX);
		
		dragHandleTargetPos = newPos;
	}
	
	virtual protected void DragEnd(TBGUIController.VirtualTouch newTouch) {		
		if (!isDragging) {
			return;
		}
		isDragging = false;
		TBEditor.draggingObject = null;
		
		controller.ForceNewDrag(null, newTouch);
	}

	
}
