/*
 * Places a GUI element relative to a chosen screen corner and turns its collider into screen-space
 * hit data for subclasses. Awake scales the designer offset to the current screen height and
 * checks for a box or sphere collider. It measures that collider in pixels, then moves the object
 * so the collider centre sits at the computed screen point. The collider is destroyed after
 * measuring, so touch tests use only posOffset, onScreenSize and onScreenRadiusSqr.
 */
using UnityEngine;

public class TBGUIElement : MonoBehaviour {
	public Vector3 elementPosition;
	
	public enum ScreenAlignment {
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
	}
	public ScreenAlignment ScreenEdge;
	public bool overrideInitialPosition;
	
	[HideInInspector]
	public float sizeXWorld;
	[HideInInspector]
	public float onScreenRadiusSqr;
	[HideInInspector]
	public Vector3 onScreenSize;

	protected int MyTouchIndex = -1;
	protected bool waitingForRelease;
	protected Vector3 posOffset;
	protected Vector3 inWorldOffset;
	public bool extraRadiusTouchScale = true;
	
	protected float RefScale;
	protected TBGUIController myController;
	protected Camera myCamera;
	protected Animation MyAnimationComponent;
	
	[HideInInspector]
	public Transform MyTransform;
	
	void Awake () {
		MyTransform = transform;
		MyAnimationComponent = GetComponentInChildren<Animation>();
		RefScale = Screen.height/TBGUIController.RefScreenHeight;
		
		// Adjust position of element to fit current device resolution
		Vector3 elementPos = elementPosition;
		// Only x and y scale; z, used as camera depth, keeps its unscaled value, so a ratio of 2
		// turns (10, 20, 5) into (20, 40, 5).
		elementPos *= RefScale;
		elementPos.z = elementPosition.z;
		elementPosition = elementPos;
		
		// Check for collider
		if (collider == null) {
			Debug.LogError(gameObject.ToString()+" GUI element has no collider");
			// Returning here leaves myController and myCamera unset, so the element is never
			// placed.
			return;
		};
		if (!(collider.GetType() == typeof(BoxCollider) || collider.GetType() == typeof(SphereCollider))) {
			Debug.LogError(gameObject.ToString()+" GUI element has unsupported collider");
			return;
		};
		
		myController 		= (TBGUIController) FindObjectOfType(typeof(TBGUIController));
		myCamera 			= myController.GetComponent<Camera>();
		Vector3 oldPosition = MyTransform.position;
	
		SetInitialScreenSizeAndPosition();
		
		// posOffset is where the collider centre should appear; subtracting its current pixel
		// position, measured while the object sits at the screen origin, gives the screen shift.
		Vector3 screenPos = posOffset - myCamera.WorldToScreenPoint( MyTransform.position + inWorldOffset );
		Vector3 worldPos = myCamera.ScreenToWorldPoint(screenPos + new Vector3 (0, 0, elementPosition.z));
		if (!overrideInitialPosition) {
			MyTransform.position = worldPos;
		} else {
			MyTransform.position = oldPosition;
		}
	}
	
	public void RestoreAnim() {
		if (MyAnimationComponent != null) MyAnimationComponent.Rewind();
	}
	
	private void SetInitialScreenSizeAndPosition() {
		// Screen.dpi reports 0 when unknown, so 160 is used; at height 800 dpiRel is 0.2, widening
		// the squared touch radius by 20 percent.
		float dpi = (Screen.dpi == 0) ? 160.0f : Screen.dpi;
		float dpiRel = dpi/Screen.height;
		// Sitting at the world point of pixel (0,0) makes the WorldToScreenPoint results below
		// read as pixel sizes.
		MyTransform.position = myCamera.ScreenToWorldPoint (Vector3.zero);
		BoxCollider boxCollider = GetComponent<BoxCollider>();
		SphereCollider sphereCollider = GetComponent<SphereCollider>();
		
		if (boxCollider != null) {
			sizeXWorld = boxCollider.size.x * MyTransform.localScale.x;
			onScreenSize = myCamera.WorldToScreenPoint( MyTransform.position + Vector3.Scale(boxCollider.size*0.5f, MyTransform.localScale) );
			inWorldOffset = Vector3.Scale(boxCollider.center, MyTransform.localScale);
		} else if (sphereCollider != null) {
			float sizeMult = Mathf.Max(new float[]{MyTransform.localScale.x, MyTransform.localScale.y, MyTransform.localScale.z});
			sizeXWorld = sphereCollider.radius * sizeMult;
			onScreenSize = myCamera.WorldToScreenPoint( MyTransform.position + Vector3.one * sphereCollider.radius * sizeMult );
			// onScreenSize holds pixel half-extents; for spheres its x value is the radius, while
			// boxes leave onScreenRadiusSqr at 0.
			float onScreenRadius = onScreenSize.x;
			onScreenRadiusSqr = onScreenRadius*onScreenRadius;
			if (extraRadiusTouchScale) onScreenRadiusSqr *= (1 + dpiRel);
			inWorldOffset = sphereCollider.center*sizeMult;
		}

		
		// Each branch insets the centre from its corner by elementPosition plus the half-size,
		// counting top and right from Screen.height and Screen.width.
		if (ScreenEdge == ScreenAlignment.BottomLeft) {
			posOffset = new Vector3 (
			
			(elementPosition.x + onScreenSize.x),
			(elementPosition.y + onScreenSize.y),
			2 );
		} else if (ScreenEdge == ScreenAlignment.TopLeft) {
			posOffset = new Vector3 (
			(elementPosition.x + onScreenSize.x),
			Screen.height - (elementPosition.y + onScreenSize.y),
			2); 
		} else if (ScreenEdge == ScreenAlignment.TopRight) {
			posOffset = new Vector3 (
			Screen.width - (elementPosition.x + onScreenSize.x),
			Screen.height - (elementPosition.y + onScreenSize.y),
			2 );
		} else if (ScreenEdge == ScreenAlignment.BottomRight) {
			posOffset = new Vector3 (
			Screen.width - (elementPosition.x + onScreenSize.x),
			elementPosition.y + onScreenSize.y,
			2 );
		}
			
		Destroy(collider);
	}
	
	public void UpdateScreenPosFromWorld() {
		// Keeps hit tests on the animated child as it moves; this needs an Animation component in
		// the children.
		posOffset = myCamera.WorldToScreenPoint(MyAnimationComponent.transform.position + inWorldOffset);
	}
}
