// The Drive level's things in the world: dogs, bird, robot, trigger zones, gates and small behaviours.
using UnityEngine;

public static partial class Levels
{
	static AudioClip[] Sounds(string name, int count)
	{
		AudioClip[] clips = new AudioClip[count];
		for (int i = 0; i < count; i++) clips[i] = Scene.Sound(name + i, 0.5f);
		return clips;
	}

	// An object standing at x,z with a blank mesh and a box collider resting on its foot.
	static GameObject Thing(string name, Transform parent, float x, float z, Vector3 size, bool trigger = false)
	{
		GameObject go = Scene.Obj(name, parent, new Vector3(x, 0, z));
		Vector3 centre = new Vector3(0, size.y / 2, 0);
		Scene.Box(go, size, trigger).center = centre;
		Scene.Mesh(Scene.Obj("Mesh", go.transform, centre)).transform.localScale = size;
		return go;
	}

	// A looping source that plays from the start, as its scene's play on awake has it.
	static void Running(AudioSource source)
	{
		source.loop = true;
		source.Play();
	}

	// A body its script moves with a constant force; its homing belongs to the living object.
	static Rigidbody Body(GameObject go, float mass, float drag, GameObject living)
	{
		Rigidbody rb = go.AddComponent<Rigidbody>();
		rb.mass = mass;
		rb.drag = drag;
		rb.angularDrag = 8;
		go.AddComponent<ConstantForce>();
		go.AddComponent<TBHoming>().MyLivingObject = living;
		return rb;
	}

	// The dog clips and its two sources: the voice (no clip) and the rolling sound.
	static void DogParts(GameObject body)
	{
		Scene.Anim(body, Scene.Loop("dogidle", 2f), Scene.Loop("dogchase", 1f), Scene.Clip("dogattack1", 0.6f), Scene.Clip("dogattack2", 0.8f), Scene.Clip("dogattack3", 1f));
		Scene.Audio(body, null);
		Running(Scene.Audio(body, Scene.Sound("dogRoll", 1f)));
	}

	// A trigger zone (car only) whose behaviours the car switches on and off.
	static GameObject Zone(string name, Transform parent, float x, float z, Vector3 size, bool contact = false)
	{
		GameObject go = Thing(name, parent, x, z, size, !contact);
		if (contact) go.AddComponent<TBContactTrigger>(); else go.AddComponent<TBTriggerTrigger>();
		return go;
	}

