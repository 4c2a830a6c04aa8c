// The Drive (editable false) and Editor (true) levels' world: both cars, the cameras, ground and edges, clouds, the
// editor, the GUI camera with its buttons, shelf, trash can and bomb; and the prefabs they load.
using UnityEngine;

public static partial class Levels
{
	static readonly string[] shelfPrefabs = { "ItemBlock", "ItemWall", "ItemDog", "ItemTrigger" };
	static ParticleSystem destroyParticle;

	// A body standing on its foot: a box collider and a mesh of the given size.
	static GameObject Block(string name, Transform parent, Vector3 position, Vector3 size, float mass)
	{
		GameObject go = Scene.Obj(name, parent, position);
		go.AddComponent<Rigidbody>().mass = mass;
		Vector3 centre = new Vector3(0, size.y / 2, 0);
		Scene.Box(go, size).center = centre;
		Scene.Mesh(Scene.Obj("Mesh", go.transform, centre)).transform.localScale = size;
		return go;
	}

	// A homing object that turns kinematic once it settles while driving.
	static GameObject Item(string name, Transform parent, Vector3 position, Vector3 size, float mass)
	{
		GameObject go = Block(name, parent, position, size, mass);
		go.AddComponent<TBPhysicsDisabling>();
		go.AddComponent<TBHoming>();
		return go;
	}

	static void WorldPrefabs()
	{
		Host.RegisterPrefab("ItemBlock", () => Item("ItemBlock", null, Vector3.zero, new Vector3(3, 3, 3), 3));
		Host.RegisterPrefab("ItemWall", () => Item("ItemWall", null, Vector3.zero, new Vector3(6, 3, 1), 6));
		// A living dog: TBDog's agent root with its body (a TBDog can be deactivated before its Start, as the shelf does).
		Host.RegisterPrefab("ItemDog", () =>
		{
			GameObject dog = Scene.Obj("ItemDog");
			dog.tag = "Dog";
			TBDog d = dog.AddComponent<TBDog>();
			d.minAgentSpeed = 5; d.slowdownDistance = 10; d.maxDistToWarpToRB = 8; d.ignoreDistance = 14; d.ignoreCountdown = 3;
			d.chaseUntilExhausted = 12; d.RBForceMultiplier = 60; d.RBTorqueMultiplier = 2; d.dodgeProbabilityIncrease = 0.2f;
			d.attackAudio = Sounds("itemDogAttack", 2); d.barkAudio = Sounds("itemDogBark", 2); d.dogExcited = Scene.Sound("itemDogExcited", 0.8f);
			GameObject body = Thing("DogBody", dog.transform, 0, 0, new Vector3(1, 1, 1.6f));
			Body(body, 10, 3, dog);
			body.AddComponent<TBDogNotifyOnCollision>();
			DogParts(body);
			return dog;
		});
		// A pad with a trigger zone on it that plays its clips while the car is inside.
		Host.RegisterPrefab("ItemTrigger", () =>
		{
			GameObject pad = Item("ItemTrigger", null, Vector3.zero, new Vector3(4, 0.5f, 4), 5);
			GameObject zone = Zone("Zone", pad.transform, 0, 0, new Vector3(4, 3, 4));
			Scene.Anim(zone);
			TBAnimationController ac = zone.AddComponent<TBAnimationController>();
			ac.ActivateAnimation = Scene.Clip("PadOn", 0.5f);
			ac.DeactivateAnimation = Scene.Clip("PadOff", 0.5f);
			return pad;
		});
		Host.RegisterPrefab("tmpShelfItem", () =>
		{
			GameObject go = Scene.Obj("tmpShelfItem", null, Vector3.zero, 9);
			go.AddComponent<SphereCollider>().radius = 0.8f;
			TBShelfItem item = go.AddComponent<TBShelfItem>();
			item.iconMesh = Scene.Mesh(Scene.Obj("Icon", go.transform, Vector3.zero, 9)).GetComponent<MeshFilter>();
			item.ringMesh = Scene.Mesh(Scene.Obj("Ring", go.transform, Vector3.zero, 9)).GetComponent<MeshFilter>();
			return go;
		});
		destroyParticle = Host.RegisterPrefab("DestroyParticle", () => Scene.Obj("DestroyParticle")).AddComponent<ParticleSystem>();
	}

