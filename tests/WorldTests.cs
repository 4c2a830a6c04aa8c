using System;
using System.Linq;
using Xunit;

// World objects on the Drive level (clouds and trash can on the Editor level), driven by touch as a player would.
public class WorldTests
{
	const string Car = "CarWithCharacter", Drive = "seed 1\nlevel Drive\nwait 1\n", Hit = Drive + "down 512 40\nwait 2.3\nup 512 40\n";
	static dynamic Get(Play p, string type, string member, string obj = null) { return p.Get(type, member, obj); }
	static dynamic Obj(Play p, string name) { return p.Get("UnityEngine.Transform", "gameObject", name); }
	static dynamic Pos(Play p, string name) { return Obj(p, name).transform.position; }
	static string Type(string obj) { return obj == "Robot" ? "TBRobot" : obj == "Bird" ? "TBBird" : obj == "NewDog" ? "TBNewDog" : "TBDog"; }
	static string State(Play p, string obj) { return Get(p, Type(obj), "MyState", obj).ToString(); }
	static string Voice(Play p, string obj, string source) { dynamic a = Get(p, Type(obj), source, obj); return a.isPlaying ? a.clip.name : ""; }
	static bool Playing(Play p, string obj, string clip) { return Obj(p, obj).animation.IsPlaying(clip); }
	static float Speed(Play p) { return Obj(p, Car).rigidbody.velocity.magnitude; }
	static float Dist(dynamic a, dynamic b) { return (float)(a - b).magnitude; }
	static float Cos(dynamic f, float x, float y, float z) { return (f.x * x + f.y * y + f.z * z) / MathF.Sqrt(x * x + y * y + z * z); }
	static int Count(Play p, string text) { return p.Output.Split('\n').Count(l => l.Contains(text)); }
	// Runs frames until the condition holds, at most the given game time.
	static void Until(Play p, Func<bool> done, float seconds) { for (float t = 0; !done(); t += 0.05f, p.Then("frames 3")) Assert.True(t < seconds); }
	static void To(Play p, string obj, string state, float seconds) { Until(p, () => State(p, obj) == state, seconds); }

	// The goal (z 12) cheers; the start gate (z 24, entered at ~3.8 s) counts down, beeps (0.3 s) after delayTime1
	// and delayTime2 (0.5 s each), then plays the gateGo one-shot after delayTime3.
	[Fact]
	public void GoalCheersAndStartGateBeepsAfterItsDelays()
	{
		Play p = Play.Run(Drive + "down 512 700\nwait 2.1");
		Assert.True(Playing(p, "DriveThroughGoal", "GoalCheer") && Obj(p, "DriveThroughGoal").audio.isPlaying);
		string beeps = "";
		foreach (string w in new[] { "0.8", "0.5", "0.3", "0.2", "0.25", "0.65", "0.4" })
		{
			p.Then("wait " + w);
			beeps += Obj(p, "StartGate").audio.isPlaying ? "1" : "0";
			Assert.True(beeps.Length > 1 || Playing(p, "StartGate", "GateCountdown"));
		}
		Assert.Equal("0101010", beeps);
	}

	// Back through both: the start gate (4.2 s after) is silent, the goal (5.6 s) cheers; the goal 3.2 s after or tipped: silent.
	[Fact]
	public void GatesKeepTheirLocksAndTippedGoalIsSilent()
	{
		Play p = Play.Run(Drive + "down 512 700\nwait 3.3\nup 512 700\nwait 1\ndown 512 40\nwait 3.4");
		Assert.True(Playing(p, "DriveThroughGoal", "GoalCheer"));
		Assert.False(Playing(p, "StartGate", "GateCountdown"));
		p = Play.Run(Drive + "down 512 700\nwait 2.3\nup 512 700\nwait 0.8\ndown 512 40\nwait 2.1");
		Assert.True(Pos(p, Car).z < 11f);
		Assert.False(Obj(p, "DriveThroughGoal").audio.isPlaying);
		p = Play.Run("seed 1\nlevel Drive\nframes 1");
		p.Place("DriveThroughGoal", 0, 0, 60, true);
		p.Then("wait 1\ndown 512 700\nwait 2.4");
		Assert.True(Pos(p, Car).z > 14f);
		Assert.False(Obj(p, "DriveThroughGoal").audio.isPlaying);
	}

