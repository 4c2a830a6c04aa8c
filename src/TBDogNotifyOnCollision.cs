using UnityEngine;

// super simple script for notifying the TBDog script that it got "hooved" by the car
public class TBDogNotifyOnCollision : MonoBehaviour
{
	[HideInInspector]
	public TBDog MyDogScript;

	void OnCollisionEnter(Collision collision)
	{
		if(MyDogScript != null)
		{
			MyDogScript.IWasPushed();
		}
	}
}
