/*
 * Persistent settings object that picks a device performance tier, decides whether anti-aliasing
 * is used, and lowers the tier when frames run slow. Start sets the static DeviceLevel from a
 * saved override, a table of device model strings, or total system plus graphics memory, then
 * reads a persisted AA consideration counter. OnLevelWasLoaded raises that counter once per object
 * lifetime when a scene past the menu loads, Update averages frame times to stop AA testing or
 * drop the tier, and OnApplicationPause may switch the AA quality level and quit. Other code
 * listens through the static callback delegates.
 */
using UnityEngine;
using TelvelixGrowTool;

public class TBSystemSettings : MonoBehaviour
{
	public delegate void DeviceLevelChange();
	public delegate void MusicSettingChange();
	public delegate void SoundSettingChange();
	public delegate void ForparentsSettingChange();
	public delegate void GeneralSettingChange();

	public int	menuLevelIndex;
	public bool	canShutOffAA	= false;

	public static bool 	DeviceLevelLocked = false;

	public enum Device_Performance
	{
		Crap,
		Low,
		Medium,
		High
	}
	/// <summary>
	/// Stays High until Start runs, and may be lowered later by Update.
	/// </summary>
	public static Device_Performance DeviceLevel = Device_Performance.High;

	/// <summary>
	/// While false, a pause never quits the app; resuming sets it back to true.
	/// </summary>
	public static bool	DeviceAllowAutoShutDown = true;

	/// <summary>
	/// True while a web view is showing, so the pause it causes does not run the AA switch-and-quit
	/// path.
	/// </summary>
	private static bool	ExpectedApplicationPause = false;

	private static bool	ShouldTestAA = false;
	private static bool	dontUseAA = false;
	/// <summary>
	/// Persisted as "AAconsiderationLevel": 0 disables AA, values below 3 keep AA testing on, and 2
	/// with AA off lets a pause turn AA on. Only High (default 2) and Medium (default 1) read it,
	/// so other tiers keep 0 and end with dontUseAA true.
	/// </summary>
	private static int	AAconsiderationInt = 0;
	private static bool	forceAA = false;
	/// <summary>
	/// When true, Update does nothing and the pause handler skips its testing and quit logic.
	/// </summary>
	private static bool forceDeviceLevel = false;

	/// <summary>
	/// Game time before which another tier drop is not allowed; each drop pushes it 10 s ahead.
	/// </summary>
	private     float		changedDeviceLevelTime = 0.0f;

	private static TBSystemSettings 		currentSystemSettings = null;

	public static DeviceLevelChange 		DeviceLevelChangeCallback = null;
	public static MusicSettingChange		MusicSettingChangeCallback = null;
	public static SoundSettingChange 		SoundSettingChangeCallback = null;
	public static ForparentsSettingChange	ForparentsSettingChangeCallback = null;
	public static GeneralSettingChange		GeneralSettingChangeCallback = null;

	/// <summary>
	/// Frame-time sampling runs only while this is true; a pause clears it and resume restores the
	/// saved value.
	/// </summary>
	public static bool allowAATesting 			= false;
	public static bool allowDeviceLevelTesting 	= false;

	private bool saveAllowAATesting 		= false;
	private bool saveAllowDeviceLevelTesting= false;

	/// <summary>
	/// -1 means no 20-frame average exists yet; the value is only ever raised, so one slow stretch
	/// is remembered.
	/// </summary>
	private float highestAverageDeltaTime = -1.0f;

	private bool visitedLevel = false;

	/// <summary>
	/// Holds 20 smoothed frame times, which are averaged once the buffer fills and then overwritten
	/// from the start.
	/// </summary>
	private float[] capturedSmoothDeltaTimes = new float[20];
	private int capturedFrames = 0;

	private static bool	killAtFirstMinimizeHax = true;