	// The car's first collider in AnimationZone blends ZoneUp (once), its last out ZoneDown; on the skid pad grip 40
	// and traction control off till the last wheel leaves; the dog in the car-only zone counts for nothing.
	// TBProximityTrigger logs its deprecation.
	[Fact]
	public void ZoneAndSkidPadFollowTheCarsColliders()
	{
		Play p = Play.Run(Drive + "down 1000 300\nwait 2.2");
		string zone = "0", pad = "0";
		bool down = false;
		for (int i = 0; i < 40; i++)
		{
			p.Then("frames 3");
			int n = Get(p, "TBTriggerTrigger", "numColliders", "AnimationZone"), c = Get(p, "TBContactTrigger", "numColliders", "SkidPad");
			if (!zone.EndsWith(n.ToString())) zone += n;
			if (!pad.EndsWith(c.ToString())) pad += c;
			if (n > 0) Assert.True(Playing(p, "AnimationZone", "ZoneUp") && !Playing(p, "AnimationZone", "ZoneDown"));
			down |= Playing(p, "AnimationZone", "ZoneDown");
			Assert.Equal(c > 0 ? 40f : 100f, (float)Get(p, "CarControl", "ForwardWheelFriction", Car).grip);
			Assert.Equal(c == 0, (bool)Get(p, "CarSettings", "tc", Car));
		}
		Assert.True(down);
		Assert.Equal("01210", zone);
		Assert.Equal("0123420", pad);
		p.Place("DogBody", 12, 0, 0);
		p.Then("frames 3");
		Assert.Equal(0, Get(p, "TBTriggerTrigger", "numColliders", "AnimationZone"));
		Assert.Equal(1, Count(p, "trying to play animation"));
		Assert.Contains("Error: TBProximityTrigger is deprecated", p.Output);
	}

	// Through the Messenger PopUpBox pops up as the car enters, down once its last collider is out, PopDownBox the other way;
	// the stalker comes to the car, stops within minimumDistance, then heads home.
	[Fact]
	public void PopBoxesAnswerTheMessengerAndStalkerFollows()
	{
		Play p = Play.Run(Drive + "down 24 300\nwait 1.6");
		Func<int> n = () => Get(p, "TBTriggerTrigger", "numColliders", "PopUpBox");
		Until(p, () => Playing(p, "PopUpBox", "BoxPopUp") && n() == 5, 1);
		Until(p, () => n() < 5, 1);
		Assert.True(n() > 0 && !Playing(p, "PopUpBox", "BoxPopDown"));
		Until(p, () => Playing(p, "PopDownBox", "BoxPopDown"), 1);
		Until(p, () => Playing(p, "PopUpBox", "BoxPopDown"), 1);
		Until(p, () => Playing(p, "PopDownBox", "BoxPopUp"), 1);
		p.Then("up 24 300\nwait 1");
		Assert.Equal(0f, Get(p, "UnityEngine.NavMeshAgent", "speed", "Stalker"));
		Assert.InRange(Dist(Pos(p, "Stalker"), Pos(p, Car)), 1f, 4f);
		p.Then("down 1000 400\nwait 3\nup 1000 400");
		float x = Pos(p, "Stalker").x;
		p.Then("wait 1");
		Assert.Equal(-26f, (float)Get(p, "UnityEngine.NavMeshAgent", "destination", "Stalker").x);
		Assert.True((float)Pos(p, "Stalker").x < x - 0.3f);
	}

	// TimedOn after inactiveTime (1 s), TimedOff after activeTime (2 s), again; render queue 1; the sound zone plays
	// as the car enters; the sign and the particles (6 above) face the car.
	[Fact]
	public void TimedAnimationAlternatesSoundZonePlaysLookAtsFaceCar()
	{
		Play p = Play.Run("seed 1\nlevel Drive\nwait 0.3");
		Assert.Equal(1, (int)Obj(p, "GroundDecal").renderer.sharedMaterial.renderQueue);
		string timed = "";
		foreach (string w in new[] { "1", "1.2", "1.3", "0.8", "0.7" })
		{
			p.Then("wait " + w);
			timed += Playing(p, "TimedAnimation", "TimedOn") ? "on " : Playing(p, "TimedAnimation", "TimedOff") ? "off " : "- ";
		}
		Assert.Equal("on - off - on ", timed);
		p.Then("down 512 700\nwait 2.4");
		Assert.True(Obj(p, "SoundZone").audio.isPlaying);
		dynamic car = Pos(p, Car);
		Assert.Equal(1f, Cos(Obj(p, "LookAtSign").transform.forward, car.x - 8, 0, car.z + 24), 4);
		Assert.Equal(1f, Cos(Obj(p, "LookAtParticles").transform.forward, car.x + 8, car.y + 6, car.z + 24), 4);
	}

