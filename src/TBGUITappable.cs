/*
 * Turns the base hit data into a button. A touch that begins inside the circle or rectangle claims
 * the button and plays its press animation. Lifting it outside cancels; lifting inside plays the
 * release animation and notifies the controller. The ref curTouchIndex carries the claimed touch
 * between calls, so only the owning button handles a release, and with a release clip the
 * notification waits for the clip while blocking further input.
 */
using UnityEngine;
using System.Collections;

public class TBGUITappable : TBGUIElement {

	public string pressAnimationName;
	public string releaseAnimationName;
	public string cancelAnimationName;
	public string appearAnimationName;
	
	public bool dontPlaySound;
	
	void OnEnable () {
		// Clearing busy here also covers a coroutine stopped by OnDisable before it could reset
		// the flag.
		buttonIsBusy = false;
		MyTouchIndex = -1;
		waitingForRelease = false;
		if (MyAnimationComponent != null && appearAnimationName != string.Empty) {
			MyAnimationComponent.Play(appearAnimationName);
		}
		else RestoreButtonAnimState();
	}
	
	void OnDisable () {
		StopCoroutine("DeferredControllerNotify");
	}

	bool buttonIsBusy;

	public void RestoreButtonAnimState ()
	{
		if (MyAnimationComponent != null && cancelAnimationName != string.Empty) {
			MyAnimationComponent[cancelAnimationName].enabled = true;
			// Enabling the cancel clip at normalized time 1 poses the button at the end of that
			// clip.
			MyAnimationComponent[cancelAnimationName].normalizedTime = 1;
		}
	}

	public void TapButton(TBGUIController.VirtualTouch inputTouch, ref int curTouchIndex) {
		if (buttonIsBusy) {
			return;
		}
		
		if (MyTouchIndex == -1 && inputTouch.phase == TouchPhase.Began) {

			// A nonzero squared radius means the collider was a sphere, so a circle test is used;
			// otherwise the rectangle of half-size onScreenSize around posOffset.
			if (onScreenRadiusSqr != 0) {
				if ((inputTouch.position - posOffset).sqrMagnitude <= onScreenRadiusSqr) {
					waitingForRelease = true;
				}
			} else {
				if (inputTouch.position.x < posOffset.x + onScreenSize.x && inputTouch.position.x > posOffset.x- onScreenSize.x
					&& inputTouch.position.y < posOffset.y + onScreenSize.y && inputTouch.position.y > posOffset.y- onScreenSize.y ) {
						waitingForRelease = true;
				}
			}

			if (waitingForRelease) {
				if (MyAnimationComponent != null && pressAnimationName != string.Empty) {
					MyAnimationComponent.Play(pressAnimationName);
				}
				MyTouchIndex = inputTouch.touchIndex;
				curTouchIndex = MyTouchIndex;
			}
		}
		else if (waitingForRelease && MyTouchIndex > -1 && MyTouchIndex == curTouchIndex) {
			if ( inputTouch.phase == TouchPhase.Ended || inputTouch.phase == TouchPhase.Canceled ) {
				bool shouldCancel = false;
				if (onScreenRadiusSqr != 0) {
					if ( (inputTouch.position - posOffset).sqrMagnitude > onScreenRadiusSqr ) {
						shouldCancel = true;
					}
				} else {
					if (inputTouch.position.x > posOffset.x + onScreenSize.x || inputTouch.position.x < posOffset.x - onScreenSize.x
					|| inputTouch.position.y > posOffset.y + onScreenSize.y || inputTouch.position.y < posOffset.y - onScreenSize.y ) {
						shouldCancel = true;
					}
				}

				if (shouldCancel) {
					// Touch moved to another place from Press to Release, cancel input
					if (MyAnimationComponent != null && cancelAnimationName != string.Empty) {
						MyAnimationComponent.Play(cancelAnimationName);
					}
					if (MyAnimationComponent != null && pressAnimationName != string.Empty) {
						MyAnimationComponent.Rewind(pressAnimationName);
					}
					waitingForRelease = false;
					MyTouchIndex = -1;
					curTouchIndex = MyTouchIndex;
					
				} else {
					// Touch stayed within button shape or radius
					if (MyAnimationComponent != null && releaseAnimationName != string.Empty) {
						MyAnimationComponent.Play(releaseAnimationName);
						// Started by name so that OnDisable can stop it by the same name.
						StartCoroutine("DeferredControllerNotify", MyAnimationComponent[releaseAnimationName].length);
					} else {
						// Without a release clip both controller callbacks fire at once, in this
						// order.
						myController.PreTappableTap(this);
						myController.OnTappableTap(this);
					}
					if (!dontPlaySound) TBEditor.activeEditor.PlayButtonReleaseSound();
					waitingForRelease = false;
					MyTouchIndex = -1;
					curTouchIndex = MyTouchIndex;
				}
			}
		} 
	}
	

	IEnumerator DeferredControllerNotify(float waitTime) {
		buttonIsBusy = true;
		myController.PreTappableTap(this);
		yield return new WaitForSeconds(waitTime);
		// After the clip's length, waiting for the end of the frame lets that frame finish
		// rendering before OnTappableTap runs.
		yield return new WaitForEndOfFrame();
		myController.OnTappableTap(this);
		buttonIsBusy = false;
	}
}
