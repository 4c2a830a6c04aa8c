/*
 * Holds scene-wide state behind static accessors: the active car with its frame renderer and touch
 * input, an upside-down flag, the music player, this object's audio source and random collision
 * clips. Awake registers the instance and reuses the music engine found by name, or loads one from
 * Resources. It then binds the object tagged "Player" as the car. Static fields outlive the
 * instance, so each later Awake overwrites them.
 */
using UnityEngine;

public class MeldaToSettings : MonoBehaviour {
	private static GameObject activeCar;
	private static TBCarExternalInputTouch carInputTouch;
	private static bool carUpsideDown;
	private static Renderer activeCarRenderer;
	public static MusicPlayer8bars musicPlayer;
	private static AudioSource myAudioSource;
	
	private Color32 originalCarColor;
	
	public AudioClip[] collisionSoundsSoft;
	public AudioClip[] collisionSoundsHard;
	
	public static MeldaToSettings currentGameSettings;
	
	public static string chosenPlayerObjectName;
	
	public static bool introDone = false;
	
	public static bool bHasLoadedAssets = false;
	
	void OnEnable() {
		originalCarColor = new Color32(213, 190, 148, 255);
	}
	
	void Awake () {
		
		
		currentGameSettings = this;
		
		// musicPlayer is static, so the find-or-instantiate step runs only while no player has
		// been stored yet.
		if (musicPlayer == null) {
			GameObject musicEngine = GameObject.Find("MusicEngine8Bars");
			if (musicEngine) {
				musicPlayer = musicEngine.GetComponent<MusicPlayer8bars>();
			}
			else {
				musicEngine = Instantiate(Resources.Load("MusicEngine8Bars")) as GameObject;
				musicPlayer = musicEngine.GetComponent<MusicPlayer8bars>();
			}
		}
		
		setCar (GameObject.FindGameObjectWithTag("Player"));
	
		myAudioSource = GetComponent<AudioSource>();
	}
	
	public static void setCar (GameObject inGameObject) {
		activeCar = inGameObject;
		// The car must have a child at exactly this path; otherwise Find returns null and reading
		// gameObject throws before carInputTouch is set.
		activeCarRenderer = activeCar.transform.Find("Mesh/Body/car_Frame").gameObject.renderer;
		carInputTouch = activeCar.GetComponent<TBCarExternalInputTouch>();

	}
	
	public static GameObject ActiveCar () {
		return activeCar;
	}
	
	public static TBCarExternalInputTouch CarInputTouch () {
		return carInputTouch;
	}
	
	public static bool CheckUpsideDown () {
		return carUpsideDown;
	}
	
	public static void SetUpsideDown (bool newUpsideDown) {
		carUpsideDown = newUpsideDown;
	}
	
	public static void setCamera (Camera inCamera) {
	}
	
	public static Camera ActiveCamera () {
		return Camera.mainCamera;
	}
	
	public static Renderer ActiveCarRenderer () {
		return activeCarRenderer;
	}
	
	public static AudioClip GetCollissionSound (bool isHard) {
		// With no registered instance there are no clip arrays to read, so callers get null.
		if (currentGameSettings == null) return null;
		
		AudioClip[] clips = currentGameSettings.collisionSoundsSoft;
		if (isHard) clips = currentGameSettings.collisionSoundsHard;
		// The integer Range excludes its upper bound, so any index from 0 to Length-1 can be
		// picked.
		int i = Random.Range(0, clips.Length);
		return clips[i];
	}
	
	
	public static AudioSource audioSource()
	{
	 return myAudioSource;
	}
}