	// Edit mode lifts the clouds 100 over 0.3 s, leaving lowers them; in delete mode the trash can jiggles within 5 degrees.
	[Fact]
	public void CloudsLiftInEditModeAndTrashCanShakes()
	{
		Play p = Play.Run("seed 1\nlevel Editor\nwait 1\ntap DriveEditToggleButton\nframes 6");
		Assert.InRange((float)Pos(p, "Cloud0").y, 31f, 129f);
		p.Then("wait 0.3");
		Assert.Equal(130f, (float)Pos(p, "Cloud1").y);
		p.Then("wait 1\nkey Escape\nwait 1.2");
		Assert.Equal(30f, (float)Pos(p, "Cloud0").y);
		p.Then("tap DriveEditToggleButton\nwait 1.5\ntap DeleteButton");
		dynamic can = Obj(p, "TrashCanOpen").transform;
		float[] a = new float[10];
		for (int i = 0; i < 10; i++, p.Then("frames 4")) a[i] = (can.localEulerAngles.y + 180f) % 360f - 180f;
		Assert.True(a.All(x => Math.Abs(x) <= 5) && a.Distinct().Count() > 3 && can.localPosition.magnitude <= 0.0101f);
	}

	// The visible car within ignoreDistance (not touching): TBDog barks, chases, attacks the stopped car (explosion).
	[Fact]
	public void DogSeesCarBarksChasesAndAttacks()
	{
		Play p = Play.Run(Drive + "down 870 600\nwait 2");
		To(p, "Dog", "Barking", 1);
		Assert.InRange(Dist(Pos(p, Car), Pos(p, "DogBody")), 6f, 14f);
		Assert.StartsWith("dogBark", Voice(p, "Dog", "DogAudio"));
		p.Then("wait 0.3\nup 870 600");
		To(p, "Dog", "Chasing", 2);
		float d = Dist(Pos(p, "Dog"), Pos(p, Car));
		p.Then("frames 12");
		Assert.True(Dist(Pos(p, "Dog"), Pos(p, Car)) < d - 1);
		To(p, "Dog", "Attacking", 2);
		Assert.True(Speed(p) < 0.1f);
		Until(p, () => Speed(p) > 5, 3);
		Assert.StartsWith("dogAttack", Voice(p, "Dog", "DogAudio"));
		Assert.DoesNotContain("Exception", p.Output);
	}

	// A chasing dog gives up when the car is flipped: it runs off, then idles.
	[Fact]
	public void DogGivesUpWhenCarIsFlipped()
	{
		Play p = Play.Run(Drive + "down 870 600\nwait 3\nup 870 600");
		To(p, "Dog", "Chasing", 2);
		// The test turns the car over, as a crash would leave it.
		p.Place(Car, 0, 0, 180, true);
		To(p, "Dog", "Ignoring", 2);
		float d = Dist(Pos(p, "Dog"), Pos(p, Car));
		p.Then("wait 1.5");
		Assert.True(Dist(Pos(p, "Dog"), Pos(p, Car)) > d + 5);
		To(p, "Dog", "Idle", 2);
	}

	// A push (TBDogNotifyOnCollision: the body landing at the start) makes TBDog notice the unseen car 30 off, then idle;
	// TBNewDog ignores contacts in its first second.
	[Fact]
	public void PushMakesDogNoticeWithoutSight()
	{
		Play p = Play.Run("seed 1\nlevel Drive\nframes 6");
		Assert.Equal("Barking", State(p, "Dog"));
		Assert.StartsWith("dogBark", Voice(p, "Dog", "DogAudio"));
		Assert.True(Dist(Pos(p, Car), Pos(p, "Dog")) > 29);
		Assert.Equal("Idle", State(p, "NewDog"));
		p.Then("wait 1.5");
		Assert.Equal("Idle", State(p, "Dog"));
	}

	// TBNewDog barks at the car coming near, aims its own destination at it, attacks the stopped car.
	[Fact]
	public void NewDogBarksAndAttacksStoppedCar()
	{
		Play p = Play.Run(Drive + "down 180 600");
		To(p, "NewDog", "Barking", 3.5f);
		Assert.StartsWith("newDogBark", Voice(p, "NewDog", "DogAudio"));
		Assert.True(Dist(Get(p, "TBNewDog", "agentDestination", "NewDog"), Pos(p, Car)) < 1.5f);
		p.Then("up 180 600");
		To(p, "NewDog", "Attacking", 3);
		Assert.True(Speed(p) < 0.1f);
		Until(p, () => Speed(p) > 5, 1);
		Assert.StartsWith("newDogAttack", Voice(p, "NewDog", "DogAudio"));
	}

