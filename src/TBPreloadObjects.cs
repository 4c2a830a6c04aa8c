/*
 * Spawns each named resource prefab 1000 units up, makes its shadow dynamic, and destroys it after
 * 0.05 s. It handles one prefab every 0.05 s, then asks the active editor to refresh its lists.
 */
using UnityEngine;
using System.Collections;

public class TBPreloadObjects : MonoBehaviour {
	
	public string[] PreloadThese;
	
	// Use this for initialization
	IEnumerator Start () {	
		foreach(string s in PreloadThese){
			GameObject obj = Instantiate(Resources.Load(s, typeof(GameObject)), Vector3.up * 1000, Quaternion.identity) as GameObject;
			FS_ShadowSimple shadow = obj.GetComponentInChildren<FS_ShadowSimple>();
			if(shadow != null){
				shadow.BecomeDynamic();
			}
			Destroy(obj, 0.05f);
			yield return new WaitForSeconds(0.05f);
		}
		TBEditor.activeEditor.StartCoroutine("DeferredRefreshLists");
	}
	
}
