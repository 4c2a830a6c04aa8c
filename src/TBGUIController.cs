/*
 * Turns one touch, or the mouse treated as a touch, into button taps, shelf scrolling and item
 * grabs, object dragging and deleting, and camera panning. It also runs the white fade when the
 * level starts or leaves, the shelf open and close animations with the buttons shown in play and
 * edit mode, and the bomb countdown that deletes everything. Update handles things in a fixed
 * order: it waits for frame times to settle, fades, handles Escape, builds the mouse touch, offers
 * taps to buttons, scrolls the shelf, and then either drags or pans.
 * TBEditor.buttonInputSystemBusy blocks input while the shelf animates. AnimateShelf and
 * AnimateSpecialAway set it, and SetPositionsForShelfStuff clears it after the clip length.
 */
using UnityEngine;
using System.Collections;

public class TBGUIController : MonoBehaviour
{
	/// <summary>
	/// Scales the pan in OnDrag after the finger offset has been divided by the camera's pixel
	/// height and multiplied by the pinch level.
	/// </summary>
	public float panMultiplier = 131.0f;
	/// <summary>
	/// Degrees of y rotation applied for each unit of the twist gesture's DeltaRotation in OnTwist.
	/// </summary>
	public float twistMultiplier = 2.0f;
	public float dragPanMultiplier = 1.0f;
	/// <summary>
	/// Seconds, multiplied by zoomScaleLevel, that a touch must be held before Update tries to pick
	/// an object. Delete mode skips this wait.
	/// </summary>
	private float longPressDelay = .1f;
	/// <summary>
	/// Pixel distance the finger must move before a pan starts. Awake squares it, and OnDrag
	/// multiplies it by screenSizeMultiplier.
	/// </summary>
	private float longDragThreshold = 10.0f;
	/// <summary>
	/// Radius of the fallback sphere cast in HandleRaycastHit, multiplied by zoomScaleLevel.
	/// </summary>
	public float dragSphereSize = 15.0f;

	/// <summary>
	/// Start looks up each button by child name. A button stays null if its child is missing, and
	/// Update skips null or inactive buttons when it offers taps.
	/// </summary>
	private TBGUITappable driveEditToggleButton = null;
	private TBGUITappable viewToggleButton = null;
	private TBGUITappable shelfToggleButton = null;
	private TBGUITappable deleteButton = null;
	private TBGUITappable bombButton = null;
	private TBGUITappable goHomeButton = null;
	private TBGUITappable goBackButton = null;
	private TBGUITappable restoreButton = null;
	private TBGUIScrollable shelfScrollable = null;

	/// <summary>
	/// True while the shelf is open. It changes together with the AnimateShelf calls and picks the
	/// lower y bound in ClampMousePositionWithinUsableScreenBoundaries.
	/// </summary>
	public bool menuShowing = false;

	// Camera Control-----------------------------------------------------
	[HideInInspector]
	public float zoomScaleLevel = 1.0f;
	/// <summary>
	/// Fetched from the main camera in Awake, so Start can set its follow target.
	/// </summary>
	private TBMainCamera tbMainCamera = null;
	/// <summary>
	/// previousPanPosition is where the last pan step was measured from. startPanPosition is where
	/// the touch began and is used only for the pan threshold test.
	/// </summary>
	private Vector3 previousPanPosition = new Vector3();
	private Vector3 startPanPosition;
	/// <summary>
	/// Set once a drag passes the threshold. While it is set, TrySetDraggingObject will not pick.
	/// It is cleared on touch end or cancel, and by reenableAllOtherObjectsAfterDrag.
	/// </summary>
	private bool isPanning = false;
	// -------------------------------------------------------------------
	private ArrayList nonDraggingBodies = null;
	private float longDragThresholdSqr;
	/// <summary>
	/// Equals dpi divided by screen height. At 160 dpi and 768 px this is about 0.208, so the
	/// squared threshold of 100 becomes about 20.8 squared pixels, roughly 4.6 px of movement.
	/// </summary>
	private float screenSizeMultiplier;

	// Pop out menu from left side of screen
	public float shelfDragLimitOffset = 0;
	public ParticleSystem BombParticle;

	// All Animations for the shelf stuff
	public Animation ShelfBackgroundAnim;
	public Animation ShelfItemsAnim;
	public Animation ShelfToggleButtonAnim;
	public Animation ShelfArrowAnim;

	// for those transition popups
	public GameObject whiteBackdrop;
	/// <summary>
	/// These states are cached in Start. AnimateShelf and AnimateSpecialAway use them without null
	/// checks, so the shelf Animation fields must be assigned before either runs.
	/// </summary>
	private AnimationState backgroundState;
	private AnimationState itemsState;
	private AnimationState buttonAwayMinState;
	private AnimationState buttonAwayNormalState;
	private AnimationState buttonAwayFullState;
	private AnimationState arrowState;

	public GameObject trashCanClosed;
	public Transform trashCanOpen;

	/// <summary>
	/// Screen height divided by 768. On a 1536-pixel-tall screen it is 2, so the upward pull needed
	/// to grab a shelf item grows from 100 to 200 pixels.
	/// </summary>
	private float RefScale;
	public static float RefScreenHeight = 768.0f;

	private Transform MyTransform;

	/// <summary>
	/// Starts at Loading. The fade does not begin until Update finds the frame time has settled.
	/// </summary>
	private DisplayState displayState = 0;
	/// <summary>
	/// Seconds for a full alpha change. At 60 fps, each frame moves alpha by about 0.067.
	/// </summary>
	private float fadeTime = 0.25f;

	private float backdropMatAlpha = 1.0f;

	/// <summary>
	/// OnDrag also checks this flag, so panning is blocked as well as dragging.
	/// </summary>
	public bool waitingForShelfDecision = false; // Waiting for player to see the shelf splash and decide to tap it for shelf

	/// <summary>
	/// The draggable held by the current touch. While it is set, shelf scrolling and camera panning
	/// are skipped and each touch goes to its OnDrag.
	/// </summary>
	private TBDraggable currentTBD = null;

