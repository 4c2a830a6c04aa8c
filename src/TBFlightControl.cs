/*
 * Gives the car timed wing flight. activateWings opens a one-second window, and if all four wheels
 * leave the ground within it, the wings deploy with sound, flight music and a looping fly
 * animation. While the car is airborne, Update caps the fall speed and steers by mouse x; landing,
 * or an outside call to StopFlight, retracts the wings. Wind audio fades through two named
 * coroutines that cancel each other with StopCoroutine and the fadingIn and fadingOut flags. A
 * height fail-safe runs every frame, with or without wings.
 */
using UnityEngine;
using System.Collections;

public class TBFlightControl : MonoBehaviour
{
	public Animation car_wings;
	public AudioClip wingsOut;
	public AudioClip wingsIn;
	public AudioSource windAudioSource;
	[HideInInspector]
	public bool hasWings = false;
	

    /// <summary>
    /// Most negative vertical speed allowed in flight, so a car falling at -3 is set to -0.7.
    /// </summary>
    public float maxFallSpeed = -0.7f;
	
	string carWingsOut = "carwingsOut";
	string carWingsIn = "carwingsIn";
	string carWingsFly = "carwingsFly";
	
	float lastSteerTime = 0f;
	
	bool wingsAreOut = false;
	bool fadingIn = false;
	bool fadingOut = false;
	
	Transform MyTransform;
	
	// Use this for initialization
	void Start()
	{
		MyTransform = transform;
	}
	
	/// <summary>
	/// Starting at -100 means the one-second window has already expired before the first
	/// activation.
	/// </summary>
	float lastWingActivationTime = -100f;
	

	public void activateWings()
	{
		lastWingActivationTime = Time.time;
		hasWings = true;
	}
	
	// Update is called once per frame
	void Update()
	{
		// Above y 12.5, when rising faster than 12.5, an acceleration equal to the upward speed
		// pushes down; a climb of 20 units per second is braked at 20 per second squared.
		if (MyTransform.position.y > 12.5f) //this is a fail safe, stop the player from getting stuck above the tree line.
		{
			if (rigidbody.velocity.y > 12.5f)
			rigidbody.AddForce(Vector3.down*rigidbody.velocity.y,ForceMode.Acceleration);
			
		}

		if(!hasWings)
			return;


		// Wings that are not deployed within a second of activateWings are lost.
		if(hasWings && !wingsAreOut && Time.time - lastWingActivationTime > 1f)
		{
			hasWings = false;
			return;
		}

		CarControl car = MeldaToSettings.ActiveCar().GetComponent<CarControl>();
		
		// Flight needs every wheel off the ground; any grounded wheel retracts the wings.
		if(!car.WheelFL.isGrounded() && !car.WheelFR.isGrounded() && !car.WheelRL.isGrounded() && !car.WheelRR.isGrounded())
		{
			
			if(hasWings && !wingsAreOut)
			{
				wingsAreOut = true;
				
				MeldaToSettings.audioSource().clip = wingsOut;
				MeldaToSettings.audioSource().Play();
				car_wings.CrossFade(carWingsOut);
				
				playWindSound();
				
				MeldaToSettings.musicPlayer.startFlightMode();
			}
			
			// If neither animation is playing, the wingsOut animation has just finished!
			if(wingsAreOut && !car_wings.IsPlaying(carWingsOut) && !car_wings.IsPlaying(carWingsFly))
			{
				car_wings.Play(carWingsFly);
			}

			if(car.rigidbody.velocity.y < maxFallSpeed)
				car.rigidbody.velocity = new Vector3(car.rigidbody.velocity.x, maxFallSpeed, car.rigidbody.velocity.z);
			
			steerCar();
		}
		else
		{
			StopFlight();
		}
	}
	
