/*
 * Lets a physics object settle in an editable level and then freezes it. When the active editor's
 * level is editable, the object subscribes to the editor's mode-change and restore callbacks and
 * starts a coroutine. Every 0.3 s that coroutine checks whether the object has stopped low near
 * the ground, lying with its up or forward axis pointing up, and then makes the rigidbody
 * kinematic. In a non-editable level the rigidbody is made kinematic at once. setupDone keeps
 * Start and OnEnable from subscribing twice and lets OnDisable unsubscribe exactly once.
 */
using UnityEngine;
using System.Collections;

public class TBPhysicsDisabling : MonoBehaviour {
	
	private bool setupDone = false;
	
	// Use this for initialization
	void Start () {
		// Start repeats the OnEnable check because the active editor may not exist yet when
		// OnEnable first runs.
		if(!setupDone && TBEditor.activeEditor != null && TBEditor.activeEditor.levelIsEditable){
			setupDone = true;
			TBEditor.EditorModeChanged += OnEditorModeChanged;
			TBEditor.RestoreObjectsCallback += OnEditorModeChanged;
			MaybeStartWatchingPosition();
		}
		else if (TBEditor.activeEditor != null && !TBEditor.activeEditor.levelIsEditable){
			Rigidbody rb = GetComponentInChildren<Rigidbody>();
			rb.isKinematic = true;
		}
	}
	
	
	void OnEnable(){
		if(!setupDone && TBEditor.activeEditor != null && TBEditor.activeEditor.levelIsEditable){
			setupDone = true;
			TBEditor.EditorModeChanged += OnEditorModeChanged;
			TBEditor.RestoreObjectsCallback += OnEditorModeChanged;
			MaybeStartWatchingPosition();
		}
		else if (TBEditor.activeEditor != null && !TBEditor.activeEditor.levelIsEditable){
			Rigidbody rb = GetComponentInChildren<Rigidbody>();
			rb.isKinematic = true;
		}
	}
	
	
	void OnDisable(){
		if(setupDone){
			setupDone = false;
			TBEditor.EditorModeChanged -= OnEditorModeChanged;
			TBEditor.RestoreObjectsCallback -= OnEditorModeChanged;
		}
	}
	
	
	/// <summary>
	/// The parameterless form forwards false, so a callback reaching it restarts watching whenever
	/// the editor is not editing.
	/// </summary>
	void OnEditorModeChanged(){ OnEditorModeChanged(false); }
	void OnEditorModeChanged(bool active = false){
		Rigidbody rb = GetComponentInChildren<Rigidbody>();
		if (active){
			if(rb != null){
				rb.isKinematic = false;
			}
			// StopCoroutine with a name stops only coroutines started by that same name, which is
			// why every start here uses the string form.
			StopCoroutine("_WatchPosition");
		}
		else if(!TBEditor.isEditing){
			StartCoroutine("_WatchPosition");
		}
	}
	
	
	public void MaybeStartWatchingPosition(){
		if(!TBEditor.isEditing && TBEditor.activeEditor != null && TBEditor.activeEditor.levelIsEditable){
			StartCoroutine("_WatchPosition");
		}
	}
	
	
	IEnumerator _WatchPosition() {
		// The old pose starts at the origin, so normally two samples taken 0.3 s apart must match
		// before the object can freeze.
		Vector3 oldPos = Vector3.zero;
		Quaternion oldRot =	Quaternion.identity;	
		bool keepWatching = true;
		Rigidbody rb = GetComponentInChildren<Rigidbody>();
		rb.isKinematic = false;
		rb.WakeUp();
		while(keepWatching){
			if(TBEditor.isEditing){
				break;
			}
			if(rb == null){
				rb = GetComponentInChildren<Rigidbody>();
			}
			if(rb == null){
				Debug.LogWarning("lost my rigidbody :(");
				break;
			}
			Vector3 pos = transform.position;
			Quaternion rot = transform.rotation;			
			if(pos == oldPos && rot == oldRot && rb != null){
				// Freezing requires the object to rest below 0.3 in world height. Within that
				// range, its up or forward axis must lie within 0.1 of world up.
				if(rb.transform.position.y < 0.3){					
					if((TBUtilities.ApproxEqual(rb.transform.up, Vector3.up, 0.1f)) || TBUtilities.ApproxEqual(rb.transform.forward, Vector3.up, 0.1f)){
						rb.isKinematic = true;
						keepWatching = false;
					}
				}
			}
			yield return new WaitForSeconds(0.3f);
			// The pose is stored after the wait, so each check compares against the pose from 0.3
			// s earlier.
			oldPos = pos;
			oldRot = rot;
		}
	}
}