	private Material backdropMat = null;

	/// <summary>
	/// Set when a touch ends, so the first Moved of the next pan only re-bases previousPanPosition
	/// instead of jumping the camera by the gap between touches.
	/// </summary>
	private bool resetPanPos = false;

	// touch variables
	VirtualTouch curTouch = new VirtualTouch();
	private float touchTime = 0;
	/// <summary>
	/// Stays true from the mouse-down frame until ResetMouseTouch sees the mouse-up frame, so the
	/// release frame is still handled as Ended.
	/// </summary>
	private bool hasMouseTouch = false;
	/// <summary>
	/// Result of shelfScrollable.OnScroll. While true it suppresses new taps on Began and blocks
	/// picking and panning.
	/// </summary>
	private bool isScrolling = false;
	private Vector3 prevMousePos = new Vector3();
	/// <summary>
	/// Shelf item under the finger while scrolling, with the time and screen point where it was
	/// first touched. These decide when the item is pulled off the shelf.
	/// </summary>
	TBShelfItem curShelfItem = null;
	float itemPickStartTime = 0.0f;
	Vector3 itemPickStartPos = Vector3.zero;
	/// <summary>
	/// Passed by ref to every TapButton call. A value of -1 means no button claims the touch, and
	/// only then can the shelf scroll, objects be picked or the pinch zoom.
	/// </summary>
	public static int curTapIndex = -1;
	/// <summary>
	/// Starts true, so nothing is picked until a Began resets it. Panning, pinching or moving more
	/// than 150 squared pixels on a shelf item sets it again.
	/// </summary>
	private bool bMovedFingerTooMuch = true;

	public enum Alignment
	{
		Left = 0,
		Right,
		Center
	};

	private enum DisplayState
	{
		Loading = 0,
		Entering,
		Leaving
	};

	/// <summary>
	/// A mutable copy of Touch, so mouse input takes the same path and the position can be replaced
	/// by a world point. rawPosition keeps the original screen point only for real touches; the
	/// mouse path leaves it unset.
	/// </summary>
	public struct VirtualTouch { 
		public Vector3 position;
		public Vector3 rawPosition;
		public Vector2 deltaPosition;
		public float deltaTime;
		public TouchPhase phase;
		public int touchIndex;

		public VirtualTouch (Touch value) {
			this.position = value.position;
			this.rawPosition = value.position;
			this.deltaPosition = value.deltaPosition;
			this.deltaTime = value.deltaTime;
			this.phase = value.phase;
			this.touchIndex = value.fingerId;
		}

		/// <summary>
		/// Lets Input.GetTouch(0) be assigned straight to curTouch in Update.
		/// </summary>
		public static implicit operator VirtualTouch(Touch value)
		{
			return new VirtualTouch(value);
		}
	}

	void Awake()
	{
		tbMainCamera = Camera.mainCamera.GetComponent<TBMainCamera>();
		longDragThresholdSqr = longDragThreshold * longDragThreshold;
		// Screen.dpi reports 0 when the device's density is unknown, so 160 is used instead.
		float dpi = (Screen.dpi == 0 ? 160 : Screen.dpi);
		screenSizeMultiplier = dpi / Screen.height;
		RefScale = Screen.height / RefScreenHeight;
	}

	private float[] frames = new float[5];
	private int framesAmount = 0;
	private int framesIndex = 0;
	private float prevAvgFrameTime = 0;

	/// <summary>
	/// Picks the player car, poses the shelf animations at their last frame, finds the buttons and
	/// hides the delete, bomb and back buttons. Awake must already have set tbMainCamera.
	/// </summary>
	void Start()
	{
		MyTransform = transform;

		// Hiding cars
		GameObject car1 = GameObject.Find ("CarWithCharacter");
		GameObject car2 = GameObject.Find ("CarWithCharacter2");
		// Only one of the two cars stays active. The kept one becomes the settings car and the
		// camera's follow target. Both Find results are used without null checks.
		if (MeldaToSettings.chosenPlayerObjectName == "CarWithCharacter2") {
			car1.SetActive(false);
			
			// set the car correctly
			MeldaToSettings.setCar(car2);
			tbMainCamera.follow = car2;
		} else {
			car2.SetActive(false);
	
			// set the car correctly
			MeldaToSettings.setCar(car1);
			tbMainCamera.follow = car1;
		}

		if(ShelfBackgroundAnim != null) {
			// setup the bg animation
			backgroundState = ShelfBackgroundAnim["ShelfBackground"];
			backgroundState.enabled = true;
			backgroundState.normalizedTime = 1.0f;
			ShelfBackgroundAnim.Sample();
			backgroundState.enabled = false;
		
			// With a wait of 0, this refreshes the cached screen positions after the first frame
			// ends and clears the busy flag.
			StartCoroutine(SetPositionsForShelfStuff(0.0f));
		}
		if(ShelfItemsAnim != null) {
			// setup the animation for the items in the background
			itemsState = ShelfItemsAnim["ShelfItems"];
			itemsState.enabled = true;
			itemsState.normalizedTime = 1.0f;
			ShelfItemsAnim.Sample();
			itemsState.enabled = false;
		}
		if(ShelfToggleButtonAnim != null) {
			// setup the animation for the button that goes away if the shelf changes
			buttonAwayMinState = ShelfToggleButtonAnim["ShelfToggleAwayMin"];
			buttonAwayFullState = ShelfToggleButtonAnim["ShelfToggleAwayFull"];
			buttonAwayNormalState = ShelfToggleButtonAnim["ShelfToggleAwayNormal"];
			buttonAwayFullState.enabled = true;
			buttonAwayFullState.normalizedTime = 1.0f;
			ShelfToggleButtonAnim.Sample();
			buttonAwayFullState.enabled = false;
		}
		if(ShelfArrowAnim != null) {
			// setup the animation for the arrows on the shelf
			arrowState = ShelfArrowAnim["ShelfArrow"];
			arrowState.enabled = true;
			arrowState.normalizedTime = 1.0f;
			ShelfArrowAnim.Sample();
			arrowState.enabled = false;
		}
		
		{
			// Each block below looks up one child by name and keeps its component, leaving the
			// field null when the child is absent.
			Transform tr = MyTransform.Find("DriveEditToggleButton");
			if (tr != null)
			{
				driveEditToggleButton = tr.GetComponent<TBGUITappable>();
			}
		}
		{
			Transform tr = MyTransform.Find("ShelfToggleButton");
			if (tr != null)
			{
				shelfToggleButton = tr.GetComponent<TBGUITappable>();
			}
		}
		{
			Transform tr = MyTransform.Find("DeleteButton");
			if (tr != null)
			{
				deleteButton = tr.GetComponent<TBGUITappable>();
			}
		}
		{
			Transform tr = MyTransform.Find("BombButton");
			if (tr != null)
			{
				bombButton = tr.GetComponent<TBGUITappable>();
			}
		}
		{
			Transform tr = MyTransform.Find("GoHomeButton");
			if (tr != null)
			{
				goHomeButton = tr.GetComponent<TBGUITappable>();
			}
		}
		{
			Transform tr = MyTransform.Find("GoBackButton");
			if (tr != null)
			{
				goBackButton = tr.GetComponent<TBGUITappable>();
			}
		}
		{
			Transform tr = MyTransform.Find("RestoreButton");
			if (tr != null)
			{
				restoreButton = tr.GetComponent<TBGUITappable>();
			}
		}
		{
			Transform tr = MyTransform.Find("ShelfRoot");
			if (tr != null)
			{
				shelfScrollable = tr.GetComponent<TBGUIScrollable>();
			}
		}

		if (shelfScrollable)
		{
			float shelfDragLimitAdjust = 1.333f; // scale some item a certain height up so that it fits OffsetY from the bottom of the screen
			// For example, an on-screen height of 150 gives 199.95 here.
			shelfDragLimitOffset = shelfScrollable.onScreenSize.y * shelfDragLimitAdjust;
		}

		if (deleteButton) { deleteButton.gameObject.SetActive(false); }
		if (bombButton) { 
			// Moves BombParticle one level up in the hierarchy before the bomb button is hidden.
			// Transform.parent keeps the world placement when the parent changes.
			BombParticle.transform.parent = BombParticle.transform.parent.parent;
			bombButton.gameObject.SetActive(false); 
		}
		if (goBackButton) { goBackButton.gameObject.SetActive(false); }
	}