	/// <summary>
	/// Stops the next pause from quitting the app until resume sets the flag back to true.
	/// </summary>
	private void PreventShutdown()
	{
		DeviceAllowAutoShutDown = false;

		Debug.Log("Don't allow auto shutdown");
	}

	private void Start()
	{
		// Keeping the object across scene loads is what lets OnLevelWasLoaded and Update see
		// gameplay scenes.
		DontDestroyOnLoad(gameObject);
		currentSystemSettings = this;

		// -1 means no saved override; Update stores a value here after a tier drop, so the drop
		// carries over to the next launch.
		int forcedDeviceLevel = PlayerPrefs.GetInt("forcedDeviceLevel", -1);
		// When this is 1, Update returns at once, so no testing or tier drop happens.
		forceAA = PlayerPrefs.GetInt("force_aa", 0) == 1;

		// Check facade for possible display of web view, in which case we disable the auto shutdown of the static app at quit
		Facade.OnWebViewWillAppear += FacadeOnOnWebViewWillAppear;
		Facade.OnWebViewDidDisappear += FacadeOnOnWebViewDidDisappear;

		if (forcedDeviceLevel == -1)
		{
			switch (SystemInfo.deviceModel)
			{
				case "Amazon KFJWI":
					DeviceLevel = Device_Performance.High;
					break;

				case "Amazon KFJWA":
					DeviceLevel = Device_Performance.High;
					break;

				case "Amazon KFOT":
					DeviceLevel = Device_Performance.High;
					dontUseAA = true;
					break;			

				case "Amazon KFTT":
					DeviceLevel = Device_Performance.High;
					break;

				case "Amazon Kindle Fire":
					DeviceLevel = Device_Performance.Medium;
					dontUseAA = true;
					break;

				case "HTC HTC Desire X":
					DeviceLevel = Device_Performance.Medium;
					dontUseAA = true;
					break;														

				case "LGE LG-P700":
					DeviceLevel = Device_Performance.Low;
					break;

				case "motorola DROID RAZR HD":
					DeviceLevel = Device_Performance.High;
					break;

				case "samsung GT-I8190":
					DeviceLevel = Device_Performance.Medium;
					dontUseAA = true;
					break;

				case "samsung GT-I9300":
					DeviceLevel = Device_Performance.High;
					break;

				case "samsung GT-N8020":
					DeviceLevel = Device_Performance.High;
					break;

				case "samsung SHV-E250S":
					DeviceLevel = Device_Performance.High;
					break;

				case "samsung GT-I8160":
					DeviceLevel = Device_Performance.Medium;
					break;

				case "samsung SM-T2105":
					DeviceLevel = Device_Performance.Medium;
					break;

				// Lump unrecognized models into bins by image memory size

				default:
					// Thresholds are in MB: 512 system + 256 graphics = 768 gives High, 451 to 700
					// gives Medium, 300 to 450 gives Low, and anything under 300 gives Crap.
					int imageMemoryInMB = SystemInfo.systemMemorySize + SystemInfo.graphicsMemorySize;
					if (imageMemoryInMB > 700)
					{
						DeviceLevel = Device_Performance.High;
					}
					else if (imageMemoryInMB > 450)
					{
						DeviceLevel = Device_Performance.Medium;
					}
					else if (imageMemoryInMB < 300)
					{
						DeviceLevel = Device_Performance.Crap;
					}
					else
					{
						DeviceLevel = Device_Performance.Low;
					}
					break;
			}
		}
		else
		{
			// A saved value from an earlier tier drop overrides model and memory detection.
			DeviceLevel = (TBSystemSettings.Device_Performance)forcedDeviceLevel;
		}

		if (DeviceLevel == Device_Performance.High)
		{
			AAconsiderationInt = PlayerPrefs.GetInt("AAconsiderationLevel", 2);
		}
		else if (DeviceLevel == Device_Performance.Medium)
		{
			AAconsiderationInt = PlayerPrefs.GetInt("AAconsiderationLevel", 1);
		}

		// A table entry that already disabled AA is kept; otherwise a counter of 0 disables it.
		if (!dontUseAA)
		{
			dontUseAA = (AAconsiderationInt == 0);
		}

		// Testing stops once the counter reaches 3, e.g. a High device starts at 2 and reaches 3
		// after its first gameplay scene.
		ShouldTestAA = (AAconsiderationInt < 3);
	}

