/*
 * Runs a Unity main menu as a small state machine. A DisplayState value picks which camera anchor
 * the world camera glides to and which buttons show, and every change goes through
 * SetDisplayState, which starts a camera move and refreshes the display. Update polls Escape and
 * the left mouse button, testing the overlay camera's ray before the world camera's ray. Each
 * frame it also advances two randomized idle-animation loops for the boy and girl, which react to
 * each other through the waved flags, then steps the camera tween and the white backdrop fade.
 * Picking drive or editor switches to StartingGame, fades the backdrop in and loads that level
 * once the sign's Select clip has played.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelvelixGrowTool;

#pragma warning disable 219		// variable never used

/// <summary>
/// Menu states move forward through button and character clicks and back through Escape or the back
/// buttons; all camera and button changes are driven from displayState.
/// </summary>
public class TBMenu : MonoBehaviour {
	
	public GameObject MusicPlayerPrefab;
	
	/// <summary>
	/// Its default animation is replayed each time the PlayButton display is refreshed, which
	/// happens both when a transition starts and when it ends.
	/// </summary>
	public GameObject backgroundCamera;
	
	public GameObject title;
	public GameObject whiteBackdrop;
	public GameObject startButton;
	public GameObject char1Button;
	public GameObject char2Button;
	public GameObject driveButton;
	public GameObject editorButton;
	public GameObject backToIntroButton;
	public GameObject backToCharacterSelectionButton;
	public Camera worldCamera;
	/// <summary>
	/// The four anchor cameras are disabled in Start and only their transforms are used, as the
	/// targets that worldCamera is moved to.
	/// </summary>
	public Camera camPos0;
	public Camera camPos1;
	public Camera camPos2;
	public Camera camPos3;
	/// <summary>
	/// Tween state written by MoveCameraTo and read each frame by UpdateCameraPosition; a non-null
	/// transitionTarget means the camera is still moving, which hides some buttons and blocks
	/// Escape.
	/// </summary>
	private Vector3 transitionStartPos;
	private Quaternion transitionStartRot;
	private Transform transitionTarget;
	private float transitionDuration;
	private float transitionStartTime;
	
	private GameObject girl;
	private GameObject boy;
	
	/// <summary>
	/// Each character keeps its own animation state name, when it was entered and how long it
	/// lasts; the waved flags let one character's action prompt the other's reply.
	/// </summary>
	private float girlLastStateChangeTime;
	private string girlCurrentState;	
	private float girlCurrentStateDuration;
	private bool girlWaved;
	private float boyLastStateChangeTime;
	private string boyCurrentState;
	private float boyCurrentStateDuration;
	private bool boyWaved;
	
	private DisplayState displayState = DisplayState.PlayButton;
	
	enum DisplayState {
		Loading,
		PlayButton,
		CharacterSelection,
		SceneSelection,
		StartingGame
	};
	
	private float standardFadeTime = 0.25f;
	private bool shouldShowForParents = true;
	
	private Vector3 forParentsSavePos = Vector3.zero;
	private GameObject worldSign;
	private GameObject editorSign;
	
	void OnEnable()
	{
	}
	
	void OnDisable()
	{
	}
	
	// Use this for initialization
	void Start () {
		Shader.SetGlobalFloat("_SHADOW_ALPHA",1.0f);
		
		worldSign = GameObject.Find("worldSign");
		editorSign = GameObject.Find("editorSign");
		
		// The signs stay off screen until a character is chosen, when AnimateWorldSign and
		// AnimateEditorSign drop them in.
		worldSign.animation.Play("OffScreen");
		editorSign.animation.Play("OffScreen");
		
		camPos0.enabled = false;
		camPos1.enabled = false;
		camPos2.enabled = false;
		camPos3.enabled = false;
		
		// Button clicks play one-shot clips through this object's AudioSource, so one is added if
		// the object lacks it.
		AudioSource audio = gameObject.GetComponent<AudioSource>();
		if(audio == null)
		{
			audio = gameObject.AddComponent<AudioSource>();
		}
		
		// Load boy & girl references
		GameObject char1 = GameObject.Find("char1");
		// The boy hangs under char1 and the girl under char2, matching the char1Button and
		// char2Button handling in Update.
		boy = char1.transform.FindChild("boy").gameObject;
		GameObject char2 = GameObject.Find("char2");
		girl = char2.transform.FindChild("girl").gameObject;
		
		// Start appearance depending on where player is in flow
		if (MeldaToSettings.introDone) {
			// Returning players skip the intro. A zero-second move still sets transitionTarget,
			// and the first UpdateCameraPosition call then snaps the camera to camPos3 and
			// refreshes the display.
			backToIntroButton.SetActive(false);
			SetDisplayState(DisplayState.SceneSelection, 0f);
			worldSign.animation.Play("Idle");
			editorSign.animation.Play("Idle");
		} else {
			SetDisplayState(DisplayState.Loading, 0f);
		}	
		
		// initial state for the characters
		girlCurrentStateDuration = float.MaxValue;
		boyCurrentStateDuration = float.MaxValue;
		
		// Start music player if neccessary
		if (MeldaToSettings.musicPlayer == null) {
			GameObject musicGO = Instantiate(MusicPlayerPrefab) as GameObject;
			musicGO.name = "MusicEngine8Bars";
			MeldaToSettings.musicPlayer = musicGO.GetComponent<MusicPlayer8bars>();
		}
		
		if (MeldaToSettings.musicPlayer != null) {
			// Intro mode is switched off again in LoadLevel just before a game scene is loaded.
			MeldaToSettings.musicPlayer.setIntroMode(true);
		}
		
		// load assets if they have not been loaded
		if (!MeldaToSettings.bHasLoadedAssets) {			
			// The coroutine's body runs at once up to its first yield, so FinishStart still runs
			// inside Start on both branches.
			StartCoroutine("LoadResources");
		} else {
			FinishStart();
		}
	}
	
	/// <summary>
	/// Only records the start pose, target and start time; the motion itself is applied frame by
	/// frame in UpdateCameraPosition.
	/// </summary>
	private void MoveCameraTo(Transform t, float duration = 1f) {
		transitionTarget = t;
		transitionStartPos = worldCamera.transform.position;
		transitionStartRot = worldCamera.transform.rotation;
		transitionDuration = duration;
		transitionStartTime = Time.time;
	}
	
	private void UpdateCameraPosition() {
		if (transitionTarget != null) {
			float currentTime = Time.time;
			if ((transitionStartTime + transitionDuration) > currentTime) {
				// Applying SmoothStep three times gives a very slow start and finish: at a quarter
				// of the duration t is 0.25, then 0.156, 0.066 and 0.012, so the camera has
				// covered about 1% of the way; at the midpoint it stays at 0.5.
				float t = (currentTime - transitionStartTime) / transitionDuration;
				t = Mathf.SmoothStep(0f, 1f, t);
				t = Mathf.SmoothStep(0f, 1f, t);
				t = Mathf.SmoothStep(0f, 1f, t);
				worldCamera.transform.position = Vector3.Lerp(transitionStartPos, transitionTarget.position, t);
				worldCamera.transform.rotation = Quaternion.Lerp(transitionStartRot, transitionTarget.rotation, t);
			} else {
				// Once the time is up the camera is snapped exactly onto the target. With a zero
				// duration this branch is taken at once, so there is no division by zero.
				// UpdateDisplay then shows the buttons that wait for the move to end.
				worldCamera.transform.position = transitionTarget.position;
				worldCamera.transform.rotation = transitionTarget.rotation;
				transitionTarget = null;
				UpdateDisplay();
			}
		}
	}
	
	private void SetDisplayState(DisplayState ds, float cameraMovementDuration) {
		displayState = ds;
		
		switch (displayState) {
			case DisplayState.Loading:
				MoveCameraTo(camPos0.transform, cameraMovementDuration);
				break;
			case DisplayState.PlayButton:
				MoveCameraTo(camPos1.transform, cameraMovementDuration);
				TBSystemSettings.allowAATesting = true;
				break;
			case DisplayState.CharacterSelection:
				// Resets both characters' timers to Idle with a one-second wait, so their next
				// random action starts about a second after character selection opens.
				UpdateBoyState(1f);
				UpdateGirlState(1f);
				MoveCameraTo(camPos2.transform, cameraMovementDuration);
				break;
			case DisplayState.SceneSelection:
				MoveCameraTo(camPos3.transform, cameraMovementDuration);
				break;
			case DisplayState.StartingGame:
				MoveCameraTo(camPos3.transform, cameraMovementDuration);
				TBSystemSettings.allowAATesting = false;
				break;
		}
		// This refresh runs while the move is still in progress; buttons gated on notTransitioning
		// only appear when UpdateCameraPosition calls UpdateDisplay again on arrival.
		UpdateDisplay();
	}
	
	/// <summary>
	/// Only objects with a TBMenuButton are affected. Appear runs only when the object is inactive,
	/// so repeated refreshes do not restart the animation. Disappear passes true so the button
	/// disables itself when it finishes.
	/// </summary>
	private void SetAppearanceState(GameObject go, bool visible) {
		if (go != null) {
			TBMenuButton mb = go.GetComponent<TBMenuButton>();
			if (mb != null) {
				if (visible) {
					if (!go.activeInHierarchy) {
						go.SetActive(true);
						mb.AnimateAppear();
					}
				} else {
					mb.AnimateDisappear(true);	// needs to auto disable
				}
			}
		}
	}
	
	private void InitDisable(GameObject go) {
		if (go != null) {
			TBMenuButton mb = go.GetComponent<TBMenuButton>();
			if (mb != null) {
				mb.InitialDisable();
			}
		}
	}
	
	private void UpdateDisplay() {
		// Each state shows some buttons only once the camera has stopped, so they do not pop up
		// during a move.
		bool notTransitioning = (transitionTarget == null);	
		switch (displayState) {
			case DisplayState.Loading:
				SetAppearanceState(backToIntroButton, false);
				SetAppearanceState(backToCharacterSelectionButton, false);
				InitDisable(backToIntroButton);
				InitDisable(backToCharacterSelectionButton);
				fadeTime = standardFadeTime;
				SetAppearanceState(startButton, true);
				// The drive and editor buttons are turned on and off directly, without
				// TBMenuButton animations.
				driveButton.SetActive(false);
				editorButton.SetActive(false);
			
				HideTelvelixNews();
				break;
			case DisplayState.PlayButton:
				backgroundCamera.animation.Play();
				
				SetAppearanceState(backToIntroButton, false);
				fadeTime = standardFadeTime;
				SetAppearanceState(backToCharacterSelectionButton, false);
				if (notTransitioning) SetAppearanceState(startButton, true);
				driveButton.SetActive(false);
				editorButton.SetActive(false);
				
				// The news overlay is shown only once the camera has reached the PlayButton view
				// and is hidden in every other case.
				if (notTransitioning) {
					ShowTelvelixNewsInstant();
				} else {
					HideTelvelixNews();
				}
				break;
			case DisplayState.CharacterSelection:
				SetAppearanceState(backToIntroButton, notTransitioning);
				fadeTime = standardFadeTime;
				SetAppearanceState(backToCharacterSelectionButton, false);
				SetAppearanceState(startButton, false);
				driveButton.SetActive(false);
				editorButton.SetActive(false);
			
				HideTelvelixNews();
				break;
			case DisplayState.SceneSelection:
				SetAppearanceState(backToIntroButton, false);
				fadeTime = standardFadeTime;
				if (notTransitioning) SetAppearanceState(backToCharacterSelectionButton, true);
				SetAppearanceState(startButton, false);
				driveButton.SetActive(true);
				editorButton.SetActive(true);
			
				HideTelvelixNews();
				break;
			// StartingGame leaves the drive and editor buttons as they were, so the chosen sign
			// stays visible while its Select clip plays.
			case DisplayState.StartingGame:
				SetAppearanceState(backToIntroButton, false);
				SetAppearanceState(backToCharacterSelectionButton, false);
				SetAppearanceState(startButton, false);
				
				HideTelvelixNews();
				break;
		}
	}
	
	private IEnumerator AnimateWorldSign() {
		worldSign.animation.Play("OffScreen");
		// The sign falls in 2.8 seconds after a character is chosen, inside the 4-second camera
		// move to the scene view. The editor sign uses a 1.1-second fall, so the two signs settle
		// to Idle 0.1 seconds apart.
		yield return new WaitForSeconds(2.8f);
		worldSign.animation.Play("FallsDown");
		yield return new WaitForSeconds(1.0f);
		worldSign.animation.CrossFade("Idle");
	}
	
	private IEnumerator AnimateEditorSign() {
		editorSign.animation.Play("OffScreen");
		yield return new WaitForSeconds(2.8f);
		editorSign.animation.Play("FallsDown");
		yield return new WaitForSeconds(1.1f);
		editorSign.animation.CrossFade("Idle");
	}
	
	// helper that finalizes start
	private void FinishStart() {
		// The news is requested only while the intro has not been completed.
		if (!MeldaToSettings.introDone) ShowTelvelixNews();
		
		// Returning players keep SceneSelection; everyone else snaps to the PlayButton view.
		// Because of this, the Loading state set in Start lasts only within Start.
		if (displayState != DisplayState.SceneSelection) SetDisplayState(DisplayState.PlayButton, 0f);
		girlCurrentState = "Idle";
		// Replaces the float.MaxValue durations so each character starts a random action after 0.5
		// to 1.5 seconds of idling.
		girlCurrentStateDuration = Random.Range(0.5f, 1.5f);
		girlLastStateChangeTime = Time.time;
		girl.animation.Play(girlCurrentState);
		boyCurrentState = "Idle";
		boyCurrentStateDuration = Random.Range(0.5f, 1.5f);
		boyLastStateChangeTime = Time.time;
		boy.animation.Play(boyCurrentState);
	}
	
	private void UpdateGirlState(float forceUpdateTime = -1) {
		// A positive argument forces Idle with the given wait, which restarts the cycle. The
		// default of -1 leaves the state alone, so the per-frame call only checks the timer.
		if (forceUpdateTime > 0f) {
			girlLastStateChangeTime = Time.time;
			girlCurrentStateDuration = forceUpdateTime;
			girlCurrentState = "Idle";
		}
		// A state changes only when its duration has passed; the new state is then chosen from the
		// current one.
		if (girlCurrentStateDuration < (Time.time - girlLastStateChangeTime)) {
			switch (girlCurrentState) {
				case "Idle":
					// If the boy has just looked at her, she waves back with an 80% chance
					// (Random.value above 0.2). On the other 20% the flag is already cleared, so
					// the random choice below runs instead.
					if (boyWaved) {
						boyWaved = false;
						if (Random.value > 0.2f) {
							girlCurrentState = "WaveToBrother";
							// Action durations are 0.3 seconds shorter than the clip, so the
							// crossfade back to Idle starts before the clip ends; a 2-second clip
							// gives 1.7 seconds.
							girlCurrentStateDuration = girl.animation[girlCurrentState].length - 0.3f;
							break;
						}
					}
					// The integer Range excludes its upper bound, so the four actions are equally
					// likely.
					switch (Random.Range(0, 4)) {
						case 0:
							girlCurrentState = "WaveToBrother";
							girlCurrentStateDuration = girl.animation[girlCurrentState].length - 0.3f;
							// Only a random wave sets this flag, not a reply, so a reply never
							// triggers a further response.
							girlWaved = true;
							break;
						case 1:
							girlCurrentState = "LookAround";
							girlCurrentStateDuration = girl.animation[girlCurrentState].length - 0.3f;
							break;
						case 2:
							girlCurrentState = "ScratchFace";
							girlCurrentStateDuration = girl.animation[girlCurrentState].length - 0.3f;
							break;
						case 3:
							girlCurrentState = "HandThrow";
							girlCurrentStateDuration = girl.animation[girlCurrentState].length - 0.3f;
							break;
					}
					break;
				case "Select":
					girlCurrentState = "Idle";
					// After the Select clip chosen in SelectGirl, the girl idles for a fixed
					// second before the next random action.
					girlCurrentStateDuration = 1.0f;
					break;
				case "LookAround":
					girlCurrentState = "Idle";
					girlCurrentStateDuration = Random.Range(0.5f, 4f);
					break;
				case "WaveToBrother":
					girlCurrentState = "Idle";
					girlCurrentStateDuration = Random.Range(0.5f, 4f);
					break;
				case "ScratchFace":
					girlCurrentState = "Idle";
					girlCurrentStateDuration = Random.Range(0.5f, 4f);
					break;
				case "HandThrow":
					girlCurrentState = "Idle";
					girlCurrentStateDuration = Random.Range(0.5f, 4f);
					break;
			}
			// The timer restarts and the animation crossfades every time a transition fires,
			// including Select to Idle.
			girlLastStateChangeTime = Time.time;
			girl.animation.CrossFade(girlCurrentState);
		}
	}
	
	private void UpdateBoyState(float forceUpdateTime = -1) {
		if (forceUpdateTime > 0f) {
			boyLastStateChangeTime = Time.time;
			boyCurrentStateDuration = forceUpdateTime;
			boyCurrentState = "Idle";
		}
		
		// Mirrors UpdateGirlState, with LookAtSister as the boy's reply to a wave and his own
		// random trigger for the girl's wave.
		if (boyCurrentStateDuration < (Time.time - boyLastStateChangeTime)) {
			switch (boyCurrentState) {
				case "Idle":
					if (girlWaved) {
						girlWaved = false;
						if (Random.value > 0.2f) {
							boyCurrentState = "LookAtSister";
							boyCurrentStateDuration = boy.animation[boyCurrentState].length - 0.3f;
							break;
						}
					}
					switch (Random.Range(0, 4)) {
						case 0:
							boyCurrentState = "LookAtSister";
							boyCurrentStateDuration = boy.animation[boyCurrentState].length - 0.3f;
							boyWaved = true;
							break;
						case 1:
							boyCurrentState = "LookAround";
							boyCurrentStateDuration = boy.animation[boyCurrentState].length - 0.3f;
							break;
						case 2:
							boyCurrentState = "DiggingMusic";
							boyCurrentStateDuration = boy.animation[boyCurrentState].length - 0.3f;
							break;
						case 3:
							boyCurrentState = "HornBonche";
							boyCurrentStateDuration = boy.animation[boyCurrentState].length - 0.3f;
							break;
					}
					break;
				case "Select":
					boyCurrentState = "Idle";
					boyCurrentStateDuration = 1.0f;
					break;
				case "LookAround":
					boyCurrentState = "Idle";
					boyCurrentStateDuration = Random.Range(0.5f, 4f);
					break;
				case "LookAtSister":
					boyCurrentState = "Idle";
					boyCurrentStateDuration = Random.Range(0.5f, 4f);
					break;
				case "DiggingMusic":
					boyCurrentState = "Idle";
					boyCurrentStateDuration = Random.Range(0.5f, 4f);
					break;
				case "HornBonche":
					boyCurrentState = "Idle";
					boyCurrentStateDuration = Random.Range(0.5f, 4f);
					break;
			}
			boyLastStateChangeTime = Time.time;
			boy.animation.CrossFade(boyCurrentState);
		}
	}
	
	private IEnumerator AnimateButtons(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		startButton.SetActive(true);
		startButton.animation.PlayQueued("Pulse");
		title.SetActive(true);
	}
	
	private GameObject mouseDownObject;
	private Vector3 mouseDownObjectNormalScale;
	/// <summary>
	/// TBMenuButton objects play their own press animation. Other objects are scaled up by the
	/// factor after their normal scale is saved, so RestoreMouseDownObject can undo it; 1.1 makes a
	/// scale of 2 become 2.2.
	/// </summary>
	private void SetMouseDownObject(GameObject go, float scale = 1.1f) {
		mouseDownObject = go;
		if (mouseDownObject != null) {
			TBMenuButton mb = mouseDownObject.GetComponent<TBMenuButton>();
			if (mb != null) {
				mb.AnimateButtonPress();
			} else {
				mouseDownObjectNormalScale = mouseDownObject.transform.localScale;
				mouseDownObject.transform.localScale = mouseDownObjectNormalScale * scale;
			}
		}
	}
	/// <summary>
	/// Called after every mouse release, so the pressed look never outlasts the release.
	/// mouseDownObject is always cleared, which stops a later release from matching an old press.
	/// </summary>
	private void RestoreMouseDownObject() {
		if (mouseDownObject != null) {
			TBMenuButton mb = mouseDownObject.GetComponent<TBMenuButton>();
			if (mb != null) {
				mb.AnimateButtonRelease();
			} else {
				mouseDownObject.transform.localScale = mouseDownObjectNormalScale;
				mouseDownObject = null;
			}
			mouseDownObject = null;
		}
	}
	
	private Material backdropMat;
	private float backdropMatAlpha = 1.0f;
	private float fadeTime = 0.4f;
	/// <summary>
	/// The material is fetched on first use and cached. Alpha starts at 1, so the menu opens white
	/// and fades out at 1/fadeTime per second: with 0.25 seconds at 60 frames per second, each
	/// frame removes about 0.067 and the fade takes about 15 frames.
	/// </summary>
	private void UpdateFadeBackdrop() {
		if (displayState == DisplayState.Loading) return;
		// Once the backdrop deactivates itself at alpha 0, this stops all fading until LoadLevel
		// turns it back on.
		if (whiteBackdrop.activeInHierarchy == false) return;
		if (backdropMat == null) {
			backdropMat = whiteBackdrop.renderer.material;
		}
		if (displayState == DisplayState.StartingGame) {
			backdropMatAlpha = Mathf.Clamp01(backdropMatAlpha + Time.deltaTime/fadeTime);
		} else {
			backdropMatAlpha = Mathf.Clamp01(backdropMatAlpha - Time.deltaTime/fadeTime);
		}
		Color backdropColor = new Color(1,1,1,1);
		backdropColor.a = backdropMatAlpha;
		backdropMat.color = backdropColor;
		// Clamp01 makes the alpha land on exactly 0, so this exact comparison is met.
		if (backdropMatAlpha == 0f) {
			whiteBackdrop.SetActive(false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// Check for inputs
		if (displayState != DisplayState.Loading && displayState != DisplayState.StartingGame) {
			// Escape acts only while the camera is still. It quits from the PlayButton view and
			// otherwise steps back one state with a two-second move.
			if (Input.GetKeyDown(KeyCode.Escape) && transitionTarget == null) {
				if (displayState == DisplayState.PlayButton) {
					Application.Quit();
				} else if (displayState == DisplayState.CharacterSelection) {
					SetDisplayState(DisplayState.PlayButton, 2f);
				} else if (displayState == DisplayState.SceneSelection) {
					SetDisplayState(DisplayState.CharacterSelection, 2f);
				}
			}
			if (Input.GetMouseButtonDown(0)) {
				RaycastHit hit;
				Ray guiRay = base.camera.ScreenPointToRay(Input.mousePosition);
				Ray worldRay = worldCamera.ScreenPointToRay(Input.mousePosition);
				// The overlay camera's ray is tested first. If it hits anything, the world ray is
				// never cast, so overlay objects block clicks on the characters and signs behind
				// them.
				if (Physics.Raycast(guiRay,out hit, 100f)) {
					// The start button ignores presses while ParentalLock is visible.
					if ((displayState == DisplayState.PlayButton) && (hit.collider.gameObject == startButton) && ParentalLock.visible == false) {
						SetMouseDownObject(hit.collider.gameObject);
					} else if ((displayState == DisplayState.CharacterSelection) && (hit.collider.gameObject == backToIntroButton)) {
						SetMouseDownObject(hit.collider.gameObject);
					} else if ((displayState == DisplayState.SceneSelection) && (hit.collider.gameObject == backToCharacterSelectionButton)) {
						SetMouseDownObject(hit.collider.gameObject);
					} 
				} else if (Physics.Raycast(worldRay, out hit, 100f)) {
					// Character and scene choices act on the press itself, while overlay buttons
					// wait for a matching release.
					if ((displayState == DisplayState.CharacterSelection) && (hit.collider.gameObject == char1Button)) {
						SelectBoy(hit);
#pragma warning disable 162
					} else if ((displayState == DisplayState.CharacterSelection) && (hit.collider.gameObject == char2Button)) {
						SelectGirl(hit);
						
					} else if ((displayState == DisplayState.SceneSelection) && (hit.collider.gameObject == driveButton)) {
						SelectDrive(hit);
					} else if ((displayState == DisplayState.SceneSelection) && (hit.collider.gameObject == editorButton)) {
						SelectEditor(hit);
					}  
#pragma warning restore 162
				}
			} else if (Input.GetMouseButtonUp(0)) {
				RaycastHit hit;
				Ray guiRay = base.camera.ScreenPointToRay(Input.mousePosition);
				Ray worldRay = worldCamera.ScreenPointToRay(Input.mousePosition);
				if (Physics.Raycast(guiRay,out hit, 100f)) {
					// An overlay button fires only if the release lands on the same object
					// recorded at press time.
					if ((displayState == DisplayState.PlayButton) && (hit.collider.gameObject == startButton) && (hit.collider.gameObject == mouseDownObject)) {
						base.audio.PlayOneShot(hit.collider.gameObject.audio.clip);
						// Marking the intro done makes later menu loads start in SceneSelection.
						MeldaToSettings.introDone = true;
						SetDisplayState(DisplayState.CharacterSelection, 2f);
					} else if ((displayState == DisplayState.CharacterSelection) && (hit.collider.gameObject == backToIntroButton) && (hit.collider.gameObject == mouseDownObject)) {
						base.audio.PlayOneShot(hit.collider.gameObject.audio.clip);
						SetDisplayState(DisplayState.PlayButton, 2f);
					} else if ((displayState == DisplayState.SceneSelection) && (hit.collider.gameObject == backToCharacterSelectionButton) && (hit.collider.gameObject == mouseDownObject)) {
						base.audio.PlayOneShot(hit.collider.gameObject.audio.clip);
						SetDisplayState(DisplayState.CharacterSelection, 2f);
					} 
				} else if (Physics.Raycast(worldRay, out hit, 100f)) {
					if ((displayState == DisplayState.CharacterSelection) && (hit.collider.gameObject == char1Button) && (hit.collider.gameObject == mouseDownObject)) {
						// already selected
					} else if ((displayState == DisplayState.CharacterSelection) && (hit.collider.gameObject == char2Button) && (hit.collider.gameObject == mouseDownObject)) {
						// already selected
					} else if ((displayState == DisplayState.SceneSelection) && (hit.collider.gameObject == driveButton) && (hit.collider.gameObject == mouseDownObject)) {
					} else if ((displayState == DisplayState.SceneSelection) && (hit.collider.gameObject == editorButton) && (hit.collider.gameObject == mouseDownObject)) {
					}  
				}
				RestoreMouseDownObject();
			}
		}
		
		// Runs every frame in every state: the character animations, then the camera tween (which
		// may refresh the display on arrival), then the backdrop fade.
		UpdateGirlState();
		UpdateBoyState();
		UpdateCameraPosition();
		UpdateFadeBackdrop();
		
		
		
	}
	
	private void SelectBoy(RaycastHit hit) {
		// The click sound is delayed slightly. The chosen car name is stored for the next scene.
		// Select lasts 1.32 seconds, then the Select case in UpdateBoyState idles for one second.
		hit.collider.audio.PlayDelayed(0.2f);
		MeldaToSettings.chosenPlayerObjectName = "CarWithCharacter";
		boyCurrentState = "Select";
		boyCurrentStateDuration = 1.32f;
		boyLastStateChangeTime = Time.time;
		boy.animation.CrossFade("Select");
		StartCoroutine("AnimateWorldSign");
		StartCoroutine("AnimateEditorSign");
		// The 4-second move gives the signs time to fall in and settle before the camera reaches
		// the scene view.
		SetDisplayState(DisplayState.SceneSelection, 4f);
	}
	
	private void SelectGirl(RaycastHit hit) {
		// The same as SelectBoy for the girl, with a 0.3-second sound delay, the second car name
		// and a 1.92-second Select.
		hit.collider.audio.PlayDelayed(0.3f);
		MeldaToSettings.chosenPlayerObjectName = "CarWithCharacter2";
		girlCurrentState = "Select";
		girlCurrentStateDuration = 1.92f;
		girlLastStateChangeTime = Time.time;
		girl.animation.CrossFade("Select");
		StartCoroutine("AnimateWorldSign");	
		StartCoroutine("AnimateEditorSign");
		SetDisplayState(DisplayState.SceneSelection, 4f);
	}
	
	private void SelectDrive(RaycastHit hit) {
		base.audio.PlayOneShot(hit.collider.gameObject.audio.clip);
		// Stopping the sign coroutine keeps its pending Idle crossfade from overriding Select.
		// Rewind makes Select play from its start.
		StopCoroutine("AnimateWorldSign");
		worldSign.animation.Rewind("Select");
		worldSign.animation.CrossFade("Select");
		// StartingGame blocks all menu input. The zero-second move snaps the camera to camPos3,
		// where it already is.
		SetDisplayState(DisplayState.StartingGame, 0f);
		StartCoroutine(LoadLevel("Drive", worldSign.animation["Select"].length));
	}
	
	private void SelectEditor(RaycastHit hit) {
		base.audio.PlayOneShot(hit.collider.gameObject.audio.clip);
		StopCoroutine("AnimateEditorSign");
		editorSign.animation.Rewind("Select");
		editorSign.animation.CrossFade("Select");
		SetDisplayState(DisplayState.StartingGame, 0f);
		StartCoroutine(LoadLevel("Editor", editorSign.animation["Select"].length));
	}
	
	private IEnumerator LoadLevel(string levelName, float waitTime) {
		if (MeldaToSettings.musicPlayer != null) {
			MeldaToSettings.musicPlayer.setIntroMode(false);
		}
		// Logs which scene was loaded and which character was chosen.
		TelvelixGrowTool.Facade.TrackEvent("Scene Loaded", new Dictionary<string, object>{{ "sceneName", levelName }, { "chosenPlayer", MeldaToSettings.chosenPlayerObjectName }}, true);
		// The backdrop comes on 0.35 seconds before the load, long enough for the 0.25-second fade
		// to reach full white. For a 1.5-second Select clip, the backdrop appears at 1.15 seconds
		// and the level loads at 1.5 seconds.
		yield return new WaitForSeconds(waitTime - 0.35f);
		whiteBackdrop.SetActive(true);
		fadeTime = standardFadeTime;
		yield return new WaitForSeconds(0.35f);
		Application.LoadLevel(levelName);
	}
	
	void OnDestroy() {
		// Hides the Facade GUI when the menu object is destroyed.
		TelvelixGrowTool.Facade.HideGUI(false);
	}
	
	
	private void ShowTelvelixNews() {
		StartCoroutine(ShowTelvelixNewsAfterDelay(1f));
	}
	
	private IEnumerator ShowTelvelixNewsAfterDelay(float delay) {
		yield return new WaitForSeconds(delay);
	}
	
	private void ShowTelvelixNewsInstant() {
		// Called only when the camera has arrived in the PlayButton view.
		Facade.ShowGUI(true, false);
	}
	
	private void HideTelvelixNews() {
		Facade.HideGUI(true);
	}
	
	IEnumerator LoadResources() {
		// FinishStart runs before the first yield, so it happens inside the StartCoroutine call in
		// Start. Setting the flag makes later menu loads call FinishStart directly.
		FinishStart();
		MeldaToSettings.bHasLoadedAssets = true;
		yield return null;
	}
}