	/// <summary>
	/// A direct hit on a rigidbody that has a TBDraggable returns that draggable at once. Otherwise
	/// a sphere sweep along the ray looks for the snap-to-finger draggable whose centre of mass is
	/// nearest the hit point. It returns null if none qualifies, and newTouch.position then keeps
	/// its screen value.
	/// </summary>
	TBDraggable HandleRaycastHit(ref VirtualTouch newTouch, Ray ray, RaycastHit hit)
	{
		Rigidbody rigidbody = hit.rigidbody;

		if (rigidbody != null)
		{
			TBDraggable draggable = rigidbody.GetComponent<TBDraggable>();
			if (draggable != null)
			{
				if(!draggable.ShouldSnapToFinger()) {
					// This makes the point where the finger landed the point of reference for grabbing
					newTouch.position = hit.point;
				} else {
					// This snaps objects around to the center
					newTouch.position = rigidbody.worldCenterOfMass;

					// Now because we can move the object in the x and z plane only, we have
					// 	to set the y value to be at the top of the object
					newTouch.position.y = draggable.RendererBounds.min.y;
				}
				return draggable;
			}
		}

		// The sweep lets a touch slightly off a small object still catch it. Only snap-to-finger
		// draggables qualify here, and each accepted one also moves the touch point to its centre.
		RaycastHit[] sphereHits = Physics.SphereCastAll(ray, dragSphereSize * zoomScaleLevel, 1000f);

		TBDraggable returnVal = null;
		float closestDistance = float.PositiveInfinity;
		for (int i = 0; i < sphereHits.Length; ++i)
		{
			rigidbody = sphereHits[i].rigidbody;

			if (rigidbody != null)
			{
				TBDraggable draggable = rigidbody.GetComponent<TBDraggable>();
				if (draggable != null && draggable.ShouldSnapToFinger())
				{
					// Squared distances avoid a square root. Because the start value is infinity,
					// the first candidate always wins until a nearer one appears.
					float sqrDist = (rigidbody.worldCenterOfMass - hit.point).sqrMagnitude;
					if (sqrDist < closestDistance)
					{
						closestDistance = sqrDist;
						returnVal = draggable;

						newTouch.position = rigidbody.worldCenterOfMass;
						newTouch.position.y = draggable.RendererBounds.min.y;
					}
				}
			}
		}

		return returnVal;
	}
	
	/// <summary>
	/// Picks only when the shelf splash is not waiting, no pan is under way and nothing is held.
	/// newTouch is curTouch by ref, so after a hit its position is a world point for the rest of
	/// the frame.
	/// </summary>
	void TrySetDraggingObject(ref VirtualTouch newTouch)
	{
		if (!waitingForShelfDecision && !isPanning && currentTBD == null) // Can't drag when waiting for shelf decision (splash screen has comeup)
		{
			Ray ray = Camera.mainCamera.ScreenPointToRay(newTouch.position);
			RaycastHit hit;
			// One bit for the GUIObject layer, inverted, so the ray hits every other layer and GUI
			// objects in front of the scene never block picking.
			LayerMask layermask = (1 << (int)TBConstants.Layers.GUIObject);
			LayerMask inverseLayermask = ~layermask;
			if (Physics.Raycast(ray, out hit, 1000, inverseLayermask))
			{
				currentTBD = HandleRaycastHit(ref newTouch, ray, hit);
			}
		}
	}

