/*
 * Plays background music as a gapless chain of loop clips, alternating two sources so each clip is
 * scheduled on DSP time to start exactly when the previous one ends. Update schedules a clip once
 * the next start is under one second away, and getAvailableLoop chooses it: only the intro while
 * intro mode is on, then the main theme on every fifth clip, fixed song-ending transitions, or a
 * shuffled pool of random loops. A third source carries a flight, boost or repair layer that fades
 * in and out by coroutines. A low-pass filter on the two main sources is swept down for edit mode
 * and back up afterwards. The music setting in PlayerPrefs turns all of this on or off through a
 * callback registered while the component is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicPlayer8bars : MonoBehaviour
{
	public AudioSource as1;
	public AudioSource as2;
	public AudioSource asExtra;
	public AudioClip mainTheme;
	public AudioClip introLoop;
	public List<AudioClip> randomLoops;
	/// <summary>
	/// Loops still to draw in the current round; a drawn loop is removed, so each random loop plays
	/// at most once per round.
	/// </summary>
	private List<AudioClip> availableLoops;
	
	public AudioClip loop7;
	public AudioClip loop11;
	public AudioClip loop14;
	public AudioClip loop4;

	public AudioClip flightMusic;
	public AudioClip boostMusic;
	public AudioClip repairMusic;

	public bool introModeIsActive = true;
	int introCounter = 0;
	
	public float extraLayerVolume = 0.2f;
	public float musicVolume = 0.2f;
	
	int mainThemeInterval = 5;
	/// <summary>
	/// Starts above mainThemeInterval, so the first clip chosen after intro mode ends lands on the
	/// theme slot.
	/// </summary>
	int mainThemeCounter = 10;
	int introInterval = 4;
	
	private AudioClip lastSelectedLoop;	
	private AudioSource currentAs;
	private bool fadingIn;
	private bool fadingOut;
	private bool extraLayerIsUsed;
	
	private bool playSounds = true;
	
	private AudioLowPassFilter lowPassFilter1;
	private AudioLowPassFilter lowPassFilter2;
	private int cutOffFrequency = 1000;
	private int lowPassStartFrequency = 22000;
	/// <summary>
	/// filterAmount grows by (1/60)/0.5 = 1/30 per frame, so a full sweep between 22000 and 1000 Hz
	/// takes about 30 frames.
	/// </summary>
	private float editorFilterFadeTime = 0.5f;
	
	
	/// <summary>
	/// Sweep progress shared by both filter coroutines, and reset to 0 when either one finishes.
	/// </summary>
	private float filterAmount;
	
	private bool firstPass = true;
	
	/// <summary>
	/// Static and false at start, so the first MusicSettingCheck with music enabled sets up the
	/// sources.
	/// </summary>
	public static bool musicIsActive = false;

	/// <summary>
	/// DSP time at which the next scheduled clip starts; each clip's length is added to it.
	/// </summary>
	private double nextEventTime;

	void Start()
	{
		// Keeps the player alive across scene loads, so music does not restart.
		DontDestroyOnLoad(gameObject);
		
		availableLoops = new List<AudioClip>();
		
		lowPassFilter1 = as1.GetComponent<AudioLowPassFilter>();
		lowPassFilter2 = as2.GetComponent<AudioLowPassFilter>();
		
		MusicSettingCheck();
	}
	
	void OnEnable()
	{
		TBSystemSettings.MusicSettingChangeCallback += MusicSettingCheck;
	}
	
	void OnDisable()
	{
		TBSystemSettings.MusicSettingChangeCallback -= MusicSettingCheck;	
	}
	
	private void MusicSettingCheck()
	{
		// A missing key reads as 1, so music is on by default.
		bool musicEnabled = (PlayerPrefs.GetInt("music_enabled",1) > 0);
		
		// Acts only on a change, so a repeated callback does not restart playback.
		if (musicEnabled != musicIsActive)
		{
			musicIsActive = musicEnabled;
			if (musicIsActive) 
			{
				as1.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
				as2.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
				asExtra.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;	
				
				as1.volume = musicVolume;
				as2.volume = musicVolume;
				asExtra.volume = 0.01f;
				
				// Both sources hold the intro, so the first getAvailableLoop call can read a clip
				// name from currentAs.
				as1.clip = introLoop;
				as2.clip = introLoop;
				
				currentAs = as1;

				// The first clip is due 2 s of DSP time from now. Update schedules it one second
				// early, and it starts 2 s after enabling.
				nextEventTime = AudioSettings.dspTime + 2.0;
			} 
			else 
			{
				as1.Stop();
				as2.Stop();
				asExtra.Stop();
				StopCoroutine("fadeOutExtra");
				StopCoroutine("fadeInExtra");
			}
		}
	}
	
	void Update()
	{
		if (!musicIsActive)
			return;
			
        if (((float)AudioSettings.dspTime + 1.0) > nextEventTime) {
            // Time for the next loop: scheduled on the other source, so the playing one finishes
		    AudioClip nextClip = getAvailableLoop();
		    currentAs = (currentAs == as1) ? as2 : as1;
		    currentAs.clip = nextClip;
		
		    currentAs.PlayScheduled(nextEventTime);
		    // Next start equals this start plus the clip length; a 2 s start and an 8 s clip give
		    // 10 s.
		    nextEventTime += currentAs.clip.length;
		}
	}

	private AudioClip getAvailableLoop()
	{
		string currentClipName = currentAs.clip.name;
		if (availableLoops.Count == 0)
		{
			// Removing the last pick from the refilled pool stops the same loop from playing twice
			// across a round boundary.
			availableLoops.AddRange(randomLoops);
			if (lastSelectedLoop != null)
				availableLoops.Remove(lastSelectedLoop);
		}
		
		// Advances on every call, including intro-mode and transition picks.
		mainThemeCounter++;

		// if introModeIsActive = true, then the intro is ALL we can play
		if (introModeIsActive)
			return introLoop;
		
		// After the theme, the counter reads 1 to 4 on the next four calls, so the fifth call
		// reaches this branch again; on every fourth visit the intro replaces the theme and the
		// counter is not reset, so the next call plays the theme.
		if (mainThemeCounter >= mainThemeInterval)
		{
			introCounter++;
			
			// play the intro instead of title theme
			if (introCounter >= introInterval)
			{
				introCounter = 0;
				return introLoop;
			}
			
			mainThemeCounter = 0;
			return mainTheme;
		}

		// hard-coded transisions to make song end properly
		if (currentClipName == "loop_06")
		{
			return loop7;		// loop7 is also named "loop_06_end", and is the same file as "loop_10_start"
		}	

		if (currentClipName == "loop_10")
		{
			return loop11;		// loop11 is also named "loop_10_end", and is the same file as "loop_11_start"
		}	

		if (currentClipName == "loop_13")
		{
			return loop14;		// loop14 is named "loop_13_end"
		}	

		if (currentClipName == "loop_12")
		{
			return loop4;		// loop4 is named "loop_13_start"
		}	

		// normal remove from availableLoops list, select, and return
		int index = UnityEngine.Random.Range(0,availableLoops.Count);
		AudioClip returnValue = availableLoops[index];
		lastSelectedLoop = returnValue;
		
		availableLoops.RemoveAt(index);
		return returnValue;
	}

	/// <summary>
	/// Takes effect at the next clip choice, not on the clip already scheduled.
	/// </summary>
	public void setIntroMode(bool active)
	{
		introModeIsActive = active;
	}
	
	#region special music for flight mode and boost mode
	
	public void startFlightMode()
	{
		asExtra.clip = flightMusic;
		addExtraMusicLayer();
	}
	
	public void stopFlightMode()
	{
		stopExtraMusicLayer();
	}
	
	public void startLayerBoost()
	{
		asExtra.clip = boostMusic;
		addExtraMusicLayer();
	}
	
	public void stopLayerBoost()
	{
		stopExtraMusicLayer();
	}
	
	public void startLayerRepair()
	{
		asExtra.clip = repairMusic;
		addExtraMusicLayer();
	}
	
	public void stopLayerRepair()
	{
		stopExtraMusicLayer();
	}

	
	#endregion
	
	
	private void addExtraMusicLayer()
	{
		if (!musicIsActive)
			return;
			
		float startOffsetInSeconds = 00.0f/1000.0f;
		// Starts the layer at the main source's playhead so both stay in time, wrapping by the
		// main clip's length.
		float timeAdd = currentAs.time + startOffsetInSeconds;
		if (timeAdd > currentAs.clip.length)
			timeAdd -= currentAs.clip.length;
			
		asExtra.time = timeAdd;
		asExtra.PlayScheduled(startOffsetInSeconds);

		// Name-based stop works because the fades are started by name; stopping the fade-out first
		// keeps it from stopping the restarted layer.
		StopCoroutine("fadeOutExtra");
		StartCoroutine("fadeInExtra");
	}
	
	public void stopExtraMusicLayer()
	{
		if (!musicIsActive)
			return;
			
		StopCoroutine("fadeInExtra");
		StartCoroutine("fadeOutExtra");
		
	}
	
	/// <summary>
	/// Raises volume by 5% per frame from at least 0.05; reaching 0.2 takes about 29 frames
	/// (1.05^29 ≈ 4.1) before the snap to the exact target.
	/// </summary>
	public IEnumerator fadeInExtra()
	{
		if (extraLayerIsUsed)
			yield return null;
		extraLayerIsUsed = true;
		
		fadingIn = true;
		fadingOut = false;
		float fadeFactor = 0.05f;
		if (asExtra.volume < fadeFactor)
			asExtra.volume = fadeFactor;
		while(asExtra.volume < extraLayerVolume && fadingIn)
		{
			asExtra.volume *= 1 + fadeFactor;
			yield return 0;
		}
		
		asExtra.volume = extraLayerVolume;
		
		fadingIn = false;
	}
	
	/// <summary>
	/// Cuts volume by 3% per frame until it is at or below 0.03; from 0.2 this takes about 63
	/// frames.
	/// </summary>
	public IEnumerator fadeOutExtra()
	{
		fadingIn = false;
		fadingOut = true;
		float fadeFactor = 0.03f;
		while(asExtra.volume > fadeFactor && fadingOut)
		{
			asExtra.volume *= 1 - fadeFactor;
			yield return 0;
		}
		
		// if we weren't fading back in, then stop the song and set the volume to zero		
		if(!fadingIn)
		{
			asExtra.Stop();
			asExtra.volume = 0;			
		}
		
		fadingOut = false;
		extraLayerIsUsed = false;
	}
	
	public void initEditMode()
	{
		if (!musicIsActive)
			return;
			
		StopCoroutine("exitLowPassFilter");
		StartCoroutine("initLowPassFilter");
		
	}
	
	public void ExitEditMode()
	{
		if (!musicIsActive)
			return;
			
		StopCoroutine("initLowPassFilter");
		StartCoroutine("exitLowPassFilter");
	}
	
	public IEnumerator initLowPassFilter()
	{
		// Starts the filters at 22000 Hz, which barely changes the sound, so enabling them causes
		// no jump.
		if (!lowPassFilter1.enabled)
		{
			lowPassFilter1.cutoffFrequency = lowPassStartFrequency;
			lowPassFilter2.cutoffFrequency = lowPassStartFrequency;
			lowPassFilter1.enabled = true;
			lowPassFilter2.enabled = true;
		}
		

		// Mathf.Lerp clamps its factor, so the cutoff lands exactly on 1000 and the loop ends.
		while(lowPassFilter1.cutoffFrequency > cutOffFrequency)
		{
			filterAmount += ((1.0f/60.0f)/editorFilterFadeTime);
			lowPassFilter1.cutoffFrequency = Mathf.Lerp(lowPassStartFrequency,cutOffFrequency,filterAmount);
			lowPassFilter2.cutoffFrequency = lowPassFilter1.cutoffFrequency;
			yield return 0;
		}
			
		filterAmount = 0;
		
	}
	
	public IEnumerator exitLowPassFilter()
	{
		while(lowPassFilter1.cutoffFrequency < lowPassStartFrequency)
		{
			filterAmount += ((1.0f/60.0f)/editorFilterFadeTime);
			lowPassFilter1.cutoffFrequency = Mathf.Lerp(cutOffFrequency,lowPassStartFrequency,filterAmount);
			lowPassFilter2.cutoffFrequency = lowPassFilter1.cutoffFrequency;
			yield return 0;
		}

		filterAmount = 0;
		
		// Afterwards the filters are reset to the start cutoff and disabled.
		if (lowPassFilter1.enabled)
		{
			lowPassFilter1.cutoffFrequency = lowPassStartFrequency;
			lowPassFilter2.cutoffFrequency = lowPassStartFrequency;
			lowPassFilter1.enabled = false;		
			lowPassFilter2.enabled = false;		
		}
			
	}
}
