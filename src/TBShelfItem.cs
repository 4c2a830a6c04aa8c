/*
 * A shelf slot that hands out instances of its configured prefabs. Start picks the slot's icon
 * from an atlas by shifting mesh UVs and fills the stock to a maximum scaled by device level. A
 * grab spends one unit and casts the pointer ray onto the ground layer, or the world y=0 plane, to
 * place a new instance. At the end of the frame it hands that instance to the GUI controller as a
 * fresh drag. The static InstantiatePrefabFromConfig overloads rebuild objects from configs,
 * register their config holders with the active editor and re-home their pieces; the item-config
 * overload also draws stock from the matching shelf slot.
 */
using UnityEngine;
using System.Collections;

public class TBShelfItem : TBGUIElement{
	
	public TBShelfItemConfig myConfig;
	private Vector3 onScreenPos;
	/// <summary>
	/// Together with iconTextureSize this gives one atlas cell as 200/2048 ≈ 0.0977 in UV space.
	/// </summary>
	private float pxPerIcon = 200;
	private float iconTextureSize = 2048;
	private float radiusSqr;
	private TBGUIController controller;
	private Camera guiCamera;
	private int currentAmount;
	// the initial amount is defined by the config, the default maxAmount is the same.
	// maxAmount might later be set different res devices etc
	private int maxAmount;
	public MeshFilter iconMesh;
	public MeshFilter ringMesh;
	public GameObject shelf;
	
	private float mouseDownTime;
	private bool mouseDownDecisionPending;
	private Vector3 mouseDownPosition;
	private bool trackingMouseForScrolling;
	private Vector3 lastScrollPosition;
	/// <summary>
	/// Cycles through myConfig.prefabName, so a slot with three names spawns them in order 0, 1, 2,
	/// 0 and so on.
	/// </summary>
	private int curPrefabIndex;
	private float holdStillThreshold = 0.1f;
	private float holdStillDistance = 0.05f;
	
	[HideInInspector]
	public UnityEngine.Vector3 rendererOffset = new UnityEngine.Vector3();
	
	
	public static float HeightOffsetForNewObjects = 23;
	
	// Use this for initialization
	void Start () {
		// Start expects a TBGUIController in the scene, with a Camera on the same object.
		controller = (TBGUIController)FindObjectOfType(typeof(TBGUIController));
		guiCamera = controller.gameObject.GetComponent<UnityEngine.Camera>();
		float scale = pxPerIcon/iconTextureSize;
		if(iconMesh != null){
			UnityEngine.Vector2[] uvs = iconMesh.mesh.uv;
			for(int i = 0; i < uvs.Length; i++){
				// Offsets are added to the existing UVs, so the mesh must map the first atlas
				// cell. For example, IconIndexX 3 shifts u by about 0.293.
				uvs[i].x += myConfig.IconIndexX * scale;
				uvs[i].y += myConfig.IconIndexY * scale;
			}
			
			iconMesh.mesh.uv = uvs;
		}
		currentAmount = myConfig.amountInShelf;
		// Device level changes recompute the maximum; currentAmount is only capped by it on the
		// next restore.
		TBSystemSettings.DeviceLevelChangeCallback += ConstrainCurrentAmountPerDevice;
		ConstrainCurrentAmountPerDevice();
		currentAmount = maxAmount;
	}
	
	void ConstrainCurrentAmountPerDevice(){
		// baseline 100% shelf items on laptop, 75% on iPad, 33% on iPhone
		float factor = 1.0f;
		if(TBSystemSettings.DeviceLevel < TBSystemSettings.Device_Performance.High){
			factor = 0.75f;
			if(TBSystemSettings.DeviceLevel < TBSystemSettings.Device_Performance.Medium){
				factor = 0.33f;
			}
		}
		// For example, amountInShelf 2 gives ceil(1.5)=2 at Medium and ceil(0.66)=1 below Medium.
		maxAmount = Mathf.CeilToInt(myConfig.amountInShelf * factor);
	}
	
	/// <summary>
	/// _Whiteness is 1 when turned off, 0.75 when the stock is empty, and 0 while stock remains.
	/// </summary>
	public void SetIconImage(bool turnOff = false){
		if(iconMesh != null){
			if(turnOff){
				iconMesh.renderer.material.SetFloat("_Whiteness", 1.0f);
			} else 
			if(currentAmount <= 0){
				iconMesh.renderer.material.SetFloat("_Whiteness", 0.75f);
			}
			else
			if(currentAmount > 0){
				iconMesh.renderer.material.SetFloat("_Whiteness", 0f);
			}
		}
	
	}
	
	
	/// <summary>
	/// Restores either the full stock or one unit, never above the device-scaled maximum.
	/// </summary>
	public void RestoreItem(bool full = false){
		if (full)
			currentAmount = maxAmount;
		else
			currentAmount = Mathf.Min(currentAmount + 1, maxAmount);
		SetIconImage();
	}
	
	
	public void DecrementCurrentAmount(){
		if(currentAmount > 0){
			currentAmount--;
			SetIconImage();
		}
	}
	
