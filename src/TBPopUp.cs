/*
 * Plays "BoxPopUp" on this object when a proximity activation message names it, and "BoxPopDown"
 * on deactivation. Listeners are added on enable and removed on disable, so only enabled objects
 * react.
 */
using UnityEngine;

public class TBPopUp : MonoBehaviour {
	
	// Use this for initialization
	void OnEnable () {
		Messenger<GameObject>.AddListener(TBMessageStrings.ACTIVATED_PROXIMITY_OBJECT, PopUp);
		Messenger<GameObject>.AddListener(TBMessageStrings.DEACTIVATED_PROXIMITY_OBJECT, PopDown);
	}
	
	void OnDisable () {
		Messenger<GameObject>.RemoveListener(TBMessageStrings.ACTIVATED_PROXIMITY_OBJECT, PopUp);
		Messenger<GameObject>.RemoveListener(TBMessageStrings.DEACTIVATED_PROXIMITY_OBJECT, PopDown);
	}
	
	private void PopUp(GameObject go){
		if(go == gameObject){
			animation.Play("BoxPopUp");
		}
	}
	
	private void PopDown(GameObject go){
		if(go == gameObject){
			animation.Play("BoxPopDown");
		}
	}
}
