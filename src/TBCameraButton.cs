/*
 * Switches between the car and world cameras when a GUI texture is pressed, and moves the enabled
 * AudioListener to the active camera.
 */
using UnityEngine;

public class TBCameraButton : MonoBehaviour 
{
	public Camera carCamera;
	public Camera worldCamera;
	
	/// <summary>
	/// Set false on a press and cleared only on release, so holding the press toggles once.
	/// </summary>
	private bool okToToggle = true;
	
	void Update()
	{
		if (Input.GetMouseButton(0))
		{
			if (this.guiTexture.HitTest(Input.mousePosition) && okToToggle)
			{
				okToToggle = false;
				if (carCamera.enabled)
				{
					worldCamera.enabled = true;
					carCamera.enabled = false;
					worldCamera.GetComponent<AudioListener>().enabled = true;
					carCamera.GetComponent<AudioListener>().enabled =false;
				}
				else
				{
					carCamera.enabled = true;
					worldCamera.enabled = false;
					carCamera.GetComponent<AudioListener>().enabled =true;
					worldCamera.GetComponent<AudioListener>().enabled = false;
				}
			}
		}
		else
		{
			okToToggle = true;	
		}
	}
}
