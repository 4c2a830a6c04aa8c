/*
 * While active, sets the active car's forward wheel grip to a fixed 40 and clears its tc flag.
 * Deactivation restores the grip read at Start and sets tc back on.
 */
using UnityEngine;

public class TBSkidArea : TBCarTriggeredBehaviour {

	private float skidOriginalGrip;
	private float skidGrip = 40.0f;
	
	// Use this for initialization
	void Start () 
	{
		skidOriginalGrip = MeldaToSettings.ActiveCar().GetComponent<CarControl>().ForwardWheelFriction.grip;
	}
	
	public override void doActivate (bool editMode)
	{
		MeldaToSettings.ActiveCar().GetComponent<CarControl>().ForwardWheelFriction.grip = skidGrip;
		MeldaToSettings.ActiveCar().GetComponent<CarSettings>().tc = false;
	}
	
	public override void doDeactivate (bool editMode)
	{
		MeldaToSettings.ActiveCar().GetComponent<CarControl>().ForwardWheelFriction.grip = skidOriginalGrip;
		MeldaToSettings.ActiveCar().GetComponent<CarSettings>().tc = true;
	}
}