	/// <summary>
	/// Entering fades alpha to 0, then hides the backdrop and enables the two testing flags.
	/// Leaving fades to 1, then clears them and loads the Menu scene. Nothing happens while Loading
	/// or while the backdrop is inactive, so the fade stops once the backdrop is hidden.
	/// </summary>
	private void UpdateFadeBackdrop()
	{
		if (whiteBackdrop == null || !whiteBackdrop.activeInHierarchy || displayState == DisplayState.Loading) { return; }

		if (backdropMat == null) {
			// Fetched on the first fading frame, because a backdrop that is never shown never
			// needs its material.
			backdropMat = whiteBackdrop.renderer.material;
		}

		if (displayState == DisplayState.Entering) {
			// Clamp01 lands alpha exactly on 0 or 1, so the equality checks below can become true.
			backdropMatAlpha = Mathf.Clamp01(backdropMatAlpha - Time.deltaTime / fadeTime);
		} else if (displayState == DisplayState.Leaving) {
			backdropMatAlpha = Mathf.Clamp01(backdropMatAlpha + Time.deltaTime / fadeTime);
		}

		Color c = new Color(1,1,1,1);
		c.a = backdropMatAlpha;
		backdropMat.color = c;

		if (displayState == DisplayState.Entering && backdropMatAlpha == 0)
		{
			whiteBackdrop.SetActive(false);
			
			TBSystemSettings.allowAATesting = true;
			TBSystemSettings.allowDeviceLevelTesting = true;
		}
		else if (displayState == DisplayState.Leaving && backdropMatAlpha == 1)
		{
			TBSystemSettings.allowAATesting = false;
			TBSystemSettings.allowDeviceLevelTesting = false;
			
			// load the menu here:
			Application.LoadLevel("Menu");
		}

	}

