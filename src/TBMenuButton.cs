/*
 * Animates a Unity object's local scale between its resting size, a pressed size 10% larger and a
 * nearly invisible faded size. Each public Animate call records the current scale, the start time
 * and a target; Update then interpolates linearly until the duration passes and snaps to the
 * target. Disappearing can also spin the object and deactivate it once it has faded. Awake must
 * run before any Animate call, since it captures the resting scale and rotation that the other
 * methods return to.
 */
using UnityEngine;

public class TBMenuButton : MonoBehaviour {
	
	private Vector3 fadedScale = new Vector3(0.01f, 0.01f, 0.01f);
	private float scaleChangeDuration = 0.175f;
	private float scaleChangeAppearDuration = 0.07f;
	private float scaleChangeAwayDuration = 0.175f;
	public bool bRotateOnPress;
	/// <summary>
	/// Spinning happens only during a disappear whose bRotateOnPress was set at call time.
	/// </summary>
	private bool rotateNow;
	private Quaternion standardRotation;
	
	private Vector3 standardScale;
	private Vector3 pressedScale;
	
	private Vector3 targetScale;
	private Vector3 startScale;
	private float scaleChangeTime;
	
	private bool wantsDeactivationAfterDisappearing;
	private float rotateSpeed;
	
	void Awake(){
		standardScale = transform.localScale;
		pressedScale = standardScale * 1.1f;
		targetScale = startScale = standardScale;
		standardRotation = transform.rotation;
	}
	
	void Update(){
		if(targetScale != startScale){
			float elapsedTime = Time.time - scaleChangeTime;
			if(elapsedTime < scaleChangeDuration){
				
				float fraction = elapsedTime / scaleChangeDuration;
				
				transform.localScale = Vector3.Lerp(startScale, targetScale, fraction);
				
				if(rotateNow){
					// The speed grows by 8000 degrees per second every second, so the spin
					// accelerates. For example, after 0.1 s it turns about 800 degrees per second.
					rotateSpeed += 8000 * Time.deltaTime;					
					transform.Rotate(Vector3.up, Time.deltaTime * rotateSpeed);
				}				
			} else {
				transform.localScale = targetScale;			
				// Deactivation happens only when the finished target is exactly the faded scale,
				// so a press or appear that replaced the target cancels it.
				if(targetScale == fadedScale && wantsDeactivationAfterDisappearing){
					gameObject.SetActive(false);
				}
				// Making target equal to start marks the animation idle, so Update skips work
				// until the next Animate call sets a new target.
				targetScale = startScale;
			}
		}
	}
	
	public void AnimateButtonPress(){
		scaleChangeTime = Time.time;
		targetScale = pressedScale;
		startScale = transform.localScale;
	}
	
	public void AnimateButtonRelease(){
		scaleChangeTime = Time.time;
		// While a deactivating disappear is pending, the target is left alone, so a release does
		// not grow the button back.
		if (!wantsDeactivationAfterDisappearing)
			targetScale = standardScale;
		startScale = transform.localScale;
	}
	
	public void AnimateAppear(){
		scaleChangeTime = Time.time;
		wantsDeactivationAfterDisappearing = false;
		startScale = gameObject.transform.localScale;
		targetScale = standardScale;
		rotateNow = false;
		transform.rotation = standardRotation;
		// The short appear duration stays in effect for later presses and releases until
		// AnimateDisappear sets another one.
		scaleChangeDuration = scaleChangeAppearDuration;
	}
	
	public void AnimateDisappear (bool wantsDeactivation) {
		scaleChangeTime = Time.time;
		wantsDeactivationAfterDisappearing = wantsDeactivation;
		rotateNow = bRotateOnPress;		
		if (rotateNow)
		{
			// A spinning disappear lasts 0.35 s, twice the plain 0.175 s, which leaves time for
			// the spin to build up.
			scaleChangeDuration = 0.35f;
			rotateSpeed = 0.0f;		
		}
		else
		{
			scaleChangeDuration = scaleChangeAwayDuration;
		}
		startScale = gameObject.transform.localScale;
		targetScale = fadedScale;
	}
	
	public void InitialDisable(){
		// Starting at the faded scale makes a later AnimateAppear grow the button from almost
		// nothing.
		transform.localScale = fadedScale;
		gameObject.SetActive(false);
	}
}