	// The idle bird tweets; the car near: lift off (scared, wings flap), flee rising with chased sounds, land, tweet.
	[Fact]
	public void BirdTweetsFleesTheCarAndLands()
	{
		Play p = Play.Run(Drive + "down 512 700");
		Assert.StartsWith("tweet", Get(p, "TBBird", "BirdAudio", "Bird").clip.name);
		To(p, "Bird", "LiftOff", 4);
		Assert.Equal("birdScared", Voice(p, "Bird", "BirdAudio"));
		To(p, "Bird", "Fleeing", 1);
		Assert.StartsWith("wings", Get(p, "TBBird", "WingsAudio", "Bird").clip.name);
		p.Then("up 512 700\nwait 1");
		Assert.StartsWith("birdChased", Get(p, "TBBird", "BirdAudio", "Bird").clip.name);
		Assert.True(Pos(p, "Bird").y > 1);
		To(p, "Bird", "Landing", 8);
		To(p, "Bird", "Idle", 2);
		Assert.True(Obj(p, "Bird").rigidbody.isKinematic);
		Assert.Equal(0f, (float)Pos(p, "Bird").y);
		Until(p, () => Voice(p, "Bird", "BirdAudio").StartsWith("tweet"), 3);
	}

	// A bird past the north edge (100 - EdgeOffset 5) turns back, landing only inside; an idle bird hit (the engine's
	// message: the car scares it off before touching it) flies up at once.
	[Fact]
	public void BirdTurnsBackFromEdgeAndHitScaresIt()
	{
		Play p = Play.Run(Drive + "down 512 700\nwait 2.7\nup 512 700\nwait 1");
		p.Place("Bird", 0, 5, 97);
		for (int i = 0; (float)Pos(p, "Bird").z > 95; i++)
		{
			Assert.True(i < 200 && State(p, "Bird") != "Landing");
			p.Then("frames 3");
		}
		Assert.True(Obj(p, "Bird").transform.forward.z < -0.9f);
		p = Play.Run(Drive + "send Bird OnCollisionEnter");
		Assert.Equal("Hovering", State(p, "Bird"));
		Assert.False(Obj(p, "Bird").rigidbody.isKinematic);
		Assert.Equal("birdScared", Voice(p, "Bird", "BirdAudio"));
		Assert.True(Playing(p, "birdModel", "birdflyAnimEvents"));
	}

	// A gentle touch leaves the robot off, a hard one starts it: it walks, punches the barrel away, turns now and
	// then; rammed while the finger is down it shuts down.
	[Fact]
	public void RobotStartsOnHardHitWorksAndShutsDown()
	{
		Play p = Play.Run(Drive + "down 512 40\nwait 1.8\nup 512 40\nwait 1.5");
		Assert.True(Pos(p, Car).z < -11f);
		Assert.Equal("Off", State(p, "Robot"));
		p = Play.Run(Hit);
		Assert.Equal("StartingUp", State(p, "Robot"));
		Assert.StartsWith("robotStart", Voice(p, "Robot", "VoiceAudio"));
		To(p, "Robot", "Working", 2);
		Assert.True(Playing(p, "robotModel", "walking"));
		p.Then("wait 3");
		Assert.True(Pos(p, "Robot").x > 4 && (float)Pos(p, "Barrel").x > 15);
		p.Then("down 1000 450");
		To(p, "Robot", "Turning", 2);
		Assert.Contains("maybe i should turn", p.Output);
		To(p, "Robot", "ShuttingDown", 2);
		Assert.StartsWith("robotStop", Voice(p, "Robot", "VoiceAudio"));
		To(p, "Robot", "Off", 1.5f);
		Assert.Equal(1, Count(p, "shutting down"));
	}

	// Close to the stopped car the robot stops turning and smashes the ground (clip event): the car is thrown up and away,
	// then it works on.
	[Fact]
	public void RobotSmashesGroundUnderCloseCar()
	{
		Play p = Play.Run(Hit + "wait 0.8\ndown 900 550\nwait 1.2\nup 900 550");
		To(p, "Robot", "Attacking", 1);
		Assert.Equal(0f, (float)Get(p, "TBRobot", "MyForce", "Robot").relativeTorque.magnitude);
		Assert.True(Playing(p, "robotModel", "smashground"));
		Assert.StartsWith("robotAttack", Voice(p, "Robot", "VoiceAudio"));
		Until(p, () => Obj(p, Car).rigidbody.velocity.y > 3, 1);
		Assert.True(Obj(p, Car).rigidbody.velocity.z < -1);
		To(p, "Robot", "Working", 1.5f);
	}

	// A working robot outside its edge box (markers at 100, EdgeOffset 5) turns back inside.
	[Fact]
	public void RobotOutsideEdgeTurnsBack()
	{
		Play p = Play.Run(Hit + "wait 2");
		p.Place("Robot", 97, 0, -14);
		p.Then("frames 3");
		Assert.Equal("AvoidingEdge", State(p, "Robot"));
		Until(p, () => Obj(p, "Robot").transform.forward.x < -0.99f, 10);
		Until(p, () => Pos(p, "Robot").x < 95, 2);
	}
}