	static GameObject Car(string name)
	{
		GameObject car = Scene.Obj(name, null, new Vector3(0, 0.2f, 0));
		car.tag = "Player";
		car.AddComponent<Rigidbody>().mass = 2000;
		// The hull reaches up to where the dogs look for the car.
		GameObject hull = Scene.Obj("Collider", car.transform, new Vector3(0, 1.3f, 0));
		hull.tag = "PlayerCollider";
		Scene.Box(hull, new Vector3(2, 1.8f, 4));
		Transform mesh = Scene.Obj("Mesh", car.transform).transform;
		Scene.Mesh(Scene.Obj("car_Frame", Scene.Obj("Body", mesh).transform, new Vector3(0, 0.9f, 0))).transform.localScale = new Vector3(2, 1, 4);
		CarWheel[] wheels = new CarWheel[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject w = Scene.Obj("Wheel" + (i < 2 ? "F" : "R") + (i % 2 == 0 ? "L" : "R"), car.transform, new Vector3(i % 2 == 0 ? -0.9f : 0.9f, 0.4f, i < 2 ? 1.3f : -1.3f));
			w.AddComponent<WheelCollider>().radius = 0.4f;
			wheels[i] = w.AddComponent<CarWheel>();
		}
		CarControl control = car.AddComponent<CarControl>();
		control.WheelFL = wheels[0]; control.WheelFR = wheels[1]; control.WheelRL = wheels[2]; control.WheelRR = wheels[3];
		car.AddComponent<TBCarExternalInputTouch>().carEngine = Scene.Anim(mesh.gameObject, Scene.Loop("carenginge", 1f));
		car.AddComponent<CarSettings>();
		car.AddComponent<CarSound>();
		TBFlightControl flight = car.AddComponent<TBFlightControl>();
		flight.car_wings = Scene.Anim(Scene.Obj("Wings", mesh), Scene.Clip("carwingsOut", 0.5f), Scene.Loop("carwingsFly", 1f), Scene.Clip("carwingsIn", 0.5f));
		flight.wingsOut = Scene.Sound("wingsOut", 0.5f);
		flight.wingsIn = Scene.Sound("wingsIn", 0.5f);
		flight.windAudioSource = Scene.Audio(Scene.Obj("Wind", car.transform), Scene.Sound("wind", 2f));
		flight.windAudioSource.loop = true;
		flight.windAudioSource.volume = 0;
		Scene.Obj("Shadow", car.transform).AddComponent<FS_ShadowSimple>();
		return car;
	}

