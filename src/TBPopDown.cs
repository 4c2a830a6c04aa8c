/*
 * Plays "BoxPopDown" on this object when a proximity activation message names it, and "BoxPopUp"
 * when a deactivation message names it. Listeners are added on enable and removed on disable, so
 * only enabled objects react.
 */
using UnityEngine;

public class TBPopDown : MonoBehaviour {
	
	// Use this for initialization
	void OnEnable () {
		Messenger<GameObject>.AddListener(TBMessageStrings.ACTIVATED_PROXIMITY_OBJECT, PopDown);
		Messenger<GameObject>.AddListener(TBMessageStrings.DEACTIVATED_PROXIMITY_OBJECT, PopUp);
	}
	
	void OnDisable () {
		Messenger<GameObject>.RemoveListener(TBMessageStrings.ACTIVATED_PROXIMITY_OBJECT, PopDown);
		Messenger<GameObject>.RemoveListener(TBMessageStrings.DEACTIVATED_PROXIMITY_OBJECT, PopUp);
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
