/*
 * Forwards the wing-flap animation event to the owning bird, which TBBird.Start assigns.
 */
using UnityEngine;

public class TBBirdAnimEvents : MonoBehaviour
{
	[HideInInspector] public TBBird MyBirdScript;
	public void WingsFlap()
	{
		if( MyBirdScript != null )
		{
			MyBirdScript.WingsFlap();
		}
	}
}