	/// <summary>
	/// Input is handled only after the fade step and only while the editor is not deleting all
	/// items.
	/// </summary>
	void Update()
	{
		// Keeps a ring of the last 5 frame times. framesIndex wraps from 4 to 0, and framesAmount
		// stops at 5, so early averages divide only by the frames filled so far. Entering starts
		// once 5 frames are in and either 3 seconds have passed or the frame is under 0.1 s with
		// the average near the previous one.
		if (displayState == DisplayState.Loading)
		{
			// Sample 5 framerate rate
			this.framesAmount = Mathf.Min(5, this.framesAmount+1);
			this.frames[framesIndex] = Time.deltaTime;
			this.framesIndex++;
			if (this.framesIndex > 4) {
				this.framesIndex = 0;
			}

			float avgFrameTime = 0f;
			for (int i = 0; i < this.framesAmount; ++i) {
				avgFrameTime += this.frames[i];
			}
			avgFrameTime = avgFrameTime / this.framesAmount;
			
			// Then check to see if it's stabilized
			if (this.framesAmount == 5) {
				if (Time.timeSinceLevelLoad > 3f || ((Time.deltaTime < 0.1f) &&
                 (TBUtilities.ApproxEqual(this.prevAvgFrameTime, avgFrameTime, 0.01f))))
					displayState = DisplayState.Entering;


			}

			this.prevAvgFrameTime = avgFrameTime;
		}

		UpdateFadeBackdrop();

		// The fade above keeps running, but all touch handling stops for the frame.
		if (TBEditor.activeEditor.DeletingAllItems)
		{
			return;
		}

		zoomScaleLevel = tbMainCamera.pinchLevel;

		int touchCount = 0;
		// Only the first finger is tracked, and touchCount keeps the real count for the
		// multi-touch checks. The mouse is used only when there are no touches.
		if (Input.touchCount > 0)
		{
			curTouch = Input.GetTouch(0);
			touchCount = Input.touchCount;
		} else if (Input.GetMouseButtonDown(0)) {
			hasMouseTouch = true;
		}

		// Escape counts only with no finger or mouse down and no animation running. In edit mode
		// it does what the back button does; otherwise it does what the home button does.
		if (touchCount == 0 && !hasMouseTouch && Input.GetKeyDown(KeyCode.Escape))
		{
			if (TBEditor.buttonInputSystemBusy == false) {

				if(TBEditor.isEditing) {
					goBackButton.gameObject.SetActive(false);

					MeldaToSettings.musicPlayer.ExitEditMode();

					TBEditor.DeactivateEditingMode();
					tbMainCamera.SwitchToDrivingCamera(tbMainCamera.chosenPOV);

					if (TBEditor.activeEditor.levelIsEditable) {
						if(menuShowing) {
							AnimateShelf(true,false,true);
						} else {
							AnimateSpecialAway(true);
						}
						menuShowing = false;
					}
					
					if (TBEditor.deleteMode) {
						TBEditor.activeEditor.SetDeleteMode(false);
					}

					trashCanClosed.SetActive(true); 
					trashCanOpen.gameObject.SetActive(false);
					
					deleteButton.gameObject.SetActive(false);
					bombButton.gameObject.SetActive(false);

					ShutOffDeleteStuff();

				} else {
					if(restoreButton != null) {
						restoreButton.gameObject.SetActive(false);
					}
					if(driveEditToggleButton != null) {
						driveEditToggleButton.gameObject.SetActive(false);
					}
					if(goHomeButton != null) {
						goHomeButton.gameObject.SetActive(false);
					}

					MeldaToSettings.musicPlayer.ExitEditMode();
					MeldaToSettings.musicPlayer.stopExtraMusicLayer();

					if (whiteBackdrop != null) {
						whiteBackdrop.SetActive(true);
						displayState = DisplayState.Leaving;	
					} else {
						Application.LoadLevel("Menu");
					}
				}
			}
		}

		// Builds a touch from the mouse. deltaPosition is the previous point minus the current
		// one, and the phase comes from the button events or from whether the mouse moved.
		if (hasMouseTouch)
		{
			touchCount = 1;
			curTouch = new VirtualTouch();
			curTouch.position = Input.mousePosition;
			curTouch.deltaPosition = prevMousePos - curTouch.position;
			curTouch.touchIndex = 0;
			prevMousePos = curTouch.position;
			curTouch.deltaTime = Time.deltaTime;

			if (Input.GetMouseButtonDown(0)) {
				curTouch.phase = TouchPhase.Began;
			}
			else if (Input.GetMouseButtonUp(0)) {
				curTouch.phase = TouchPhase.Ended;
			}
			else if (curTouch.deltaPosition != Vector2.zero) {
				curTouch.phase = TouchPhase.Moved;
			}
			else {
				curTouch.phase = TouchPhase.Stationary;
			}
		}

		bool shelfItemGrabbed = false;
		if (touchCount > 0 && !TBEditor.buttonInputSystemBusy)
		{
			// Taps are offered on a single-touch Began that is not scrolling, and on any Ended or
			// Canceled so a button can finish a tap it started. Every active button sees the same
			// touch and the shared curTapIndex.
			if ((touchCount == 1 && !isScrolling && curTouch.phase == TouchPhase.Began) || curTouch.phase == TouchPhase.Ended || curTouch.phase == TouchPhase.Canceled) {
				if (this.driveEditToggleButton != null && this.driveEditToggleButton.gameObject.activeInHierarchy) {
					this.driveEditToggleButton.TapButton(curTouch, ref curTapIndex);
				}
				if (this.viewToggleButton != null && this.viewToggleButton.gameObject.activeInHierarchy) {
					this.viewToggleButton.TapButton(curTouch, ref curTapIndex);
				}
				if (this.shelfToggleButton != null && this.shelfToggleButton.gameObject.activeInHierarchy) {
					this.shelfToggleButton.TapButton(curTouch, ref curTapIndex);
				}
				if (this.deleteButton != null && this.deleteButton.gameObject.activeInHierarchy) {
					this.deleteButton.TapButton(curTouch, ref curTapIndex);
				}
				if (this.bombButton != null && this.bombButton.gameObject.activeInHierarchy) {
					this.bombButton.TapButton(curTouch, ref curTapIndex);
				}
				if (this.goHomeButton != null && this.goHomeButton.gameObject.activeInHierarchy) {
					this.goHomeButton.TapButton(curTouch, ref curTapIndex);
				}
				if (this.goBackButton != null && this.goBackButton.gameObject.activeInHierarchy) {
					this.goBackButton.TapButton(curTouch, ref curTapIndex);
				}
				if (this.restoreButton != null && this.restoreButton.gameObject.activeInHierarchy) {
					this.restoreButton.TapButton(curTouch, ref curTapIndex);
				}
			}

			// shelfScrollable is used without a null check here, so it must exist whenever editing
			// is on.
			if(curTapIndex == -1 && currentTBD == null && TBEditor.isEditing) { // Must not have anything selected for this
				isScrolling = shelfScrollable.OnScroll(curTouch);
				if (isScrolling) {
					if (curShelfItem == null) {
						// Takes the first item whose screen point is within its on-screen radius
						// of the touch. It is chosen only once for each scroll gesture.
						foreach(TBShelfItem shelfItem in shelfScrollable.items) {
							Vector3 screenPos = camera.WorldToScreenPoint(shelfItem.MyTransform.position);
							if((curTouch.position - screenPos).sqrMagnitude <= shelfItem.onScreenRadiusSqr) {
								curShelfItem = shelfItem;
								itemPickStartTime = Time.time;
								itemPickStartPos = curTouch.position;
								bMovedFingerTooMuch = false;
								break;
							}
						}
					}

					if (curShelfItem) {
						float sqrDistance = (itemPickStartPos - curTouch.position).sqrMagnitude;
						// 150 squared pixels is about 12.2 pixels of movement from where the item
						// was first touched.
						if(sqrDistance > 150f) {
							bMovedFingerTooMuch = true;
						}

						// Grabs when the finger has risen more than 100 × RefScale pixels above
						// its start, or has stayed still for over 0.33 s. At RefScale 1, a start
						// at y 50 and a finger at y 160 grabs.
						if((curTouch.position.y > (itemPickStartPos.y + 100f*RefScale)) || (!bMovedFingerTooMuch && (itemPickStartTime + .33f < Time.time))) {
							shelfItemGrabbed = curShelfItem.GrabObjectFromShelf(curTouch.position);
							// A successful grab clears the pick state and stops scrolling, so the
							// drag stage below can run in this same frame.
							if (shelfItemGrabbed) {
								itemPickStartTime = 0f;
								curShelfItem = null;
								isScrolling = false;
								shelfScrollable.StopScrolling();
							}
						}
					}
				} else {
					itemPickStartTime = 0f;
					curShelfItem = null;
				}
			}
		}

		// The drag or pan stage. It runs only in edit mode, with no scroll and no button claiming
		// the touch.
		if (!isScrolling && curTapIndex == -1 && TBEditor.isEditing && touchCount > 0) {
			if (currentTBD == null && !shelfItemGrabbed && !bDeleteCountDown && touchCount < 2)
			{
				// Starts the long-press timer on Began. In delete mode the timer expires at once,
				// so one tap picks the object to delete.
				if(curTouch.phase == TouchPhase.Began) {
					bMovedFingerTooMuch = false;
					touchTime = Time.time + longPressDelay*zoomScaleLevel;
					if(TBEditor.deleteMode) {
						touchTime = Time.time;
					}
				}


				// After the timer, picking is tried each frame until something is caught, the
				// finger pans or pinches, or the touch ends.
				if (touchTime <= Time.time && !bMovedFingerTooMuch && curTouch.phase != TouchPhase.Ended && curTouch.phase != TouchPhase.Canceled) {
					TrySetDraggingObject(ref curTouch);
				}
			}

			if (currentTBD != null && !TBEditor.deleteMode)
			{
				// Returning false ends the drag. In delete mode a picked object is never dragged.
				if (!currentTBD.OnDrag(curTouch))
				{
					currentTBD = null;
				}
			}

			// Deletes on release only if a fresh pick at the release point finds the same object,
			// so sliding off cancels. currentTBD is cleared first because TrySetDraggingObject
			// picks only when nothing is held.
			if (touchCount < 2 && currentTBD != null && TBEditor.deleteMode && !bDeleteCountDown) {
				if(curTouch.phase == TouchPhase.Ended || curTouch.phase == TouchPhase.Canceled) {
					
					TBDraggable previousDraggable = currentTBD;
					currentTBD = null; // Needs to stop dragging so we can check for delete stuff
					TrySetDraggingObject(ref curTouch);
					if(currentTBD == previousDraggable) {
						currentTBD.DestroyClean(true);
					}
					currentTBD = null;
					// Delete the object!!
				}
			}

			if (currentTBD == null)
			{
				OnDrag(curTouch);
			}
		}

		// Runs last, so the mouse-up frame has already been handled as Ended.
		ResetMouseTouch();
	}

