using UnityEngine;

public class TBGroundDrawTest : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Render queue 1 draws this before almost everything. sharedMaterial changes every
		// renderer using that material.
		renderer.sharedMaterial.renderQueue = 1;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
