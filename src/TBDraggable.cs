/*
 * Lets the player drag an object while the editor is editing. A touch starts a drag that ties the
 * object's rigidbody to a kinematic handle with a FixedJoint, and the handle is moved across a
 * horizontal plane. The drag is torn down when the touch ends or editing stops. isDragging and
 * dragged carry the drag between OnDrag calls, and TBEditor.draggingObject marks it for the
 * editor. Renderer bounds are cached as an offset and a size so they follow the object; snapping,
 * dropping to the floor and the delete explosion all use them.
 */
using UnityEngine;

public class TBDraggable : TBIDraggable {

	public bool useOriginalColliderInEditor;
	public float scaleableAmount;
	public bool DropToLowest;
	public bool isLivingObject;
	/// <summary>
	/// ShouldSnapToFinger multiplies the controller's drag sphere size by this.
	/// </summary>
	public float SnapScale = 1;

	public FixedJoint dragSpring;
	public Vector3 dragPosOffset;

	protected TBGUIController controller;

	private bool isDragging;
	/// <summary>
	/// The object actually moved, which DraggingObject may make other than this; DragEnd releases
	/// that same one.
	/// </summary>
	private TBDraggable dragged;
	private Plane editPlane = new Plane();

	private Vector3 rendererOffset;
	private Vector3 rendererSize;

	private TrashcanShake shake;
	private Vector3 shakePos;
	private Quaternion shakeRot;

	void Awake() {
		controller = (TBGUIController) FindObjectOfType(typeof(TBGUIController));
	}

	void Start() {
		UpdateRendererOffset();
	}

	// Bounds of all renderers, kept as an offset from the object so they follow it.
	public Bounds RendererBounds {
		get { return new Bounds(transform.position + rendererOffset, rendererSize); }
	}

	public void UpdateRendererOffset() {
		Bounds b = new Bounds(transform.position, Vector3.zero);
		// The first renderer's bounds replace the start box, and later ones are encapsulated; with
		// no renderers, offset and size both stay zero.
		bool first = true;
		foreach (Renderer r in GetComponentsInChildren<Renderer>()) {
			if (first) {
				b = r.bounds;
				first = false;
			} else {
				b.Encapsulate(r.bounds);
			}
		}
		rendererOffset = b.center - transform.position;
		rendererSize = b.size;
	}

	// Objects no bigger than the controller's drag sphere (times SnapScale) are grabbed by their centre.
	public bool ShouldSnapToFinger() {
		// Example: extents (1,1,1) have magnitude about 1.73, so with dragSphereSize 2 and
		// SnapScale 1 this returns true.
		return RendererBounds.extents.magnitude <= controller.dragSphereSize * SnapScale;
	}

	override public bool OnDrag(TBGUIController.VirtualTouch newTouch) {
		// Outside editing, or on Ended or Canceled, DragEnd runs; it returns at once if no drag is
		// in progress.
		if (TBEditor.isEditing && newTouch.phase != TouchPhase.Ended && newTouch.phase != TouchPhase.Canceled) {
			if (isDragging) {
				DragInProgress(newTouch);
			} else {
				DragBegin(newTouch);
			}
			return true;
		}
		DragEnd(newTouch);
		return false;
	}

	protected virtual TBDraggable DraggingObject(TBGUIController.VirtualTouch newTouch) {
		return this;
	}

	// newTouch.position is the world point that was grabbed; the drag handle sits there.
	protected virtual void DragBegin(TBGUIController.VirtualTouch newTouch) {
		// Overrides may return another object, and every later step works on that one.
		dragged = DraggingObject(newTouch);
		isDragging = true;
		TBEditor.draggingObject = dragged;
		controller.disableAllOtherObjectsDuringDrag(dragged);
		TBEditor.activeEditor.PlayPickSound();

		dragged.UpdateRendererOffset();
		Rigidbody body = dragged.rigidbody;
		// The body must be non-kinematic for the joint to pull it.
		body.isKinematic = false;
		// The plane is horizontal through the grabbed point, so the handle keeps that height for
		// the whole drag.
		editPlane.SetNormalAndPosition(Vector3.up, newTouch.position);
		dragged.dragPosOffset = newTouch.position - body.worldCenterOfMass;

		GameObject dragHandle = new GameObject("Dragger");
		// The handle is kinematic, so it moves only where DragInProgress puts it, and the joint
		// carries the body along.
		dragHandle.AddComponent<Rigidbody>().isKinematic = true;
		dragHandle.transform.position = newTouch.position;
		dragged.dragSpring = dragHandle.AddComponent<FixedJoint>();
		dragged.dragSpring.connectedBody = body;
	}