	void ResetMouseTouch()
	{
		if (hasMouseTouch)
		{
			if (Input.GetMouseButtonUp(0))
			{
				hasMouseTouch = false;
			}
		}
	}

	/// <summary>
	/// Sets the held object directly, skipping the long-press pick. From the next Update on, the
	/// drag stage passes touches to it.
	/// </summary>
	public void ForceNewDrag(TBDraggable newDragObject, TBGUIController.VirtualTouch newTouch) {
		currentTBD = newDragObject;
	}

	public void disableAllOtherObjectsDuringDrag(TBDraggable draggable)
	{
	}

	public void reenableAllOtherObjectsAfterDrag(TBDraggable draggable)
	{
		// Clears isPanning so the next long press can pick again.
		isPanning = false;
	}
	
	/// <summary>
	/// Pans only in edit mode, when no IMGUI control is active and nothing is being dragged. After
	/// the first threshold crossing, each Moved pans by the movement since the last step.
	/// </summary>
	void OnDrag(VirtualTouch touch)
	{
		if (!TBEditor.isEditing || GUIUtility.hotControl != 0) { return; }
		if (TBEditor.draggingObject == null && !waitingForShelfDecision)
		{
			switch (touch.phase)
			{
			case TouchPhase.Began:
				previousPanPosition = startPanPosition = touch.position;
				break;
			case TouchPhase.Moved:
				// Pan the camera
				if (isPanning || (touch.position - startPanPosition).sqrMagnitude >= longDragThresholdSqr * screenSizeMultiplier) {
					if (resetPanPos) {
						previousPanPosition = touch.position;
						resetPanPos = false;
					} else {
						bMovedFingerTooMuch = true;
						
						// For example, a 20-pixel upward move on a 768-pixel camera at pinch 1
						// gives z = 20 / 768 × 131 ≈ 3.41, which is passed negated.
						Vector3 panOffset = (touch.position - previousPanPosition);
						isPanning = true;
						
						// forward axis of camera is up
						panOffset.z = panOffset.y;
						panOffset.y = 0;
						panOffset /= Camera.mainCamera.pixelHeight;
						panOffset *= tbMainCamera.pinchLevel;
						panOffset *= panMultiplier;

						tbMainCamera.AddToPanOffset(-panOffset);
						previousPanPosition = touch.position;
					}
				}
				break;
			case TouchPhase.Ended:
				resetPanPos = true;
				isPanning = false;
				break;
			case TouchPhase.Canceled:
				resetPanPos = true;
				isPanning = false;
				break;
			}
		}
	}
	
	/// <summary>
	/// Zooms only when not scrolling, with no button claim and nothing dragged. Setting
	/// bMovedFingerTooMuch stops a long press from turning into a pick.
	/// </summary>
	void OnPinch(PinchGesture gesture)
	{
		if (!isScrolling && curTapIndex == -1 && TBEditor.draggingObject == null)
		{
			tbMainCamera.pinchDelta = gesture.Delta;
			bMovedFingerTooMuch = true;
		}
	}
	
	/// <summary>
	/// Rotates only objects whose exact type is TBDraggable, not subclasses. The spring is
	/// disconnected and the body made kinematic around the rotation, then the spring anchor is
	/// moved back to the centre of mass plus dragPosOffset. For example, DeltaRotation 5 × 2 turns
	/// the object by −10° about y.
	/// </summary>
	void OnTwist(TwistGesture gesture)
	{
		TBDraggable draggable = TBEditor.draggingObject;
		if (draggable && draggable.GetType() == typeof(TBDraggable))
		{
			TBDraggable draggableObject = draggable;
			Rigidbody connectedRigidbody = draggableObject.dragSpring.connectedBody;
			draggableObject.dragSpring.connectedBody = null; // need this to stop the spring from influencing the object while we're manipulating it
			draggableObject.rigidbody.isKinematic = true; // Can't manipulate physics objects like this
			
			Transform draggedTransform = draggableObject.transform;
			Vector3 eulerAngles = draggedTransform.localEulerAngles;
			eulerAngles.y -= gesture.DeltaRotation * twistMultiplier;
			draggedTransform.localEulerAngles = eulerAngles;

			// We need to update this, since collider extends beyond renderer now.
			draggableObject.UpdateRendererOffset();

			// Move spring stuff around
			draggableObject.dragSpring.transform.position = draggableObject.dragPosOffset + draggableObject.rigidbody.worldCenterOfMass;
			draggableObject.dragSpring.connectedBody = connectedRigidbody;
			draggableObject.rigidbody.isKinematic = false;
		}
	}

	// Show those buttons at the top of the screen when they're needed
	IEnumerator EditModeButtonsAppear(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		goBackButton.gameObject.SetActive(true);
		deleteButton.gameObject.SetActive(true);
	}
	IEnumerator PlayModeButtonsAppear(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		goHomeButton.gameObject.SetActive(true); 
		driveEditToggleButton.gameObject.SetActive(true); 
		driveEditToggleButton.RestoreAnim();
		restoreButton.gameObject.SetActive(true);
	}

