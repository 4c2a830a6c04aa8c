/*
 * Runs a level editor that switches the scene between driving and editing. ActivateEditingMode
 * lifts and hides the active car, raises the clouds and runs homing animations that return
 * TBHoming objects to their home poses. DeactivateEditingMode stores each object's current pose as
 * its new home, saves the world to XML and drops the car back in. StartRestore reuses the homing
 * animation during play. The static buttonInputSystemBusy flag blocks a new transition until the
 * running coroutines clear it, and activeEditor routes the static calls to the instance set in
 * Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public class TBEditor : MonoBehaviour
{
    /// <summary>
    /// DelayedLoad reads the saved world at startup only when this is true.
    /// </summary>
    public bool levelIsEditable = false;
    /// <summary>
    /// Becomes true only after LiftCarFromWorld has raised and hidden the car, and false at the
    /// start of _DeactivateEditingMode; DropToFloorAlot acts only while it is true.
    /// </summary>
    public static bool isEditing = false;
    /// <summary>
    /// True while DoHomingAnimations runs; StartRestore will not start a second run while it is
    /// set.
    /// </summary>
    private bool homingUnderway = false;

    public static TBDraggable draggingObject = null;

	public GameObject GroundCollider;

    public AudioClip liftCarSound;
	public AudioClip cleanUpSound;
	public AudioClip editorPickSound;
	public AudioClip[] deleteSounds;
    public AudioClip buttonReleaseSound;
    public AudioClip shelfUpSound;
    public AudioClip shelfDownSound;

	public ParticleSystem	DestroyParticle;
	
    public static TBEditor activeEditor;
    private TBMainCamera mainCam;
    /// <summary>
    /// Duration, in seconds, handed to the easing curve in DoHomingAnimations.
    /// </summary>
    private float homingTime = 0.65f;
    private GameObject[] clouds;
    private TBHoming[] homingObjects;
    private TBDraggable[] draggableObjects;
    private TBLivingObject[] livingObjects;
    /// <summary>
    /// Shared lock for mode changes: set when a transition or restore begins, and cleared at the
    /// end of DoHomingAnimations or AnimateCarDrop; ActivateEditingMode, DeactivateEditingMode and
    /// StartRestore return early while it is set.
    /// </summary>
    [HideInInspector]
	public static bool buttonInputSystemBusy = false;

	
	public Transform objectsFolder;
	[HideInInspector]
	public bool DeletingAllItems = false;
	public static bool deleteMode = false;
	
	
	[HideInInspector]
	public TBGUIController controller;
	
	public List<TBItemConfigHolder> allItemConfigHolders;
	public Dictionary<string, TBShelfItem> shelfItemsByPrefabName;
	
	public delegate void EditModeChange(bool active);
	public static EditModeChange EditorModeChanged;
	
	public delegate void RestoreObjects();
	public static RestoreObjects RestoreObjectsCallback;
	
	/// <summary>
	/// Car position taken when editing starts or the world loads; Save writes the car at this
	/// position.
	/// </summary>
	private Vector3 savedCarPosition;



	/// <summary>
	/// Ground-plane bounds taken from the edge markers in Start: x holds world x and y holds world
	/// z.
	/// </summary>
	public static Vector2 WorldTopLeft = Vector2.zero;
	public static Vector2 WorldBottomRight = Vector2.zero;
	
	public TBDraggable[] GetDraggables()
	{
		return draggableObjects;
	}
	
	
	void Awake()
	{
        // The static editing methods reach this instance through activeEditor, so it must be set
        // before any of them is called.
        activeEditor = this;
		
		if(objectsFolder == null)
		{
			GameObject f = GameObject.Find("Objects");
			if(f != null)
			{
				objectsFolder = f.transform;
			}
		}
		
		shelfItemsByPrefabName = new Dictionary<string, TBShelfItem>();
		
		controller = (TBGUIController)FindObjectOfType(typeof(TBGUIController));
		
        // Shadows when editing the world.
		Shader.SetGlobalFloat("_SHADOW_ALPHA", 1f);
		

		// After one second, DropToFloorAlot runs every 0.02 seconds, about fifty times a second.
		InvokeRepeating("DropToFloorAlot", 1f, 0.02f);

	}
	
	/// <summary>
	/// Round-robin settling: each call drops one draggable, so with three draggables the index runs
	/// 0, 1, 2, 0. The reset test also catches an index left past the end when a refresh shrinks
	/// the array.
	/// </summary>
	int curDropIndex = 0;
	void DropToFloorAlot()
	{
		if(isEditing && draggableObjects.Length > 0)
		{
			if(curDropIndex > draggableObjects.Length - 1)
			{
				curDropIndex = 0;
			}
			
			draggableObjects[curDropIndex].DropDownToFloor();
			
			curDropIndex++;
		}
	}
	
	/// <summary>
	/// Deletes the cached draggables one at a time. Visible ones wait a random pause of up to 0.02
	/// seconds and off-screen ones wait for the end of a frame, so deletions on screen look
	/// staggered.
	/// </summary>
	IEnumerator DeleteAllObjects()
	{
		DeletingAllItems = true;
		
		foreach(TBDraggable drg in draggableObjects)
		{
			Renderer testRend = drg.GetComponentInChildren<Renderer>();
			if(testRend.isVisible)
			{
				yield return new WaitForSeconds(Random.value * 0.02f);
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
			drg.DestroyClean(false, true);
		}
		
		// The arrays are rebuilt a frame later, after the deletions, rather than at once.
		StartCoroutine(DeferredRefreshLists());
		
		yield return new WaitForEndOfFrame();
		
		DeletingAllItems = false;
		
		SetDeleteMode(false);
	}
	
	/// <summary>
	/// Does nothing unless delete mode is already on.
	/// </summary>
	public void DeleteAll()
	{
		if(!deleteMode)
			return;
		
		StartCoroutine(DeleteAllObjects());
	}
	
	public void SetDeleteMode(bool newMode)
	{
		deleteMode = newMode;
		
		// Every cached draggable shakes or stops shaking to match the mode.
		foreach(TBDraggable drg in draggableObjects)
		{
			drg.SetDeleteShake(newMode);
		}
	}
	
	
	void Start()
	{
		mainCam = Camera.mainCamera.GetComponent<TBMainCamera>();
		
		// Clouds are gathered once here, so clouds added later are never lifted or lowered.
		clouds = GameObject.FindGameObjectsWithTag("Cloud");
		
		allItemConfigHolders = new List<TBItemConfigHolder>();

		RefreshHomingObjectsList();
		RefreshLivingObjectsList();

		StartCoroutine(DelayedLoad());
		
		Transform leftEdge = null;
		Transform rightEdge = null;
		if(leftEdge == null)
		{
			// Tries the top-left marker first and then the left marker; the block below does the
			// same for the bottom-right corner.
			GameObject foundLeft = GameObject.Find("topLeftEdgeMarker");
			if(foundLeft == null)
				foundLeft = GameObject.Find("leftEdgeMarker");
			if(foundLeft != null)
				leftEdge = foundLeft.transform;
			else
				Debug.LogError(this.ToString() + " couldn't find topLeftEdgeMarker");
		}
		if(rightEdge == null)
		{
			GameObject foundRight = GameObject.Find("bottomRightEdgeMarker");
			if(foundRight == null)
				foundRight = GameObject.Find("rightEdgeMarker");
			if(foundRight != null)
				rightEdge = foundRight.transform;
			else
				Debug.LogError(this.ToString() + " couldn't find bottomRightEdgeMarker");
		}
		// Only x and z of each marker are kept, and the marker's z goes into the vector's y.
		WorldTopLeft = new Vector2(leftEdge.position.x, leftEdge.position.z);
		WorldBottomRight = new Vector2(rightEdge.position.x, rightEdge.position.z);
	}


	private IEnumerator DelayedLoad()
	{
		// Wait until the end of the first frame, so the UI can set up.
		yield return new WaitForEndOfFrame();
		
		if(levelIsEditable)
		{
			Load();
		}
		
		yield return null;
	}
	
	
	

	
	/// <summary>
	/// Restore during play: the homing animation runs with switchingToEditMode false, so it also
	/// counts the car's collisions and lifts the car clear afterwards.
	/// </summary>
	public void StartRestore()
	{
		if(!homingUnderway && !buttonInputSystemBusy)
		{
			buttonInputSystemBusy = true;
			StartHomingAnimations();

			// Ensure vehicle isn't stuck underground or far up in the air when it's restored.
            GameObject car = MeldaToSettings.ActiveCar();
            Vector3 carPos = car.transform.position;
			carPos.y = Mathf.Clamp(carPos.y, 0f, Mathf.Infinity);
			// Keeps the car 5 units inside the marker bounds. With markers at x -100 and 100, an x
			// of 120 becomes 95. For z, the bottom-right marker gives the lower limit and the
			// top-left marker the upper.
			carPos.x = Mathf.Clamp(carPos.x, WorldTopLeft.x + 5f, WorldBottomRight.x - 5f);
			carPos.z = Mathf.Clamp(carPos.z, WorldBottomRight.y + 5f, WorldTopLeft.y - 5f);
			car.transform.position = carPos;
			
			// Stop car from flying
			TBFlightControl flightControl = car.GetComponentInChildren<TBFlightControl>();
			if(flightControl != null)
			{
				flightControl.StopFlight();
			}
		}
	}
	
	
	public void RefreshHomingObjectsList()
	{
		// These scene-wide searches replace the cached arrays, so they must run again after
		// objects are added or removed.
		draggableObjects = FindSceneObjectsOfType(typeof(TBDraggable)) as TBDraggable[];
		homingObjects = FindSceneObjectsOfType(typeof(TBHoming)) as TBHoming[];
	}
	public void RefreshLivingObjectsList()
	{
		livingObjects = FindSceneObjectsOfType(typeof(TBLivingObject)) as TBLivingObject[];
	}
	IEnumerator DeferredRefreshLists()
	{
		yield return new WaitForEndOfFrame();
		RefreshHomingObjectsList();
		RefreshLivingObjectsList();
		yield return null;
	}
	
	// Returns false if editor can't be activated, e.g. if buttonInputSystemBusy
	public static bool ActivateEditingMode()
	{
		if(buttonInputSystemBusy)
		{
			return false;
		}
		
		// Ensure vehicle isn't stuck underground or far up in the air when it's restored.
		GameObject car = MeldaToSettings.ActiveCar();
		Vector3 carPos = car.transform.position;
		carPos.y = Mathf.Clamp(carPos.y, 0f, Mathf.Infinity);
		carPos.x = Mathf.Clamp(carPos.x, WorldTopLeft.x + 5f, WorldBottomRight.x - 5f);
		carPos.z = Mathf.Clamp(carPos.z, WorldBottomRight.y + 5f, WorldTopLeft.y - 5f);
		car.transform.position = carPos;
		
		// Stored after clamping, so Save later writes the clamped position.
		activeEditor.savedCarPosition = car.transform.position;
		
		
		// Stop car from flying
		TBFlightControl flightControl = car.GetComponentInChildren<TBFlightControl>();
		if(flightControl != null)
		{
			// Immediate stop, so the wings snap in rather than animate.
			flightControl.StopFlight(false, true);
		}
		
		buttonInputSystemBusy = true;
		
		activeEditor.mainCam.CalculatePositionBounds();

		// The coroutine is started on the instance because this method is static.
		activeEditor.StartCoroutine(activeEditor._ActivateEditingMode());

		return true;
	}
	public static bool switchingToEditMode = false;
	/// <summary>
	/// switchingToEditMode makes DoHomingAnimations skip the collision watch and leave living
	/// objects deactivated; DoHomingAnimations clears the flag when it ends.
	/// </summary>
	private IEnumerator _ActivateEditingMode()
	{
		switchingToEditMode = true;
		
		StartCoroutine(StartCarLiftAnimation());
		StartCoroutine(LiftCloudsFromWorld());
		
		// LiftCarFromWorld, raising the car from y 0 to 40 at 100 units per second, also takes
		// about 0.4 seconds.
		yield return new WaitForSeconds(0.4f);
		
		controller.FinishSwitchToEditMode();
		
		this.StartHomingAnimations();

		if(activeEditor.GroundCollider != null)
		{
			// While editing, the ground collider is a trigger and no longer blocks bodies.
			activeEditor.GroundCollider.collider.isTrigger = true;
		}
	}
	
	private void StartHomingAnimations()
	{
		homingUnderway = true;
		
		// Stop car from rolling away:
		StartCoroutine(DoHomingAnimations());
		
		// Remove all skidmarks
		StartCoroutine(FadeOutSkidmarks());
	}
	
	private IEnumerator StartCarLiftAnimation()
	{
		// Hack to allow car to be lifted higher
		mainCam.ignoreCarY();

		// AnimateCarDrop is started by name, so it can be stopped by name here; this keeps an
		// unfinished drop from working against the lift.
		StopCoroutine("AnimateCarDrop");
		StartCoroutine("LiftCarFromWorld");
		
		yield return null;
	}
	
	private IEnumerator DoHomingAnimations()
	{
		GameObject car = MeldaToSettings.ActiveCar();

		TBCarExternalInputTouch touch = MeldaToSettings.CarInputTouch();
		// In play mode only, the car's collisions are counted during the animation and the car is
		// frozen.
		if(!switchingToEditMode)
		{
			touch.StartNoticingCollisions();
			car.rigidbody.isKinematic = true;
		}
		
		TBHoming.IsAnimating = true;
		
		foreach(TBLivingObject living in livingObjects)
		{
			if(living != null)
				living.doDeactivate(switchingToEditMode);
		}
		
		
		// Ensure all objects can move
		foreach(TBHoming home in homingObjects)
		{
			if(home == null)
				continue;
			
			if(home.MyRB == null)
				home.MyRB = home.rigidbody;
			
			if(home.MyTransform == null)
				home.MyTransform = home.transform;
			
			// Keeps each body's gravity and kinematic settings, then freezes the body so the
			// animation moves it by its transform alone.
			if(home.MyRB != null)
			{
				home.TestDestroyConfJoint();
				
				home.useGravity = home.MyRB.useGravity;
				home.isKinematic = home.MyRB.isKinematic;
				
				home.MyRB.useGravity = false;
				home.MyRB.isKinematic = true;
			}
			
			home.startPosition = home.MyTransform.position;
			home.startRotation = home.MyTransform.rotation;
			
			bool visible = false;
			foreach(Renderer r in home.MyRenderers)
			{
				if(r.isVisible)
				{
					visible = true;
					break;
				}
			}
			// Off-screen objects that TBUtilities.ApproxEqual, given 10, finds close to home are
			// placed there at once and skip the animation.
			if(!visible)
				if(TBUtilities.ApproxEqual(home.MyTransform.position, home.homePosition, 10f))
				{
					home.MyTransform.position = home.homePosition;
					home.MyTransform.rotation = home.homeRotation;
					home.dontAnimate = true;
				}
		}
		
		if(EditorModeChanged != null)
			EditorModeChanged(true);
		
		float startTime = Time.time;
		float elapsedTime = 0f;
		float smoothedT = 0f;
		// Each frame eases from 0 toward 1 over homingTime and clamps at 1. The loop ends after
		// the frame that sets every object exactly to its home pose.
		while(smoothedT < 1f)
		{
			elapsedTime = Time.time - startTime;
			smoothedT = (float)Cubic.EaseInOut(elapsedTime, 0, 1, homingTime);
			smoothedT = Mathf.Min(1f, smoothedT);
			foreach(TBHoming home in homingObjects)
			{
				if(home == null)
					continue;
				
				if(!home.dontAnimate)
				{
					home.MyTransform.position = Vector3.Slerp(home.startPosition, home.homePosition, smoothedT);
                    home.MyTransform.rotation = Quaternion.Slerp(home.startRotation, home.homeRotation, smoothedT);
				}
			}
			yield return null;
		}
		
		// A nonzero count means the car overlaps a returned object: the camera stops following the
		// car's height and LiftCar raises it clear.
		int count = touch.collisionCount;
		if(!switchingToEditMode)
		{
			//if there is a collision we don't want the camera jumping around during the 
			//async lifting animation.
			if(count > 0)
			{
				mainCam.ignoreCarY();
			}
			
			if(count > 0)
			{
				yield return StartCoroutine(LiftCar());
			}
			
			
			touch.StopNoticingCollisions();
		}
		
		// AnimationFinished runs for every homing object in both modes.
		foreach(TBHoming home in homingObjects)
		{
			home.AnimationFinished();
			home.dontAnimate = false;
		}
		
		if(!switchingToEditMode)
		{
			foreach(TBLivingObject living in livingObjects)
			{
				living.doActivate(switchingToEditMode);
			}
		}
		
		TBHoming.IsAnimating = false;
		homingUnderway = false;
		// Car physics resumes here. After a lift, the camera waits a second before it follows the
		// car's height again.
		if(!switchingToEditMode)
		{
			car.rigidbody.isKinematic = false;


			//we also want to give a little pause before we resume tracking the car's Y 
			if(count > 0)
			{
				yield return new WaitForSeconds(1.0f);
				mainCam.followCarY();
			}
			
		}
		
		// Clears the transition lock; when entering edit mode, this is what lets the next toggle
		// through.
		buttonInputSystemBusy = false;
		mainCam.CalculatePositionBounds();

		// Needed to inactivate lots of things after the animation is finished, and physics works again:
		if(!switchingToEditMode)
		{
			if(RestoreObjectsCallback != null)
				RestoreObjectsCallback();
		}
		switchingToEditMode = false;
	}
	
	/// <summary>
	/// Fades the marks linearly over 0.5 seconds, so at 0.25 seconds the fade value is 0.5; it then
	/// forces 0 and empties the marks.
	/// </summary>
	private IEnumerator FadeOutSkidmarks()
	{
		float startTime = Time.time;
		float elapsedTime = 0f;
		float duration = 0.5f;
		Skidmarks s = FindObjectOfType(typeof(Skidmarks)) as Skidmarks;
		while(elapsedTime < duration)
		{
			s.FadeAllMarks(1f - elapsedTime / duration);
			
			yield return null;
			
			elapsedTime = Time.time - startTime;
		}
		s.FadeAllMarks(0f);
		s.Empty();
	}
	
	
	
	/// <summary>
	/// Time of the last delete sound, used for the 0.095 second spacing in PlayDeleteSound.
	/// </summary>
	private float prevDeleteTime = 0f;
	
	/// <summary>
	/// Every Play*Sound method uses the same AudioSource, so a new clip cuts off the one that is
	/// playing.
	/// </summary>
	public void PlayPickSound()
	{
		if(editorPickSound != null)
		{
			audio.clip = editorPickSound;
			audio.Play();
		}
	}
	
	public void PlayButtonReleaseSound()
	{
		if(buttonReleaseSound != null)
		{
			audio.clip = buttonReleaseSound;
			audio.Play();
		}
	}
	
	public void PlayShelfSound(bool down)
	{
		if(down)
		{
			if(shelfDownSound != null)
			{
				audio.clip = shelfDownSound;
				audio.Play();
			}
		}
		else
		{
			if(shelfUpSound != null)
			{
				audio.clip = shelfUpSound;
				audio.Play();
			}
		}
	}
	
	public void PlayCleanUpSound()
	{
		if(cleanUpSound != null)
		{
			audio.clip = cleanUpSound;
			audio.Play();
		}
	}
	
	/// <summary>
	/// With the default override, every call restarts a random clip. With false, a call is skipped
	/// while audio is playing and less than 0.095 seconds have passed, so calls at 1.00 and 1.05
	/// seconds play only once.
	/// </summary>
	public void PlayDeleteSound(bool overrideSound = true)
	{
		if(deleteSounds != null && deleteSounds.Length > 0)
		{
			if(!audio.isPlaying || overrideSound || Time.time > 0.095f + prevDeleteTime)
			{
				audio.clip = deleteSounds[Random.Range(0, deleteSounds.Length)];
				audio.Play();
				prevDeleteTime = Time.time;
			}
		}
	}

	/// <summary>
	/// Raises the car at 100 units per second while it still collides, stopping at height 50, and
	/// keeps it kinematic meanwhile so physics cannot pull it back.
	/// </summary>
	private IEnumerator LiftCar()
	{
		// Lift the car
		float liftSpeed = 100f;
		float maxCarHeight = 50f;

		// sound
		audio.clip = liftCarSound;
		audio.Play();
		
		GameObject car = MeldaToSettings.ActiveCar();
		Transform carTransform = car.transform;
		TBCarExternalInputTouch touch = MeldaToSettings.CarInputTouch();
		
		car.rigidbody.isKinematic = true;
		
		while(touch.collisionCount > 0 && carTransform.position.y < maxCarHeight)
		{
			Vector3 p = carTransform.position;
			p.y += Time.deltaTime * liftSpeed;
			carTransform.position = p;
			yield return null;
		}
		
		car.rigidbody.isKinematic = false;
	}
	
	/// <summary>
	/// Switches off collisions, physics and gravity on every body in the car and raises it to
	/// exactly 40. It then hides the renderers and shadow, and only after that sets isEditing and
	/// switches the camera to edit settings.
	/// </summary>
	private IEnumerator LiftCarFromWorld()
	{
		float liftSpeed = 100f;

		audio.clip = liftCarSound;
		audio.Play();

		GameObject car = MeldaToSettings.ActiveCar();
		Transform carTransform = car.transform;
		Rigidbody[] carRigidbodies = car.GetComponentsInChildren<Rigidbody>();

		foreach(Rigidbody r in carRigidbodies)
		{
			r.detectCollisions = false;
			r.isKinematic = true;
			r.useGravity = false;
		}

		float liftHeight = 40f;

		while(carTransform.position.y < liftHeight)
		{
			Vector3 pos = carTransform.position;
			// Min keeps the last step from overshooting 40.
			pos.y = Mathf.Min(pos.y + (Time.deltaTime * liftSpeed), liftHeight);
			carTransform.position = pos;
			yield return null;
		}

		Vector3 p = carTransform.position;
		p.y = liftHeight;
		car.transform.position = p;

		FS_ShadowSimple carShadow = car.GetComponentInChildren<FS_ShadowSimple>();
		if(carShadow)
		{
			carShadow.BecomeDynamic();
			carShadow.enabled = false;
		}

		Renderer[] carRenderers = car.GetComponentsInChildren<Renderer>();
		
		foreach(Renderer r in carRenderers)
		{
			r.enabled = false;
		}
		
		isEditing = true;

		mainCam.SwitchToEditCameraSettings();
	}
	
	private IEnumerator LiftCloudsFromWorld()
	{
		// A cloud without a TBCloudLift is logged and skipped; LowerCloudsToWorld does the same.
		foreach(GameObject cloud in clouds)
		{
			TBCloudLift lift = cloud.GetComponent<TBCloudLift>();
			if(lift)
				lift.Lift();
			else
				Debug.LogWarning("This cloud doesn't have a lifter! "+cloud);
		}
		
		yield return null;
	}
	
	private IEnumerator LowerCloudsToWorld()
	{
		foreach(GameObject cloud in clouds)
		{
			TBCloudLift lift = cloud.GetComponent<TBCloudLift>();
			if(lift)
				lift.Lower();
			else
				Debug.LogWarning("This cloud doesn't have a lifter! "+cloud);
		}
		
		yield return null;
	}
	
	private void DropCarInWorld()
	{
		// Started by name so that StartCarLiftAnimation can stop it by name.
		StartCoroutine("AnimateCarDrop");
	}
	
	/// <summary>
	/// Reverses LiftCarFromWorld: it levels the car to its yaw and turns physics, renderers and
	/// shadow back on, then ends any flight, and the car falls from where it is. After 1.8 seconds
	/// the camera follows the car's height again and the lock clears.
	/// </summary>
	private IEnumerator AnimateCarDrop()
	{
		GameObject car = MeldaToSettings.ActiveCar();
		car.transform.rotation = Quaternion.Euler(new Vector3(0f, car.transform.eulerAngles.y, 0f));

		Rigidbody[] carRigidbodies = car.GetComponentsInChildren<Rigidbody>();
		
		foreach(Rigidbody r in carRigidbodies)
		{
			r.detectCollisions = true;
			r.isKinematic = false;
			r.useGravity = true;
		}
		
		Renderer[] carRenderers = car.GetComponentsInChildren<Renderer>();
		
		foreach(Renderer r in carRenderers)
		{
			r.enabled = true;
		}

		FS_ShadowSimple carShadow = car.GetComponentInChildren<FS_ShadowSimple>();
		if(carShadow)
		{
			carShadow.enabled = true;
		}
		TBFlightControl flight = car.GetComponentInChildren<TBFlightControl>();
		if(flight != null)
		{
			flight.StopFlight();
		}


		// wait to slowdown camera so it gets to the start of the car drop at the same time it arrives
		yield return new WaitForSeconds(1.8f);
		
		// Return camera's Y to original semi-smoothed state:
		mainCam.followCarY();
		
		buttonInputSystemBusy = false;
		mainCam.CalculatePositionBounds();

		yield return null;
	}
	
	
	// Returns false if editor can't be deactivated, e.g. if buttonInputSystemBusy
	public static bool DeactivateEditingMode()
	{
		if(buttonInputSystemBusy)
		{
			return false;
		}
		activeEditor.StartCoroutine(activeEditor._DeactivateEditingMode());
		return true;
	}
	private IEnumerator _DeactivateEditingMode()
	{
		isEditing = false;
		
		buttonInputSystemBusy = true;
		
		GameObject car = MeldaToSettings.ActiveCar();
		// The car takes the camera's x and z but keeps its own height.
		Vector3 carPos = mainCam.transform.position;
		carPos.y = car.transform.position.y;
		car.transform.position = carPos;
		mainCam.CalculatePositionBounds();
		
		int i=0;
		// Each homing object's current pose becomes its home. The loop yields after every tenth
		// object, so 25 objects are spread over three frames.
		foreach(TBHoming home in homingObjects)
		{
			home.SetHome(home.transform);
			
			
			i++;
			if((i % 10) == 0)
			{
				yield return null;
			}
		}

		if(activeEditor.GroundCollider != null)
		{
			activeEditor.GroundCollider.collider.isTrigger = false;
		}
		
		if(EditorModeChanged != null)
			EditorModeChanged(false);
		
		// Saves after the new homes are set and before the car drops, so the car is written at
		// savedCarPosition.
		Save();
		
		yield return new WaitForSeconds(0.3f);

		// Halts a lift that is still running before the drop begins.
		StopCoroutine("LiftCarFromWorld");
		DropCarInWorld();
		
		AwakenLivingObjects();
		
		StartCoroutine(LowerCloudsToWorld());
		yield return null;
	}
	
	private void AwakenLivingObjects()
	{
		// This could take a bit of time if there are lots of objects; would be smoother if the TBLivingObjects had a self-awareness
		// of all TBHoming objects they use, so they could all be instantiated at once. That self-awareness could be added in
		// the TBLivingObject name swapping loops.
		// As it is, if we have 2 objects sharing 1 living object, when one is delivered with homing, the living object would have
		// gone away, and would be recreated for the second object. A bit awkward.
		foreach(TBHoming hom in homingObjects)
		{
			foreach(TBLivingObject live in livingObjects)
			{
				if(live != null)
				{
					if(live.gameObject == hom.MyLivingObject)
					{
						live.doActivate(hom.gameObject);
					}
				}
			}
		}
	}
	
	
	void OnPinch(PinchGesture gesture)
	{
		if(gesture.Phase == ContinuousGesturePhase.Started)
		{
			// It has just begun.
		}
		else if(gesture.Phase == ContinuousGesturePhase.Updated)
		{
		}
	}
	
	public void Load()
	{
		// Reads savedWorld.xml from persistentDataPath, then rebuilds the cached arrays and takes
		// the car's position as the saved one.
		WorldSaveContainer.LoadWorld(Application.persistentDataPath + "/savedWorld.xml");
		
		mainCam.AdjustLoadedCar();

		RefreshHomingObjectsList();
		RefreshLivingObjectsList();

		GameObject car = MeldaToSettings.ActiveCar();

		savedCarPosition = car.transform.position;
	}
	
	public void Save()
	{
		// temporarily place car back to where it was when this editor session started
		GameObject car = MeldaToSettings.ActiveCar();
		Vector3 tempCarPos = car.transform.position;
		car.transform.position = savedCarPosition;
		
		WorldSaveContainer save = new WorldSaveContainer();
		save.SaveWorld(Application.persistentDataPath + "/savedWorld.xml");
		
		// Puts the car back at its live position once the file is written.
		car.transform.position = tempCarPos;
	}
}