	/// <summary>
	/// With no stock, this returns false and does nothing else. A successful grab whitens the icon
	/// fully whatever stock is left.
	/// </summary>
	public bool GrabObjectFromShelf(Vector3 pickPos){
		if(currentAmount > 0){
			CreateInstance(pickPos);
			currentAmount--;
			SetIconImage(true);
			return true;
		}
		return false;					
	}
	
	/// <summary>
	/// Copies the slot's scale settings into a fresh TBItemConfig. Unlike the other overload, it
	/// takes no stock, because the grab path decrements the stock itself.
	/// </summary>
	public static GameObject InstantiatePrefabFromConfig(TBShelfItemConfig config, int prefabIndex, Vector3 position, Quaternion rotation){
		GameObject newObject = Instantiate(Resources.Load(config.prefabName[prefabIndex], typeof(GameObject)), position, rotation) as GameObject;
		TBItemConfig newConfig = new TBItemConfig();
		newConfig.prefabName = config.prefabName;
		newConfig.useCustomScale = config.useCustomScale;
		newConfig.customScale = config.customScale;
		newConfig.customScaleArray = config.customScaleArray;
		newConfig.useCustomYScale = config.useCustomYScale;
		newConfig.customYScale = config.customYScale;
		newConfig.prefabIndex = prefabIndex;
		
		FinishPrefab(newObject, newConfig, prefabIndex);
		return newObject;
	}
	
	/// <summary>
	/// Needs a TBDraggable and a shelf slot registered under the prefab name. If either is missing,
	/// it destroys the new object at once and returns null.
	/// </summary>
	public static GameObject InstantiatePrefabFromConfig(TBItemConfig newConfig, int prefabIndex, Vector3 position, Quaternion rotation){	
		GameObject newObject = Instantiate(Resources.Load(newConfig.prefabName[prefabIndex], typeof(GameObject)), position, rotation) as GameObject;
		// link new object and shelf item
		TBDraggable draggable = newObject.GetComponentInChildren<TBDraggable>();
		if(draggable == null){
			Debug.LogError("no draggable found in object "+ newObject);
			DestroyImmediate(newObject);
			return null;
		}
		draggable.RemoveShadow();
		TBShelfItem draggableShelfItem = null;	
		if(TBEditor.activeEditor.shelfItemsByPrefabName.TryGetValue(newConfig.prefabName[prefabIndex], out draggableShelfItem)){
			draggable.MyShelfItem = draggableShelfItem;
			draggableShelfItem.DecrementCurrentAmount();
		} else {
			Debug.Log("Couldn't find shelf item for "+newObject+", skipping this object.");
			DestroyImmediate(newObject);
			return null;
		}

		FinishPrefab(newObject, newConfig, prefabIndex);
		return newObject;
	}
	