	// Moves the handle to where the finger's ray meets the drag plane.
	void DragInProgress(TBGUIController.VirtualTouch newTouch) {
		// The touch is first clamped inside the usable screen with a 0.05 margin.
		Vector3 screenPos = controller.ClampMousePositionWithinUsableScreenBoundaries(newTouch.position, 0.05f);
		Ray ray = Camera.mainCamera.ScreenPointToRay(screenPos);
		float enter;
		// If the ray misses the plane, the handle stays put for this frame.
		if (editPlane.Raycast(ray, out enter)) {
			dragged.dragSpring.transform.position = ray.origin + ray.direction * enter;
		}
	}

	protected virtual void DragEnd(TBGUIController.VirtualTouch newTouch) {
		if (!isDragging) {
			return;
		}
		isDragging = false;
		Rigidbody body = dragged.rigidbody;
		if (dragged.dragSpring) {
			// The joint is disconnected before its handle object is destroyed.
			dragged.dragSpring.connectedBody = null;
			Destroy(dragged.dragSpring.gameObject);
		}
		// Clearing both velocities drops any speed the joint gave the body, so it stays where it
		// was released.
		body.velocity = Vector3.zero;
		body.angularVelocity = Vector3.zero;
		TBEditor.draggingObject = null;
		controller.reenableAllOtherObjectsAfterDrag(dragged);
	}

	// A fresh instance: dragged at once, and it joins the editor's lists.
	public void SetUpForDraggingFromShelf(TBGUIController.VirtualTouch newTouch) {
		DragBegin(newTouch);
		// Started on the editor, so the refresh does not depend on this object's lifetime.
		TBEditor.activeEditor.StartCoroutine("DeferredRefreshLists");
	}

	// Sets the object down on what is below it (only the ground when DropToLowest).
	public void DropDownToFloor() {
		// the editor's list may still hold deleted objects until it is refreshed
		if (!this || TBEditor.draggingObject == this) {
			return;
		}
		UpdateRendererOffset();
		Bounds b = RendererBounds;
		// Rays run down from the bounds centre for 1000 units, and hits on the object's own
		// colliders are skipped.
		foreach (RaycastHit hit in Physics.RaycastAll(b.center, Vector3.down, 1000)) {
			if (TBUtilities.GameObjectContainsCollider(gameObject, hit.collider)) {
				continue;
			}
			// The Ground layer always counts; other non-trigger colliders count only when
			// DropToLowest is false.
			if (hit.collider.gameObject.layer == (int) TBConstants.Layers.Ground || (!DropToLowest && !hit.collider.isTrigger)) {
				// Example: a hit at y 0.5 and a bounds bottom at 1.2 move the object down 0.7, so
				// its bottom rests on the hit.
				transform.position += Vector3.up * (hit.point.y - b.min.y);
				if (rigidbody && !rigidbody.isKinematic) {
					rigidbody.velocity = Vector3.zero;
				}
				return;
			}
		}
	}

	public void SetDeleteShake(bool shaking) {
		// The call does nothing when the shake already matches the request, so repeated calls
		// neither add a second TrashcanShake nor restore a stale pose.
		if (shaking == (shake != null)) {
			return;
		}
		if (shaking) {
			// The local pose is saved so that turning the shake off can put the object back.
			shakePos = transform.localPosition;
			shakeRot = transform.localRotation;
			shake = gameObject.AddComponent<TrashcanShake>();
		} else {
			// The shake is removed at once, before the pose is restored, so it cannot move the
			// object again.
			DestroyImmediate(shake);
			transform.localPosition = shakePos;
			transform.localRotation = shakeRot;
		}
	}

	override public void DestroyClean(bool refreshlists = true, bool showExplosion = true) {
		TBEditor editor = TBEditor.activeEditor;
		editor.PlayDeleteSound(refreshlists);
		if (showExplosion && editor.DestroyParticle) {
			// The explosion appears at the renderer bounds centre, and its object is destroyed
			// after 2 seconds.
			ParticleSystem explosion = Instantiate(editor.DestroyParticle, RendererBounds.center, Quaternion.identity) as ParticleSystem;
			explosion.Play();
			Destroy(explosion.gameObject, 2);
		}
		if (MyShelfItem) {
			MyShelfItem.RestoreItem();
		}
		// The config holder leaves the editor's list before the object is destroyed.
		editor.allItemConfigHolders.Remove(GetComponent<TBItemConfigHolder>());
		Destroy(gameObject);
		if (refreshlists) {
			// Runs on the editor, because coroutines on this destroyed object would stop.
			editor.StartCoroutine("DeferredRefreshLists");
		}
	}

	public void RemoveShadow() {
		foreach (FS_ShadowSimple shadow in GetComponentsInChildren<FS_ShadowSimple>()) {
			Destroy(shadow);
		}
	}

	// After the homing ease: the pieces' joints come back and the bodies wake.
	public void HomingAnimationFinished() {
		// Each piece's joint is restored first, then every body is woken so it responds to physics
		// again.
		foreach (TBHoming piece in GetComponentsInChildren<TBHoming>()) {
			piece.RestoreJoint();
		}
		foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>()) {
			body.WakeUp();
		}
	}
}
