using UnityEngine;

// lookat that is only enabled when within radius
public class TBLookAtRamp : TBTriggeredObjectBehaviour
{
	public float MinDistance = 15.0f;
	public float MaxDistance = 75.0f;

	// Update is called once per frame
	void Update ()
	{
		float dist = Vector3.Distance(transform.position, MeldaToSettings.ActiveCar().transform.position);
		if( dist <= MinDistance)
		{
			transform.rotation = Quaternion.Euler(0, MeldaToSettings.ActiveCar().transform.rotation.eulerAngles.y + 180, 0);
		}
		else if(dist < MaxDistance)
		{
			transform.LookAt(new Vector3(MeldaToSettings.ActiveCar().transform.position.x, transform.position.y, MeldaToSettings.ActiveCar().transform.position.z));
		}
	}
}