	/// <summary>
	/// Attaches the config holder to the draggable's object and registers it with the editor. It
	/// then parents the object under the editor's objects folder, applies custom scale and sets
	/// each piece's home.
	/// </summary>
	private static void FinishPrefab(GameObject newObject, TBItemConfig newConfig, int prefabIndex){
		// if there is no draggable, it means that this part was lost at some point, so we skip it
		TBDraggable draggable = newObject.GetComponentInChildren<TBDraggable>();
		if(draggable == null){
			Debug.LogWarning("TBShelfItem.FinishPrefab found no draggable component in "+newObject+" for config "+newConfig.prefabName);
			return;
		}
		TBItemConfigHolder newConfigHolder = draggable.gameObject.AddComponent<TBItemConfigHolder>();			
		newConfigHolder.itemConfig = newConfig;
		newConfigHolder.homing = newObject.GetComponentInChildren<TBHoming>();
		TBEditor.activeEditor.allItemConfigHolders.Add(newConfigHolder);

		newObject.transform.parent = TBEditor.activeEditor.objectsFolder;
		if(newConfig.useCustomScale){
			// A non-empty customScaleArray, indexed by prefabIndex, overrides the uniform scale;
			// the y override applies last. For example, scale 2 with customYScale 0.5 gives (2,
			// 0.5, 2).
			Vector3 newScale =  Vector3.one * newConfig.customScale;
			if(newConfig.customScaleArray.Length > 0){			
				newScale = Vector3.one * newConfig.customScaleArray[prefabIndex];
			}
			if(newConfig.useCustomYScale){
				newScale.y = newConfig.customYScale;
			}
			newObject.transform.localScale = newScale;
		}
		// re-home all item's pieces
		TBDraggable newDraggable = newObject.GetComponentInChildren<TBDraggable>();
		if(newDraggable == null){
			Debug.LogError("fresh instance of prefab "+ newObject +" has no TBDraggable!");
		} else {
			TBHoming[] itemPieces = newDraggable.GetComponentsInChildren<TBHoming>();
			foreach(TBHoming part in itemPieces){				
				// Homes are set after parenting and scaling, so each piece's home matches its
				// final placed pose.
				part.SetHome(part.MyTransform);
			}
		}	
	}
	
	
	private void CreateInstance(Vector3 mousePos){
		//initializing new object to prefab
		if(curPrefabIndex >= myConfig.prefabName.Length){
			curPrefabIndex = 0;
		}
		// finding a good position for the newly placed object:
				
		Vector3 spawnPosition = transform.position;		
		// Raycast from the main camera through the mouse position
		Ray mouseCameraRay = UnityEngine.Camera.mainCamera.ScreenPointToRay(mousePos);
		// we do this only for the real world objects		
		int mask = 1 << (int)TBConstants.Layers.Ground;
		RaycastHit hitInfo;
		// Only the Ground layer is hit, up to 1000 units away.
		if(Physics.Raycast(mouseCameraRay, out hitInfo, 1000, mask)){
			Vector3 hitPoint = hitInfo.point;
			// Pulling the point 23 units back along the ray, toward the camera, places the new
			// object in front of the surface instead of inside it.
			hitPoint -= mouseCameraRay.direction * HeightOffsetForNewObjects;
			spawnPosition = hitPoint;
		} else {
			// intersect with horizontal plane through world zero
			Plane horizontalPlane = new Plane(Vector3.up, Vector3.zero);
			float enter = 0;
			// If the plane is parallel to the ray, spawnPosition stays at the shelf item's own
			// position.
			if(horizontalPlane.Raycast(mouseCameraRay, out enter)){
				spawnPosition = mouseCameraRay.origin + mouseCameraRay.direction * enter
					- mouseCameraRay.direction * HeightOffsetForNewObjects;
			}
		}
		
		
		
		// New objects face the opposite way, turned 180 degrees about the vertical axis.
		Quaternion rotation = Quaternion.Euler(new Vector3(0, 180, 0));
		
			GameObject newObject = InstantiatePrefabFromConfig(myConfig, curPrefabIndex, spawnPosition, rotation);

			curPrefabIndex++;
			
			TBGUIController.VirtualTouch vt;
			vt = new TBGUIController.VirtualTouch();
			vt.position = newObject.transform.position;
			vt.phase = TouchPhase.Began;
			
			TBDraggable draggable = newObject.GetComponentInChildren<TBDraggable>();
			if(draggable == null){
				Debug.LogWarning("TBShelfItem.CreateInstance... newObject "+newObject.name+"contains no draggable!(?)");
				return;
			}
			// The drag setup waits for the end of the frame, but the menu adjustment and
			// TBEditor.draggingObject take effect immediately.
			StartCoroutine(DeferredDraggableSetup(draggable, vt));			
			controller.adjustMenuAfterObjectDrag(newObject);
			TBEditor.draggingObject = draggable;
		
	}
	
	/// <summary>
	/// Deactivates any living object attached to the piece and removes its joint. It then prepares
	/// the draggable, links it back to this slot and forces the controller to start dragging it
	/// with the virtual touch.
	/// </summary>
	private void DraggableSetup(TBDraggable draggable, TBGUIController.VirtualTouch virtualTouch){	
		TBHoming draggableHoming = draggable.GetComponent<TBHoming>();		
		if(draggableHoming.MyLivingObject != null){
			TBLivingObject livingObject = draggableHoming.MyLivingObject.GetComponent<TBLivingObject>();
			livingObject.doDeactivate(draggableHoming.gameObject);				
		}
		draggableHoming.TestDestroyConfJoint();
		
		draggable.SetUpForDraggingFromShelf(virtualTouch);
		draggable.MyShelfItem = this;
		controller.ForceNewDrag(draggable, virtualTouch);
	}
	
	private IEnumerator DeferredDraggableSetup(TBDraggable draggable, TBGUIController.VirtualTouch virtualTouch){		
		yield return new WaitForEndOfFrame();
		DraggableSetup(draggable, virtualTouch);
	}
}
