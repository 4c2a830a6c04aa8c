using UnityEngine;

public class TBLookAtScript : TBObjectBehaviour
{
	// Update is called once per frame
	void Update ()
	{
		transform.LookAt(new Vector3(MeldaToSettings.ActiveCar().transform.position.x, transform.position.y, MeldaToSettings.ActiveCar().transform.position.z));
	}
}
