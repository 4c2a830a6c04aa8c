// The levels in build order (0 Intro, 1 Menu, 2 Drive, 3 Editor) and the prefabs that Resources.Load and
// prefab fields name: the objects, names, tags, layers, components and values the scripts look up.
using System.Collections.Generic;
using UnityEngine;

public static partial class Levels
{
	/// <summary>
	/// Prefabs runs before any level is registered, so musicPrefab and destroyParticle are assigned
	/// before a level builder reads them. Drive and Editor share World and differ only in its
	/// editable flag.
	/// </summary>
	public static void Register()
	{
		Prefabs();
		Host.RegisterLevel("Intro", Intro);
		Host.RegisterLevel("Menu", Menu);
		Host.RegisterLevel("Drive", () => World(false));
		Host.RegisterLevel("Editor", () => World(true));
	}

	/// <summary>
	/// Assigned once by Prefabs from the object RegisterPrefab returns, and handed to the menu's
	/// music player field. It stays null until Prefabs has run.
	/// </summary>
	static GameObject musicPrefab;

	static void Prefabs()
	{
		// The music engine has two sources, as1 and as2, each with a low pass filter that starts
		// disabled, and a looping extra source. All three start without a clip. Every clip is 9.6
		// s long, which is 423360 samples at Scene.Sound's 44100 Hz.
		musicPrefab = Host.RegisterPrefab("MusicEngine8Bars", () =>
		{
			GameObject go = Scene.Obj("MusicEngine8Bars");
			MusicPlayer8bars player = go.AddComponent<MusicPlayer8bars>();
			player.as1 = Scene.Audio(Scene.Obj("as1", go.transform), null);
			player.as1.gameObject.AddComponent<AudioLowPassFilter>().enabled = false;
			player.as2 = Scene.Audio(Scene.Obj("as2", go.transform), null);
			player.as2.gameObject.AddComponent<AudioLowPassFilter>().enabled = false;
			player.asExtra = Scene.Audio(Scene.Obj("asExtra", go.transform), null);
			player.asExtra.loop = true;
			player.mainTheme = Scene.Sound("mainTheme", 9.6f);
			player.introLoop = Scene.Sound("introLoop", 9.6f);
			player.randomLoops = new List<AudioClip>();
			// Ten loops go into the random list. Loops 4, 7, 11 and 14 are kept out of it and get
			// their own fields below.
			foreach (string n in new[] { "loop_01", "loop_02", "loop_03", "loop_05", "loop_06", "loop_08", "loop_09", "loop_10", "loop_12", "loop_13" })
				player.randomLoops.Add(Scene.Sound(n, 9.6f));
			player.loop7 = Scene.Sound("loop7", 9.6f);
			player.loop11 = Scene.Sound("loop11", 9.6f);
			player.loop14 = Scene.Sound("loop14", 9.6f);
			player.loop4 = Scene.Sound("loop4", 9.6f);
			player.flightMusic = Scene.Sound("flightMusic", 9.6f);
			player.boostMusic = Scene.Sound("boostMusic", 9.6f);
			player.repairMusic = Scene.Sound("repairMusic", 9.6f);
			return go;
		});
		WorldPrefabs();
	}

	static void Intro()
	{
		Scene.Obj("Intro").AddComponent<TBIntro>().white = Scene.White();
		TBSystemSettings settings = Scene.Obj("SystemSettings").AddComponent<TBSystemSettings>();
		// Index 1 matches Menu being the second level Register adds.
		settings.menuLevelIndex = 1;
		GameObject cam = Scene.Obj("Main Camera");
		cam.tag = "MainCamera";
		// A mask of ~0 sets every bit, so this camera renders every layer at depth 0.
		Scene.Cam(cam, 60, ~0, 0);
	}

	static GameObject MenuButton(string name, Transform parent, Vector3 position, string clip)
	{
		// Layer 9 is the layer only the menu camera renders. The 2 x 1 x 0.2 box also gives a tap
		// by name its target, since ScreenPosition aims at the collider's bounds centre.
		GameObject go = Scene.Obj(name, parent, position, 9);
		Scene.Box(go, new Vector3(2, 1, 0.2f));
		Scene.Audio(go, Scene.Sound(clip, 0.3f));
		go.AddComponent<TBMenuButton>();
		Scene.Anim(go, Scene.Clip("Pulse", 1f));
		return go;
	}