	// Reverse determines left or right, Default determines wide and narrow
	private void AnimateShelf(bool reverse, bool defaultAnim, bool baseButtonsChange=false) {
		TBEditor.buttonInputSystemBusy = true;
		if (reverse) {
			backgroundState.normalizedTime = 0f;
			backgroundState.speed = 1.25f;
			itemsState.normalizedTime = 0f;
			itemsState.speed = 1.25f;
			buttonAwayFullState.normalizedTime = 0f;
			buttonAwayFullState.speed = 1.25f;
			buttonAwayNormalState.normalizedTime = 0f;
			buttonAwayNormalState.speed = 1.25f;
			arrowState.normalizedTime = 0f;
			arrowState.speed = 1.25f;
			
			if(baseButtonsChange) {
				StartCoroutine(PlayModeButtonsAppear(backgroundState.length+0.2f));
			}

		} else {
			backgroundState.normalizedTime = 1f;
			backgroundState.speed = -1.25f;
			itemsState.normalizedTime = 1f;
			itemsState.speed = -1.25f;
			buttonAwayFullState.normalizedTime = 1f;
			buttonAwayFullState.speed = -1.25f;
			buttonAwayNormalState.normalizedTime = 1f;
			buttonAwayNormalState.speed = -1.25f;
			arrowState.normalizedTime = 1f;
			arrowState.speed = -1.25f;
			
			if(baseButtonsChange) {
				StartCoroutine(EditModeButtonsAppear(backgroundState.length));
			}
		}

		ShelfBackgroundAnim.Play();
		ShelfItemsAnim.Play();
		// Selects which clip the toggle button plays: Normal when defaultAnim is set, otherwise
		// Full.
		if (defaultAnim) {
			ShelfToggleButtonAnim.clip = buttonAwayNormalState.clip;
		} else {
			ShelfToggleButtonAnim.clip = buttonAwayFullState.clip;
		}
		ShelfToggleButtonAnim.Play();
		ShelfArrowAnim.Play();

		StartCoroutine(SetPositionsForShelfStuff(backgroundState.length));
	}

	// Another animation for when the shelf is closed and you delete everything
	private void AnimateSpecialAway(bool baseButtonsChange=false) {
		TBEditor.buttonInputSystemBusy = true;
		buttonAwayMinState.normalizedTime = 0f;
		buttonAwayMinState.speed = 1.25f;
		arrowState.normalizedTime = 1f;
		arrowState.speed = -1.25f;

		ShelfToggleButtonAnim.clip = buttonAwayMinState.clip;
		ShelfToggleButtonAnim.Play();
		ShelfArrowAnim.Play();

		StartCoroutine(SetPositionsForShelfStuff(backgroundState.length));

		if(baseButtonsChange) {
			StartCoroutine(PlayModeButtonsAppear(backgroundState.length));
		}
	}

	/// <summary>
	/// The shelf toggle works only in edit mode. It flips menuShowing and plays the shelf sound for
	/// the chosen direction.
	/// </summary>
	public void OnTappableTap(TBGUITappable tappable)
	{
		if (tappable == driveEditToggleButton)
		{
			driveEditToggleButton.gameObject.SetActive(false);
		}
		else if (tappable == goBackButton)
		{
			goBackButton.gameObject.SetActive(false);
		}
		else if (tappable == goHomeButton)
		{
			MeldaToSettings.musicPlayer.ExitEditMode();
			MeldaToSettings.musicPlayer.stopExtraMusicLayer();

			if (whiteBackdrop != null) {
				whiteBackdrop.SetActive(true);
				displayState = DisplayState.Leaving;	
			} else {
				Application.LoadLevel("Menu");
			}
		}
		else if (tappable == shelfToggleButton && TBEditor.isEditing)
		{

			if(menuShowing) {
				AnimateShelf(true,true,false);
				TBEditor.activeEditor.PlayShelfSound(true);
				menuShowing = false;
			} else {
				AnimateShelf(false,true,false);
				TBEditor.activeEditor.PlayShelfSound(false);
				menuShowing = true;
			}
		}
	}

	// Stop doing particle systems and such
	void ShutOffDeleteStuff() {
		// Stopping by name works because DeleteCountDown is started by name. This also ends a
		// countdown before it reaches DeleteAll.
		StopCoroutine("DeleteCountDown");
		bDeleteCountDown = false;
		bombButton.audio.Stop();
		
		// This gets it out of the way next time it's drawn
		BombParticle.Stop();
		BombParticle.Clear();
	}
	
	/// <summary>
	/// True during the 3-second bomb countdown. While set, new picks and deletes are blocked, and a
	/// second bomb tap cancels the countdown.
	/// </summary>
	private bool bDeleteCountDown = false;
	/// <summary>
	/// Leaving edit mode through the back button runs the same steps as Escape in Update. Restore
	/// starts the editor's restore and its clean-up sound.
	/// </summary>
	public void PreTappableTap(TBGUITappable tappable)
	{
		if (tappable == driveEditToggleButton)
		{
			if (!TBEditor.isEditing)
			{
				MeldaToSettings.musicPlayer.initEditMode();
				MeldaToSettings.musicPlayer.stopExtraMusicLayer();
				TBEditor.ActivateEditingMode();
				goHomeButton.gameObject.SetActive(false);
				restoreButton.gameObject.SetActive(false);				
			}
		}
		else if (tappable == goBackButton)
		{
			if (TBEditor.isEditing)
			{
				MeldaToSettings.musicPlayer.ExitEditMode();
				
				TBEditor.DeactivateEditingMode();
				tbMainCamera.SwitchToDrivingCamera(tbMainCamera.chosenPOV);
				
				if (TBEditor.activeEditor.levelIsEditable) {
					if(menuShowing) {
						AnimateShelf(true,false,true);
					} else {
						AnimateSpecialAway(true);
					}
					menuShowing = false;
				}
				
				if (TBEditor.deleteMode) {
					TBEditor.activeEditor.SetDeleteMode(false);
				}
				
				trashCanClosed.SetActive(true); 
				trashCanOpen.gameObject.SetActive(false);
				
				deleteButton.gameObject.SetActive(false);
				bombButton.gameObject.SetActive(false);

				ShutOffDeleteStuff();
			}
		}
		else if (tappable == goHomeButton)
		{
			if(restoreButton != null) {
				restoreButton.gameObject.SetActive(false);
			}
			if(driveEditToggleButton != null) {
				driveEditToggleButton.gameObject.SetActive(false);
			}
		}
		else if (tappable == restoreButton)
		{
			TBEditor.activeEditor.StartRestore();
			TBEditor.activeEditor.PlayCleanUpSound();
		}
		else if (tappable == bombButton)
		{
			// The first tap in delete mode starts the countdown. A tap during it cancels the
			// countdown and resets the particle.
			if(TBEditor.deleteMode) {
				if(!bDeleteCountDown) {
					StartCoroutine("DeleteCountDown");
				} else {
					ShutOffDeleteStuff();
					StartCoroutine("ResetBombParticle");
				}
			}
		}
		else if (tappable == deleteButton)
		{
			// Toggles delete mode. Leaving it reopens the shelf and hides the bomb. Entering it
			// closes the shelf, or runs the special animation if the shelf is already closed, then
			// shows the open trash can and the bomb.
			if(TBEditor.deleteMode) {
				TBEditor.activeEditor.SetDeleteMode(false);

				AnimateShelf(false,false,false);
				menuShowing = true;
				trashCanClosed.SetActive(true); 
				trashCanOpen.gameObject.SetActive(false);
				
				bombButton.gameObject.SetActive(false);

				ShutOffDeleteStuff();
				StopCoroutine("ResetBombParticle");
			} else {
				TBEditor.activeEditor.SetDeleteMode(true);
				if(menuShowing) {
					AnimateShelf(true,false,false);
				} else {
					AnimateSpecialAway(false);
				}
				menuShowing = false;
				trashCanClosed.SetActive(false); 
				trashCanOpen.gameObject.SetActive(true);
				
				bombButton.gameObject.SetActive(true);
				StartCoroutine("ResetBombParticle");
			}
		}
	}
	