	static void DriveThings(Transform level)
	{
		Vector3 dogSize = new Vector3(1, 1, 1.6f);

		// TBDog: the agent root stays under the level, its body is moved up to the level at Start.
		GameObject dog = Scene.Obj("Dog", level, new Vector3(20, 0.05f, 22));
		dog.tag = "Dog";
		TBDog d = dog.AddComponent<TBDog>();
		d.minAgentSpeed = 5; d.slowdownDistance = 10; d.maxDistToWarpToRB = 8; d.ignoreDistance = 14; d.ignoreCountdown = 3;
		d.chaseUntilExhausted = 12; d.RBForceMultiplier = 60; d.RBTorqueMultiplier = 2; d.dodgeProbabilityIncrease = 0.2f;
		d.attackAudio = Sounds("dogAttack", 2); d.barkAudio = Sounds("dogBark", 3); d.dogExcited = Scene.Sound("dogExcited", 0.8f);
		GameObject body = Thing("DogBody", dog.transform, 0, 0, dogSize);
		Body(body, 10, 3, dog);
		body.AddComponent<TBDogNotifyOnCollision>();
		DogParts(body);

		// TBNewDog moves its own body.
		GameObject newDog = Thing("NewDog", level, -20, 22, dogSize);
		newDog.transform.position += Vector3.up * 0.05f;
		newDog.tag = "Dog";
		Body(newDog, 10, 3, newDog);
		DogParts(newDog);
		TBNewDog n = newDog.AddComponent<TBNewDog>();
		n.minDogSpeed = 5; n.slowdownDistance = 10; n.ignoreDistance = 14; n.ignoreCountdown = 3; n.chaseUntilExhausted = 12;
		n.RBForceMultiplier = 10; n.RBTorqueMultiplier = 2; n.dodgeProbabilityIncrease = 0.2f;
		n.attackAudio = Sounds("newDogAttack", 2); n.barkAudio = Sounds("newDogBark", 3); n.dogExcited = Scene.Sound("newDogExcited", 0.8f);

		// The bird sits on the ground; its model's fly clip flaps the wings.
		GameObject bird = Thing("Bird", level, 0, 34, new Vector3(0.6f, 0.6f, 0.6f));
		bird.tag = "Bird";
		Rigidbody birdBody = Body(bird, 1, 1, bird);
		birdBody.isKinematic = true;
		birdBody.useGravity = false;
		Scene.Audio(bird, Scene.Sound("birdTweet", 0.5f));
		Scene.Audio(bird, null);
		TBBird b = bird.AddComponent<TBBird>();
		b.EdgeOffset = 5; b.ignoreDistance = 10; b.ignoreDistanceOthers = 8; b.ignoreCountdownTime = 3; b.MinFlightSpeed = 4; b.MaxFlightSpeed = 12;
		b.TorqueMultiplier = 0.005f; b.RandomRotateAmount = 0.05f; b.HeightTest = 12; b.LiftAdjust = 4; b.StuckExtraRise = 6; b.StuckTurnMultiplier = 3;
		b.DescentAdjust = 2; b.LLSLiftAdjust = 3; b.LLSDescentAdjust = 3; b.LandRadius = 1.5f; b.GroundLayer = 1 << 8;
		b.tweetSounds = Sounds("tweet", 3); b.chasedSounds = Sounds("birdChased", 2); b.wingSounds = Sounds("wings", 2); b.scaredSound = Scene.Sound("birdScared", 0.6f);
		GameObject birdModel = Scene.Obj("birdModel", bird.transform);
		Scene.Anim(birdModel, Scene.Loop("birdIdle", 2f), Scene.Loop("birdflyAnimEvents", 0.5f, 0.2f, "WingsFlap"), Scene.Clip("birdliftoffAnimEvents", 1f, 0.3f, "WingsFlap"), Scene.Clip("birdlandAnimEvents", 0.5f));
		birdModel.AddComponent<TBBirdAnimEvents>();

		// A tall barrel in the robot's way, for it to punch.
		GameObject barrel = Thing("Barrel", level, 10, -14, new Vector3(1.5f, 3, 1.5f));
		Rigidbody barrelBody = barrel.AddComponent<Rigidbody>();
		barrelBody.mass = 6000;
		barrelBody.drag = 2;
		barrelBody.angularDrag = 8;
		barrel.AddComponent<TBHoming>();

		// The robot: voice (no clip), punch and engine sources; its model's smashground clip smashes.
		GameObject robot = Thing("Robot", level, 0, -14, new Vector3(2, 3, 2));
		robot.transform.rotation = Quaternion.Euler(0, 90, 0);
		Body(robot, 50, 2, robot);
		TBRobot r = robot.AddComponent<TBRobot>();
		r.EdgeOffset = 5; r.TargetSpeed = 8; r.RandomTinyRotation = 0.5f; r.BigTurnSpeed = 5; r.BigTurnTimeRange = new Vector2(1, 2); r.BigTurnProbabilityRange = new Vector2(4, 8);
		r.CollisionSpeedForActivation = 3; r.MinimumSpeedForStuckDetection = 0.5f; r.attackPlayerDist = 6; r.attackPlayerForce = 3;
		r.workSounds = Sounds("robotWork", 2); r.attackSounds = Sounds("robotAttack", 2); r.punchSound = Scene.Sound("robotPunch", 0.5f);
		r.startupSound1 = Scene.Sound("robotStart1", 1f); r.startupSound2 = Scene.Sound("robotStart2", 1f); r.shutdownSound1 = Scene.Sound("robotStop1", 1f); r.shutdownSound2 = Scene.Sound("robotStop2", 1f);
		Scene.Audio(robot, null);
		Running(Scene.Audio(robot, r.punchSound));
		Running(Scene.Audio(robot, Scene.Sound("robotEngine", 1f)));
		GameObject robotModel = Scene.Obj("robotModel", robot.transform);
		Scene.Anim(robotModel, Scene.Loop("walking", 1f), Scene.Clip("punching", 0.6f), Scene.Loop("punchloop", 0.6f), Scene.Clip("smashground", 1.2f, 0.6f, "SmashGround"),
			Scene.Clip("turnon1", 1.5f), Scene.Clip("turnon2", 1.5f), Scene.Clip("turnoff1", 1f), Scene.Clip("turnoff2", 1f));
		robotModel.AddComponent<TBRobotAnimEvents>();

		// Trigger zones: an animated zone, a skid pad level with the ground, pop-up / pop-down boxes, and a stalker.
		GameObject zone = Zone("AnimationZone", level, 12, 0, new Vector3(6, 4, 6));
		Scene.Anim(zone);
		TBAnimationController ac = zone.AddComponent<TBAnimationController>();
		ac.ActivateAnimation = Scene.Clip("ZoneUp", 1f);
		ac.DeactivateAnimation = Scene.Clip("ZoneDown", 1f);
		GameObject pad = Zone("SkidPad", level, 24, 0, new Vector3(6, 0.2f, 6), true);
		pad.transform.position = new Vector3(24, -0.2f, 0);
		pad.AddComponent<TBSkidArea>();
		for (int i = 0; i < 2; i++)
		{
			GameObject box = Zone(i == 0 ? "PopUpBox" : "PopDownBox", level, -10 - i * 5, 4, new Vector3(4, 3, 4));
			box.AddComponent<TBBouncer>();
			if (i == 0) box.AddComponent<TBPopUp>(); else box.AddComponent<TBPopDown>();
			Scene.Anim(box, Scene.Clip("BoxPopUp", 0.5f), Scene.Clip("BoxPopDown", 0.5f));
		}
		GameObject stalker = Thing("Stalker", level, -26, 0, Vector3.one);
		stalker.AddComponent<NavMeshAgent>().speed = 8;
		TBStalker s = stalker.AddComponent<TBStalker>();
		s.ignoreDistance = 12; s.minimumDistance = 4; s.slowdownDistance = 10;

		// Things that face the car.
		Scene.Obj("LookAtRamp", level, new Vector3(20, 0, -20)).AddComponent<TBLookAtRamp>();
		Scene.Obj("LookAtSign", level, new Vector3(8, 0, -24)).AddComponent<TBLookAtScript>();
		Scene.Obj("LookAtParticles", level, new Vector3(-8, 0, -24)).AddComponent<TBLookAtParicleEffect>();

		// Gates along +z: the goal plays its clip and sound, the start gate its clip and then its sounds.
		GameObject goal = Thing("DriveThroughGoal", level, 0, 12, new Vector3(8, 4, 1), true);
		Scene.Anim(goal, Scene.Clip("GoalCheer", 1f));
		Scene.Audio(goal, Scene.Sound("goalSound", 1f));
		goal.AddComponent<TBDriveThroughGoal>();
		GameObject gate = Thing("StartGate", level, 0, 24, new Vector3(8, 4, 1), true);
		Scene.Anim(gate, Scene.Clip("GateCountdown", 2f));
		Scene.Audio(gate, Scene.Sound("gateBeep", 0.3f));
		TBDriveNearStartGate g = gate.AddComponent<TBDriveNearStartGate>();
		g.delayedClip = Scene.Sound("gateGo", 0.8f);
		g.delayTime1 = 0.5f; g.delayTime2 = 0.5f; g.delayTime3 = 0.5f;

		// Small behaviours.
		GameObject sound = Thing("SoundZone", level, 0, 18, new Vector3(4, 3, 2), true);
		Scene.Audio(sound, Scene.Sound("zoneSound", 0.7f));
		sound.AddComponent<TBSimpleSoundPlayer>();
		GameObject timed = Scene.Obj("TimedAnimation", level, new Vector3(12, 0, -8));
		Scene.Anim(timed);
		TBTimedAnimation t = timed.AddComponent<TBTimedAnimation>();
		t.ActivateAnimation = Scene.Clip("TimedOn", 0.5f);
		t.DeactivateAnimation = Scene.Clip("TimedOff", 0.5f);
		Scene.Mesh(Scene.Obj("GroundDecal", level, new Vector3(-12, 0.01f, -8))).gameObject.AddComponent<TBGroundDrawTest>();
		Scene.Obj("ProximityTrigger", level, new Vector3(-26, 0, 10)).AddComponent<TBProximityTrigger>();

		// A row of boxes held as one body, falling, until something it hits frees them (bodies do not stack here).
		GameObject stack = Scene.Obj("BoxStack", level, new Vector3(12, 2, 12));
		for (int i = 0; i < 3; i++)
		{
			GameObject box = Scene.Obj("StackBox" + i, stack.transform, new Vector3(i - 1, 0, 0));
			Scene.Box(box, Vector3.one);
			Scene.Mesh(box);
			box.AddComponent<Rigidbody>();
			box.AddComponent<TBHoming>();
		}
		stack.AddComponent<TBTemporaryRigidbodyParent>();
	}
}