	/// <summary>
	/// Clears the flag so later pauses may again quit for an AA switch.
	/// </summary>
	void FacadeOnOnWebViewDidDisappear()
	{
		Debug.Log ("TBSystemSettings.FacadeOnOnWebViewDidDisappear");
		ExpectedApplicationPause = false;
	}

	void FacadeOnOnWebViewWillAppear()
	{
		Debug.Log ("TBSystemSettings.FacadeOnOnWebViewWillAppear");
		ExpectedApplicationPause = true;
	}
	
	/// <summary>
	/// Returns early if AA is already on; otherwise selects every quality level with the AA name
	/// and applies the expensive changes as well.
	/// </summary>
	public void TurnOnAA()
	{
		if (QualitySettings.antiAliasing != 0)
		{
			return;
		}

		Debug.Log("turn AntiA ON");

		string[] names = QualitySettings.names;

        for (int i = 0; i < names.Length; i++)
        {
            if(names[i] == "Telvelix Car AA")
            {
                QualitySettings.SetQualityLevel(i, true);
            }
        }
	}

	/// <summary>
	/// Selects every quality level with the non-AA name without applying expensive changes, and
	/// does so even when AA is already off.
	/// </summary>
	public void TurnAAOff()
	{
		Debug.Log("turn AntiA off");
		string[] names = QualitySettings.names;

        for (int i = 0; i < names.Length; i++)
        {
            if (names[i] == "Telvelix Car Quality")
            {
                QualitySettings.SetQualityLevel(i, false);
            }
        }
	}

	/// <summary>
	/// Counts the first gameplay scene per object lifetime and saves at once; e.g. Medium goes from
	/// 1 to 2, which lets a later pause turn AA on.
	/// </summary>
	void OnLevelWasLoaded(int level)
	{
		if (level > menuLevelIndex && ShouldTestAA && !visitedLevel)
		{
			++AAconsiderationInt;
			PlayerPrefs.SetInt("AAconsiderationLevel", AAconsiderationInt);
			PlayerPrefs.Save();
			visitedLevel = true;
		}
	}

	private void Update()
	{
		if (forceAA || forceDeviceLevel)
		{
			return;
		}

		if (allowAATesting)
		{
			// capturedFrames runs 0 to 19, so this write stays inside the 20-slot buffer before
			// the reset below.
			capturedSmoothDeltaTimes[capturedFrames] = Time.smoothDeltaTime;
			++capturedFrames;
			if (capturedFrames == capturedSmoothDeltaTimes.Length)
			{
				float averageDeltaTime = 0.0f;
				for (int i = 0; i < capturedSmoothDeltaTimes.Length; ++i)
				{
					averageDeltaTime += capturedSmoothDeltaTimes[i];
				}
				// Divides by 20, the buffer length, since the average only runs when the buffer is
				// full.
				averageDeltaTime /= capturedFrames;
				if (averageDeltaTime > highestAverageDeltaTime)
				{
					highestAverageDeltaTime = averageDeltaTime;
				}
				capturedFrames = 0;
			}
		}

		// 0.0222 s is about 45 fps; a slower Medium device stops AA testing for this session only,
		// since Start recomputes the flag next launch.
		if (allowAATesting
			&& Application.loadedLevel == menuLevelIndex
			&& ShouldTestAA
			&& DeviceLevel == Device_Performance.Medium
			&& highestAverageDeltaTime > 0.0222f)
		{
			ShouldTestAA = false;
			Debug.Log("no AA for you: " + Time.smoothDeltaTime);
		}

		if (Application.loadedLevel > menuLevelIndex)
		{
			if (ShouldTestAA)
			{
				// 0.040 s is 25 fps; the saved 0 makes the next Start disable AA.
				if (allowAATesting && highestAverageDeltaTime > 0.040f)
				{
					// Failed AA test regardless of device level
					PlayerPrefs.SetInt("AAconsiderationLevel", 0);
					dontUseAA = true;
				}
			}
			else if (allowDeviceLevelTesting && changedDeviceLevelTime < Time.time && DeviceLevel > Device_Performance.Crap && highestAverageDeltaTime > 0.0666f)
			{
				// 0.0666 s is about 15 fps; the tier drops one step, e.g. High to Medium, never
				// below Crap, and the 10 s wait keeps it from dropping every frame.
				DeviceLevel = (Device_Performance)Mathf.Max((int)Device_Performance.Crap, (int)DeviceLevel - 1);
				changedDeviceLevelTime = Time.time + 10.0f;
				PlayerPrefs.SetInt("forcedDeviceLevel", (int)DeviceLevel);
				if (DeviceLevelChangeCallback != null)
				{
					DeviceLevelChangeCallback();
				}
				PlayerPrefs.Save();
			}
		}
	}

