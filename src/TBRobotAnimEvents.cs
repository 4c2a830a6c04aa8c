/*
 * Relays SmashGround calls to the robot that registers itself here.
 */
using UnityEngine;

public class TBRobotAnimEvents : MonoBehaviour {
	
	[HideInInspector]
	public TBRobot MyRobotScript;
	
	public void SmashGround()
	{
		if (MyRobotScript != null)
		{
			MyRobotScript.SmashGround();
		}
	}
}
