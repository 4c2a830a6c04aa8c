/*
 * Plays the attached audio source's clip once on each trigger entry, and warns at start if there
 * is none.
 */
using UnityEngine;

public class TBSimpleSoundPlayer : MonoBehaviour {
	
	void Start(){
		if(audio == null){
			Debug.LogWarning("No audio source attached to this object! "+ gameObject);
		}
	}
	
	void OnTriggerEnter () {
		audio.PlayOneShot(audio.clip);
	}
	
}