	// A shelf clip: 0.8 s moving its object's local y from where the level places it (time 0: shelf shown) to y.
	static AnimationClip ShelfClip(string name, float from, float to)
	{
		AnimationClip clip = Scene.Clip(name, 0.8f);
		clip.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0, from, 0.8f, to));
		return clip;
	}

	// A GUI button (100 px at 768 px height) placed by TBGUIElement from its screen corner.
	static TBGUITappable Button(string name, Transform gui, TBGUIElement.ScreenAlignment edge, float x, float y)
	{
		GameObject go = Scene.Obj(name, gui, new Vector3(0, 0, 10), 9);
		Scene.Box(go, new Vector3(1, 1, 0.1f));
		Scene.Mesh(go);
		Scene.Anim(go, Scene.Clip("press", 0.1f), Scene.Clip("release", 0.2f), Scene.Clip("cancel", 0.1f));
		TBGUITappable t = go.AddComponent<TBGUITappable>();
		t.ScreenEdge = edge;
		t.elementPosition = new Vector3(x, y, 10);
		t.pressAnimationName = "press"; t.releaseAnimationName = "release"; t.cancelAnimationName = "cancel"; t.appearAnimationName = "";
		return t;
	}

	static void World(bool editable)
	{
		GameObject level = Scene.Obj("Level");
		level.tag = "TopLevelContainer";
		GameObject ground = Scene.Obj("Ground", level.transform, Vector3.zero, 8);
		Scene.Mesh(ground);
		// The editor turns its ground collider into a trigger while editing; the ground's own box stays solid.
		GameObject groundCollider = Scene.Obj("GroundCollider", ground.transform, Vector3.zero, 8);
		foreach (GameObject go in new[] { ground, groundCollider }) Scene.Box(go, new Vector3(240, 10, 240)).center = new Vector3(0, -5, 0);
		GameObject topLeft = Scene.Obj("topLeftEdgeMarker", null, new Vector3(-100, 0, 100));
		GameObject bottomRight = Scene.Obj("bottomRightEdgeMarker", null, new Vector3(100, 0, -100));
		for (int i = 0; i < 2; i++)
		{
			GameObject cloud = Scene.Obj("Cloud" + i, level.transform, new Vector3(i * 50 - 25, 30, 40));
			cloud.tag = "Cloud";
			cloud.AddComponent<TBCloudLift>();
			Scene.Mesh(cloud);
		}
		Scene.Obj("Skidmarks", level.transform).AddComponent<Skidmarks>();

		// Homing objects for restore: crates on the floor, a ball in the air, a jointed seesaw with a loose top.
		GameObject objects = Scene.Obj("Objects");
		objects.tag = "TopLevelContainer";
		Item("Crate1", objects.transform, new Vector3(30, 0, 30), new Vector3(3, 3, 3), 3);
		Item("Crate2", objects.transform, new Vector3(-30, 0, 30), new Vector3(3, 3, 3), 3);
		Block("Ball", objects.transform, new Vector3(35, 8, -30), new Vector3(2, 2, 2), 1).AddComponent<TBHoming>();
		GameObject seesaw = Block("Seesaw", objects.transform, new Vector3(-35, 0, -30), new Vector3(6, 0.5f, 2), 4);
		ConfigurableJoint joint = seesaw.AddComponent<ConfigurableJoint>();
		joint.angularYLimit = new SoftJointLimit { limit = 30, spring = 100, damper = 5 };
		Block("Top", seesaw.transform, new Vector3(0, 0.5f, 0), new Vector3(2, 1, 2), 1);
		seesaw.AddComponent<TBHoming>();

		GameObject car1 = Car("CarWithCharacter");
		Car("CarWithCharacter2");
		GameObject settings = Scene.Obj("Settings");
		MeldaToSettings melda = settings.AddComponent<MeldaToSettings>();
		melda.collisionSoundsSoft = Sounds("softHit", 2);
		melda.collisionSoundsHard = Sounds("hardHit", 2);
		Scene.Audio(settings, null);

		// The GUI camera (orthographic, 100 px a unit at 768 px height) looks down +z far below the world.
		GameObject gui = Scene.Obj("GUICamera", null, new Vector3(0, -1000, 0), 9);
		Camera guiCam = Scene.Cam(gui, 60, 1 << 9, 1);
		guiCam.orthographic = true;
		guiCam.orthographicSize = 3.84f;
		guiCam.clearFlags = CameraClearFlags.Depth;
		TBGUIController ctl = gui.AddComponent<TBGUIController>();
		gui.AddComponent<PinchRecognizer>();
		gui.AddComponent<TwistRecognizer>();
		Transform g = gui.transform;
		ctl.whiteBackdrop = Scene.Obj("WhiteBackdrop", g, new Vector3(0, 0, 1), 9);
		Scene.Mesh(ctl.whiteBackdrop).transform.localScale = new Vector3(14, 8, 1);
		Button("GoHomeButton", g, TBGUIElement.ScreenAlignment.TopLeft, 20, 20);
		// These two play their own sound (clean-up, car lift) instead of the button's.
		Button("RestoreButton", g, TBGUIElement.ScreenAlignment.TopRight, 20, 140).dontPlaySound = true;
		// Editing GUI only in the editable level: leaving edit mode brings the driving buttons back only there.
		if (editable)
		{
			Button("DriveEditToggleButton", g, TBGUIElement.ScreenAlignment.TopRight, 20, 20).dontPlaySound = true;
			Button("GoBackButton", g, TBGUIElement.ScreenAlignment.TopLeft, 20, 20);
			Transform trash = Button("DeleteButton", g, TBGUIElement.ScreenAlignment.TopRight, 20, 20).transform;
			ctl.trashCanClosed = Scene.Obj("TrashCanClosed", trash, Vector3.zero, 9);
			GameObject open = Scene.Obj("TrashCanOpen", trash, Vector3.zero, 9);
			open.AddComponent<TrashcanShake>();
			open.SetActive(false);
			ctl.trashCanOpen = open.transform;
			GameObject bomb = Button("BombButton", g, TBGUIElement.ScreenAlignment.TopRight, 20, 140).gameObject;
			Scene.Audio(bomb, Scene.Sound("bombTick", 3f));
			GameObject blast = Scene.Obj("BombParticle", bomb.transform, Vector3.zero, 9);
			ctl.BombParticle = blast.AddComponent<ParticleSystem>();
			Scene.Audio(blast, Scene.Sound("bombBlast", 1.5f));

			// The shelf clips end off screen below (y -5; the screen's bottom edge is at -3.84). The toggle stands
			// at y -1.14 (270 px up); away normal, it goes down by the shelf's height (2) and stays on screen.
			Animation toggle = Button("ShelfToggleButton", g, TBGUIElement.ScreenAlignment.BottomRight, 20, 220).animation;
			foreach (AnimationClip c in new[] { ShelfClip("ShelfToggleAwayMin", -3.14f, -5), ShelfClip("ShelfToggleAwayFull", -1.14f, -5), ShelfClip("ShelfToggleAwayNormal", -1.14f, -3.14f) }) toggle.AddClip(c, c.name);
			ctl.ShelfToggleButtonAnim = toggle;
			GameObject back = Scene.Obj("ShelfBackground", g, new Vector3(0, -2.84f, 11), 9);
			Scene.Mesh(back).transform.localScale = new Vector3(10.24f, 2, 1);
			ctl.ShelfBackgroundAnim = Scene.Anim(back, ShelfClip("ShelfBackground", -2.84f, -5));
			GameObject arrow = Scene.Obj("ShelfArrow", g, new Vector3(4.6f, -1.5f, 10), 9);
			Scene.Mesh(arrow).transform.localScale = new Vector3(0.5f, 0.5f, 1);
			ctl.ShelfArrowAnim = Scene.Anim(arrow, ShelfClip("ShelfArrow", -1.5f, -5));
			arrow.AddComponent<TBAlignable>().alignment = TBAlignable.Alignment.Right;

			// The shelf fills the bottom 200 px; its items start at x 132 px, 400 px apart.
			GameObject shelf = Scene.Obj("ShelfRoot", g, new Vector3(0, 0, 10), 9);
			Scene.Box(shelf, new Vector3(10.24f, 2, 0.1f));
			AudioSource scrollSound = Scene.Audio(shelf, Scene.Sound("shelfScroll", 1f));
			scrollSound.loop = true;
			scrollSound.Play();
			ctl.ShelfItemsAnim = Scene.Anim(shelf, ShelfClip("ShelfItems", -2.84f, -5));
			TBGUIScrollable scroll = shelf.AddComponent<TBGUIScrollable>();
			scroll.ScreenEdge = TBGUIElement.ScreenAlignment.BottomLeft;
			scroll.elementPosition = new Vector3(0, 0, 10);
			scroll.ScrollableItemsBase = Scene.Obj("ItemsBase", shelf.transform, new Vector3(-3.8f, 0, 0), 9).transform;
			TBShelfSetup setup = shelf.AddComponent<TBShelfSetup>();
			setup.itemConfigs = new TBShelfItemConfig[shelfPrefabs.Length];
			for (int i = 0; i < shelfPrefabs.Length; i++)
			{
				TBShelfItemConfig c = setup.itemConfigs[i] = shelf.AddComponent<TBShelfItemConfig>();
				c.prefabName = new[] { shelfPrefabs[i] };
				c.customScaleArray = new float[0];
				c.amountInShelf = i == 2 ? 2 : 4;
				c.IconIndexX = i;
			}
			// Not the dog: its Start moves the body out of the root that the preloader destroys.
			Scene.Obj("Preload").AddComponent<TBPreloadObjects>().PreloadThese = new[] { "ItemBlock", "ItemWall", "ItemTrigger" };
		}

		GameObject ed = Scene.Obj("Editor");
		TBEditor editor = ed.AddComponent<TBEditor>();
		editor.levelIsEditable = editable;
		editor.GroundCollider = groundCollider;
		editor.objectsFolder = objects.transform;
		editor.DestroyParticle = destroyParticle;
		editor.liftCarSound = Scene.Sound("liftCar", 0.6f);
		editor.cleanUpSound = Scene.Sound("cleanUp", 0.8f);
		editor.editorPickSound = Scene.Sound("editorPick", 0.2f);
		editor.deleteSounds = Sounds("delete", 2);
		editor.buttonReleaseSound = Scene.Sound("buttonRelease", 0.2f);
		editor.shelfUpSound = Scene.Sound("shelfUp", 0.5f);
		editor.shelfDownSound = Scene.Sound("shelfDown", 0.5f);
		Scene.Audio(ed, null);
		ed.AddComponent<PinchRecognizer>();

		// The main camera starts where TBMainCamera's normal settings put it; the capture camera rides along, off.
		int worldMask = ~((1 << 9) | (1 << 16));
		GameObject main = Scene.Obj("Main Camera", null, new Vector3(0, 23, -29.23f));
		main.tag = "MainCamera";
		main.transform.rotation = Quaternion.Euler(37.62f, 0, 0);
		Scene.Cam(main, 26.65f, worldMask, 0);
		main.AddComponent<AudioListener>();
		TBMainCamera follow = main.AddComponent<TBMainCamera>();
		follow.follow = car1;
		follow.lefttEdgeMarker = topLeft;
		follow.rightEdgeMarker = bottomRight;
		follow.guiCamera = ctl;
		GameObject capture = Scene.Obj("CaptureCamera", main.transform);
		Scene.Cam(capture, 26.65f, worldMask, -1);
		TBFrameCapture fc = capture.AddComponent<TBFrameCapture>();
		fc.CaptureRootFolder = Application.persistentDataPath;
		fc.CaptureWidth = 320;
		fc.CaptureHeight = 240;
		fc.CaptureFramerate = 10;

		if (!editable) DriveThings(level.transform);
	}
}
