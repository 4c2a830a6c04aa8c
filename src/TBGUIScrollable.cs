/*
 * Scrolls a horizontal shelf of items by finger drag, then lets it coast. Start builds the items
 * from the child shelf setup and derives the allowed x range. OnScroll, fed touches by the
 * controller, claims a touch that begins inside the element's rectangle, drags the base with it
 * and records recent moves. Once the finger lifts, Update applies the averaged velocity with
 * friction and maps speed to the scroll sound.
 */
using UnityEngine;

public class TBGUIScrollable : TBGUIElement {
	public Transform ScrollableItemsBase;
	public TBShelfItem[] items;
	
	private Vector2 ScrollLimits = new Vector2();
	
	bool isScrolling;
	float startPosXSelf;
	float startPosXFinger;
	float prevXPos;
	
	float myVelocity;
	float myFriction = 4.0f;
	float[] moves = new float[5];
	int movesAmount;
	int movesIndex;
	
	float itemRadiusMarginFactor = 2.35f;

	AudioSource MyAudio;

	void Start () {

		TBShelfSetup shelfSetup = GetComponentInChildren<TBShelfSetup>();

		int prefabAmount = shelfSetup.itemConfigs.Length;

		items = shelfSetup.CreateShelfItems(ScrollableItemsBase);
		
		float screenWidthWorld = 
			(myCamera.ScreenToWorldPoint( new Vector3(Screen.width, 0, 0) ).x - 
			myCamera.ScreenToWorldPoint( new Vector3 ( 0,0,0) ).x);
			
		ScrollLimits.x = ScrollableItemsBase.position.x;
		// ScrollLimits.x is the starting x and the upper clamp bound, ScrollLimits.y the lower
		// one; with 5 items, xInterval 2, screen width 10 and itemRadius 1, y = x - 8 + (10 -
		// 2.35) = x - 0.35.
		ScrollLimits.y = ScrollableItemsBase.position.x + 
			(- shelfSetup.xInterval*(prefabAmount - 1) + (screenWidthWorld - shelfSetup.itemRadius*itemRadiusMarginFactor));		
		
		MyAudio = audio;
	}

	public bool OnScroll(TBGUIController.VirtualTouch inputTouch) {
		if ( MyTouchIndex == -1 && inputTouch.phase == TouchPhase.Began) {
			if (inputTouch.position.x < posOffset.x + onScreenSize.x && inputTouch.position.x > posOffset.x- onScreenSize.x
				&& inputTouch.position.y < posOffset.y + onScreenSize.y && inputTouch.position.y > posOffset.y- onScreenSize.y ) {
					
					isScrolling = true;
				}

			if (isScrolling) {
				startPosXFinger = myCamera.ScreenToWorldPoint(inputTouch.position).x;
				startPosXSelf = ScrollableItemsBase.position.x;
				prevXPos = startPosXFinger;
				myVelocity = 0;
				movesAmount = 0;
				movesIndex = 0;
				MyTouchIndex = inputTouch.touchIndex;
				return true;
			}
		}
		
		else if ( isScrolling) {
			float curXPos = myCamera.ScreenToWorldPoint(inputTouch.position).x;
			if (MyTouchIndex == inputTouch.touchIndex) {
				if (inputTouch.phase == TouchPhase.Moved) {
					Vector3 pos = ScrollableItemsBase.position;
					// The base moves by the finger's world-x travel since the touch began, kept
					// between the two limits.
					pos.x = Mathf.Clamp(startPosXSelf - (startPosXFinger - curXPos) , ScrollLimits.y, ScrollLimits.x);
					ScrollableItemsBase.position = pos;
				}
			
				// Runs for every event of the tracked touch. It keeps the last up to 5 moves in a ring
				// buffer and averages them for the release velocity.
				movesAmount = Mathf.Min(5, movesAmount + 1);
				moves[movesIndex] = (curXPos - prevXPos);
				movesIndex += 1;
				if (movesIndex > 4) movesIndex = 0;
				prevXPos = curXPos;
				myVelocity = 0;
				for (int i = 0; i < movesAmount; i++) {
					myVelocity += moves[i];
				}
			
				// For recorded moves of 0.1, 0.2 and 0.3 the release velocity is 0.2 world units
				// per event.
				myVelocity /= movesAmount;
			}
			
			
			if (MyTouchIndex == inputTouch.touchIndex) {
				if ( inputTouch.phase == TouchPhase.Ended || inputTouch.phase == TouchPhase.Canceled ) {
					StopScrolling();
					return false;
				}
			}
			
			// Touches from other fingers are also reported as handled while a scroll is active.
			return true;
		}
		return false;
	}
	
	public void StopScrolling () {
		isScrolling = false;
		MyTouchIndex = -1;
	}
	
	void Update () {
		if (!isScrolling && myVelocity != 0) {
			// Friction removes 4 units per second toward zero while the velocity is added to x
			// once per frame; at 60 fps a velocity of 0.2 stops after three frames.
			if (myVelocity > 0) myVelocity = Mathf.Max(0, myVelocity - Time.deltaTime * myFriction);
			else myVelocity = Mathf.Min(0, myVelocity + Time.deltaTime * myFriction);
			
			Vector3 pos = ScrollableItemsBase.position;
			pos.x = Mathf.Clamp(pos.x + myVelocity, ScrollLimits.y, ScrollLimits.x);
			ScrollableItemsBase.position = pos;
			
			// Reaching either limit drops the remaining momentum.
			if (pos.x == ScrollLimits.x || pos.x == ScrollLimits.y) myVelocity = 0;
		}
		if (MyAudio != null) {
			float vel = Mathf.Abs(myVelocity)*2;
			MyAudio.pitch  = vel;
			MyAudio.volume = Mathf.Min(vel, 0.7f);
		}
	}
}