	static void Menu()
	{
		// The menu camera looks down +z at its buttons (layer GUIObject); the world camera shows the signs and characters.
		GameObject worldCam = Scene.Obj("World Camera", null, new Vector3(0, 2, -10));
		worldCam.tag = "MainCamera";
		// The mask ~(1 << 9) keeps every layer except the menu's layer 9.
		Camera world = Scene.Cam(worldCam, 60, ~(1 << 9), 0);
		Camera[] camPos = new Camera[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject p = Scene.Obj("camPos" + i, null, new Vector3(i * 0.5f, 2, -10));
			// These four cameras have mask 0 and depth -1, so they render nothing. They stand 0.5
			// apart along x at the world camera's height and distance.
			camPos[i] = Scene.Cam(p, 60, 0, -1);
		}
		GameObject menuCam = Scene.Obj("Menu Camera", null, new Vector3(0, 100, -10));
		// The menu camera stands at y 100, away from the world, and renders only layer 9. Its
		// depth 1 is above the world camera's 0, so it draws after it.
		Scene.Cam(menuCam, 60, 1 << 9, 1);
		TBMenu menu = menuCam.AddComponent<TBMenu>();
		menu.MusicPlayerPrefab = musicPrefab;
		menu.worldCamera = world;
		menu.camPos0 = camPos[0]; menu.camPos1 = camPos[1]; menu.camPos2 = camPos[2]; menu.camPos3 = camPos[3];
		menu.backgroundCamera = Scene.Obj("Background Camera");
		Scene.Anim(menu.backgroundCamera, Scene.Clip("BackgroundPan", 20f));
		Transform ui = menuCam.transform;
		// The menu items are children of the menu camera, so their positions are local to it. z 10
		// puts the title and buttons ten units in front of it.
		menu.title = Scene.Obj("title", ui, new Vector3(0, 3, 10), 9);
		menu.whiteBackdrop = Scene.Obj("whiteBackdrop", ui, new Vector3(0, 0, 5), 9);
		Scene.Mesh(menu.whiteBackdrop);
		menu.startButton = MenuButton("startButton", ui, new Vector3(0, 0, 10), "startClick");
		menu.startButton.GetComponent<TBMenuButton>().bRotateOnPress = true;
		menu.backToIntroButton = MenuButton("backButton", ui, new Vector3(-4, 3, 10), "backClick");
		// The back-to-characters button has the same position and click sound as the back-to-intro
		// button.
		menu.backToCharacterSelectionButton = MenuButton("backToCharactersButton", ui, new Vector3(-4, 3, 10), "backClick");

		// Characters and signs stand in the world in front of the world camera.
		foreach (string[] c in new[] { new[] { "char1", "boy", "-1.5", "LookAtSister", "DiggingMusic", "HornBonche" }, new[] { "char2", "girl", "1.5", "WaveToBrother", "ScratchFace", "HandThrow" } })
		{
			// The position is parsed with the invariant culture, so "-1.5" reads the same under
			// any locale. The boy stands at x -1.5 and the girl at 1.5.
			GameObject holder = Scene.Obj(c[0], null, new Vector3(float.Parse(c[2], System.Globalization.CultureInfo.InvariantCulture), 1, 0));
			Scene.Box(holder, new Vector3(1.5f, 2, 1));
			Scene.Audio(holder, Scene.Sound(c[1] + "Hello", 0.8f));
			GameObject figure = Scene.Obj(c[1], holder.transform);
			// Idle comes first, so Anim makes it the default clip. The last three clips come from
			// c[3] to c[5] and differ per character.
			Scene.Anim(figure, Scene.Loop("Idle", 2f), Scene.Clip("Select", 1.5f), Scene.Clip("LookAround", 2.5f), Scene.Clip(c[3], 2f), Scene.Clip(c[4], 2f), Scene.Clip(c[5], 2f));
		}
		// These lookups find the holders by the names given in c[0], so those names must stay
		// unique among active objects.
		menu.char1Button = GameObject.Find("char1");
		menu.char2Button = GameObject.Find("char2");
		foreach (string[] s in new[] { new[] { "worldSign", "-1.5" }, new[] { "editorSign", "1.5" } })
		{
			GameObject sign = Scene.Obj(s[0], null, new Vector3(float.Parse(s[1], System.Globalization.CultureInfo.InvariantCulture), 3, 0));
			Scene.Box(sign, new Vector3(1.5f, 1, 0.2f));
			Scene.Audio(sign, Scene.Sound(s[0] + "Click", 0.3f));
			// OffScreen is listed first, so it becomes the sign's default clip.
			Scene.Anim(sign, Scene.Clip("OffScreen", 0.1f), Scene.Clip("FallsDown", 1f), Scene.Loop("Idle", 2f), Scene.Clip("Select", 1f));
		}
		menu.driveButton = GameObject.Find("worldSign");
		menu.editorButton = GameObject.Find("editorSign");
	}
}