    /// <summary>
    /// Saves the active editor's level only when it is editable.
    /// </summary>
    private void DoProjectSpecificActionsOnPause()
    {
        // Save an editable level
        if (TBEditor.activeEditor != null && TBEditor.activeEditor.levelIsEditable)
        {
            TBEditor.activeEditor.Save();
        }
    }
	
	private void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus)
		{
            // Runs before the scene 0 check, so the editor level is saved on every pause.
            DoProjectSpecificActionsOnPause();

			if (Application.loadedLevel == 0)
			{
				return;
			}

			if (forceDeviceLevel)
			{
				return;
			}

			// Copies the flags so resume can restore them after sampling is stopped during the
			// pause.
			saveAllowAATesting 		= allowAATesting;
			saveAllowDeviceLevelTesting= allowDeviceLevelTesting;
			
			allowAATesting 			= false;
			allowDeviceLevelTesting	= false;
			
			if (ExpectedApplicationPause)
			{
				Debug.Log("Expected Application Pause");
			}
			
			if (DeviceAllowAutoShutDown && !ExpectedApplicationPause)
			{
				// Both quit paths save PlayerPrefs before switching quality and quitting, so the
				// counter and settings written this session persist.
				if (canShutOffAA && dontUseAA && QualitySettings.antiAliasing != 0)
				{
					Debug.Log("Shutting of AA.");
					PlayerPrefs.Save();
					TurnAAOff();
					Application.Quit();
					return;
				}
				else if (!dontUseAA && ShouldTestAA && AAconsiderationInt == 2 && QualitySettings.antiAliasing == 0)
				{
					Debug.Log("Turning on AA.");
					PlayerPrefs.Save();
					TurnOnAA();	
					Application.Quit();
					return;
				}
			}
		}
		else
		{
			// Resume fires the music, sound, forparents and general callbacks in that order,
			// before the forced-level check, so listeners run in every case.
			if (MusicSettingChangeCallback != null)
			{
				MusicSettingChangeCallback();
			}

			if (SoundSettingChangeCallback != null)
			{
				SoundSettingChangeCallback();
			}
			
			if (ForparentsSettingChangeCallback != null)
			{
				ForparentsSettingChangeCallback();
			}
			
			if (GeneralSettingChangeCallback != null)
			{
				GeneralSettingChangeCallback();
			}
			
			if (forceDeviceLevel)
			{
				return;
			}
			
			allowAATesting 				= saveAllowAATesting;
			allowDeviceLevelTesting 	= saveAllowDeviceLevelTesting;
			
			// Undoes PreventShutdown and any web view pause, so the next pause may quit again.
			DeviceAllowAutoShutDown 	= true;
		}
	}
}