	// Called when you get back onto the ground, or when you go into Edit Mode.
	/// <summary>
	/// Stops the flight.
	/// </summary>
	/// <param name="soundOnly">If set to <c>true</c> just the sound will sneakily fade out, keeping the wings on</param>
	/// <param name="immediate">If set to <c>true</c> no animation or sound will play.</param>
	public void StopFlight(bool soundOnly = false, bool immediate = false)
	{
		if(wingsAreOut)
		{
			
			// Immediate mode jumps the wings-in clip to its last frame instead of crossfading.
			if(immediate)
			{
				car_wings.Stop();
				car_wings[carWingsIn].enabled = true;
				car_wings[carWingsIn].normalizedTime = 1f;

				MeldaToSettings.musicPlayer.stopFlightMode();

				MeldaToSettings.audioSource().clip = wingsIn;
				MeldaToSettings.audioSource().Play();

				stopPlayingWindSound();
				
				wingsAreOut = false;
				hasWings = false;
			}
			else
			{


				// soundOnly fades the wind but leaves wingsAreOut and hasWings set.
				if(soundOnly)
				{
					stopPlayingWindSound();
				}
				else
				{


				car_wings.CrossFade(carWingsIn);
				
				MeldaToSettings.musicPlayer.stopFlightMode();
				
				MeldaToSettings.audioSource().clip = wingsIn;
				MeldaToSettings.audioSource().Play();
				
				stopPlayingWindSound();
				
				wingsAreOut = false;
				hasWings = false;
				}
			}
		}
	}
	
	
	void steerCar()
	{
		float turnSpeed = 0.4f;
		float carRoll = 15f;
		float lerpSpeed = 4f;
		
		double halfScreenWidth = Screen.width * 0.5;

		// Maps mouse x to -1 at the left edge, 0 at the centre and 1 at the right. On a screen
		// 1024 wide, x 768 gives 0.5, which turns 0.2 degrees and rolls -7.5 degrees, with a fixed
		// -10 degree pitch.
		float steerAmount = (-1f + (float)(Input.mousePosition.x / halfScreenWidth));
		
		Quaternion curCarRot = MeldaToSettings.ActiveCar().transform.localRotation;
		Quaternion targetCarRot = Quaternion.Euler(new Vector3(-10f, curCarRot.eulerAngles.y + (turnSpeed * steerAmount), -carRoll * steerAmount));
		
		// The blend factor is four times the time since the last steer, so 0.02 second frames give
		// 0.08; Lerp clamps longer gaps to 1.
		MyTransform.localRotation = Quaternion.Lerp(curCarRot, targetCarRot, (Time.time-lastSteerTime) * lerpSpeed);
		lastSteerTime = Time.time;
	}
	
	
	void playWindSound()
	{
		windAudioSource.Play();
		
		StopCoroutine("fadeOutExtra");
		StartCoroutine("fadeInExtra");
	}
	
	float windVolume = 0.9f;
	
	void stopPlayingWindSound()
	{
		StopCoroutine("fadeInExtra");
		StartCoroutine("fadeOutExtra");
	}
	
	IEnumerator fadeInExtra()
	{
		fadingIn = true;
		fadingOut = false;
		float fadeFactor = 0.05f;
		
		// A floor of 0.05 lets multiplication raise a silent source. Each frame adds 5 percent, so
		// going from 0.05 to 0.9 takes about 60 frames.
		if(windAudioSource.volume < fadeFactor)
		{
			windAudioSource.volume = fadeFactor;
		}
		
		while(windAudioSource.volume < windVolume && fadingIn)
		{
			windAudioSource.volume *= 1f + fadeFactor;
			yield return 0;
		}
		windAudioSource.volume = windVolume;
		fadingIn = false;
	}
	
	IEnumerator fadeOutExtra()
	{
		fadingIn = false;
		fadingOut = true;
		float fadeFactor = 0.03f;
		// Volume shrinks 3 percent a frame down to 0.03, about 112 frames from 0.9. The source
		// stops only if no fade-in has started in the meantime.
		while(windAudioSource.volume > fadeFactor && fadingOut)
		{
			windAudioSource.volume *= 1f - fadeFactor;
			yield return 0;
		}
		
		if(!fadingIn)
		{
			windAudioSource.Stop();
			windAudioSource.volume = 0f;
		}

		fadingOut = false;
	}

}