	/// <summary>
	/// Emits one particle, lets it advance at 0.1 speed for about one frame, then stops playback,
	/// leaving a single particle frozen near its start.
	/// </summary>
	IEnumerator ResetBombParticle() {
		BombParticle.Stop();
		BombParticle.Clear();
		
		BombParticle.time = 0.0f;
		BombParticle.playbackSpeed = 0.1f;
		BombParticle.Emit(1);
		yield return new WaitForSeconds(Time.deltaTime);
		BombParticle.playbackSpeed = 0.0f;
	}
	
	/// <summary>
	/// After 3 seconds, this stops the fuse sound, plays the particle's audio, hides the bomb,
	/// deletes everything and waits to reopen the shelf.
	/// </summary>
	IEnumerator DeleteCountDown() {
		bDeleteCountDown = true;
		
		BombParticle.time = 0.0f;
		BombParticle.playbackSpeed = 1.0f;
		BombParticle.Play();
		
		bombButton.audio.Play();
		yield return new WaitForSeconds(3);
		bDeleteCountDown = false;
		bombButton.audio.Stop();
		
		BombParticle.audio.Play();
		bombButton.gameObject.SetActive(false);
		
		TBEditor.activeEditor.DeleteAll();
		
		StartCoroutine(OpenShelfAfterExplosion());
	}

	// Have to wait for delete to be done before opening the shelf again
	IEnumerator OpenShelfAfterExplosion() {
		// Checks once per frame until the editor leaves delete mode, which the deletion is
		// expected to do.
		while( TBEditor.deleteMode == true) {
			yield return null;
		}
		trashCanClosed.SetActive(true); 
		trashCanOpen.gameObject.SetActive(false);
		AnimateShelf(false,false,false);
		menuShowing = true;
	}

	// The shelf items are all moving over about 1 second, so show when those things are
	// done moving before making contact with them
	IEnumerator SetPositionsForShelfStuff(float waitTime) {
		// Waiting for the end of the frame lets transforms show the final animation pose before
		// screen positions are cached. When calls overlap, the first one to finish clears the busy
		// flag.
		yield return new WaitForSeconds(waitTime);
		yield return new WaitForEndOfFrame();
		if (shelfToggleButton != null && shelfToggleButton.gameObject.activeInHierarchy) {
			shelfToggleButton.UpdateScreenPosFromWorld();
		}
		shelfScrollable.UpdateScreenPosFromWorld();
		TBEditor.buttonInputSystemBusy = false;
	}

	/// <summary>
	/// Switches the camera to edit mode, hides the view toggle and opens the shelf with the
	/// edit-mode buttons.
	/// </summary>
	public void FinishSwitchToEditMode() {
		tbMainCamera.EnterEditMode();
		if(viewToggleButton) {
			viewToggleButton.gameObject.SetActive(false);
		}
		menuShowing = true;
		AnimateShelf(false,false,true);
	}

	public void adjustMenuAfterObjectDrag(GameObject o) {
	}
	
	/// <summary>
	/// The border is a fraction of the height, used on both axes. At 1024 × 768 with a fraction of
	/// 0.05, the border is 38.4, so x is kept in [38.4, 985.6] and y in [38.4, 729.6].
	/// </summary>
	public Vector3 ClampMousePositionWithinScreenBoundaries(Vector3 position, float borderFraction)
	{
		float border = Camera.mainCamera.pixelHeight * borderFraction;
		Vector3 clampedPosition = position;
		clampedPosition.x = Mathf.Clamp(clampedPosition.x, border, Camera.mainCamera.pixelWidth - border);
		clampedPosition.y = Mathf.Clamp(clampedPosition.y, border, Camera.mainCamera.pixelHeight - border);
		return clampedPosition;
	}
	
	/// <summary>
	/// Same as the method above, except that while the shelf shows, y is kept at or above
	/// shelfDragLimitOffset instead of the border.
	/// </summary>
	public Vector3 ClampMousePositionWithinUsableScreenBoundaries(Vector3 position, float borderFraction)
	{
		float border = Camera.mainCamera.pixelHeight * borderFraction;
		Vector3 clampedPosition = position;
		clampedPosition.x = Mathf.Clamp(clampedPosition.x, border, Camera.mainCamera.pixelWidth - border);
		if (menuShowing)
		{
			clampedPosition.y = Mathf.Clamp(clampedPosition.y, shelfDragLimitOffset, Camera.mainCamera.pixelHeight - border);
		}
		else
		{
			clampedPosition.y = Mathf.Clamp(clampedPosition.y, border, Camera.mainCamera.pixelHeight - border);
		}
		return clampedPosition;
	}

}
