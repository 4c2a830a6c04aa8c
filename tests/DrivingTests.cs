using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class DrivingTests
{
	const string Car = "CarWithCharacter", Music = "MusicEngine8Bars(Clone)";

	static dynamic Get(Play p, string type, string member, string obj = null) { return p.Get(type, member, obj); }
	static dynamic Obj(Play p, string name) { return p.Get("UnityEngine.Transform", "gameObject", name); }
	static object Find(Play p, string name) { return p.Type("UnityEngine.GameObject").GetMethod("Find").Invoke(null, new object[] { name }); }
	static dynamic Velocity(Play p, string car = Car) { return Obj(p, car).rigidbody.velocity; }
	static float Forward(Play p, string car = Car)
	{
		dynamic v = Velocity(p, car), f = Obj(p, car).transform.forward;
		return v.x * f.x + v.y * f.y + v.z * f.z;
	}
	static dynamic Audio(Play p, string obj) { return Obj(p, obj).audio; }
	static dynamic Current(Play p) { return Get(p, "MusicPlayer8bars", "currentAs", "MusicEngine8Bars"); }
	static bool Intro(Play p, string player = Music) { return Get(p, "MusicPlayer8bars", "introModeIsActive", player); }

	// A finger ahead drives forward and ends the music's intro mode, a finger right steers right, releasing brakes.
	[Fact]
	public void FingerOnGroundDrivesSteersAndReleaseBrakes()
	{
		Play play = Play.Run("seed 1\nlevel Drive\nwait 1");
		Assert.True(Intro(play));
		play.Then("down 512 600\nwait 1.5");
		Assert.False(Intro(play));
		Assert.True(Forward(play) > 5);
		play.Then("move 900 600\nwait 1");
		Assert.True(Velocity(play).x > 5);
		play.Then("up 900 600\nwait 1.5");
		Assert.True(Get(play, "CarControl", "brakeInput", Car) > 0.9f);
		Assert.True(Velocity(play).magnitude < 0.1f);
		Assert.DoesNotContain("Exception", play.Output);
	}

	// A point more than 105 degrees off the heading reverses only when it is over 3 units away.
	[Fact]
	public void PointBehindReversesOnlyBeyondThreeUnits()
	{
		Play play = Play.Run("seed 1\nlevel Drive\nwait 1\ndown 512 330\nwait 0.5");
		Assert.InRange(Forward(play), 0.5f, 100f);
		play.Then("up 512 330\nwait 1.5\ndown 512 40\nwait 1.5");
		Assert.InRange(Forward(play), -100f, -3f);
	}

	// On its roof the car is righted (upright, lifted) after 2 s; a shake jumps, at most once per 2 s. Tipped on
	// its nose, rear wheels in the air, it is righted too; short starts from rest are no stuck spell.
	[Fact]
	public void CarOnRoofOrRearWheelsUpIsRightedAndShakeJumpsOncePerTwoSeconds()
	{
		Play play = Play.Run("seed 1\nlevel Drive\nwait 1");
		// The test turns the car over, as a crash would leave it.
		play.Place(Car, 0, 0, 180, true);
		play.Then("wait 1.5");
		Assert.True(Get(play, "MeldaToSettings", "carUpsideDown"));
		Assert.InRange((float)Obj(play, Car).transform.up.y, -1f, -0.5f);
		play.Then("wait 1.5");
		Assert.InRange((float)Obj(play, Car).transform.up.y, 0.99f, 1f);
		Assert.InRange((float)Obj(play, Car).transform.position.y, 2f, 3.3f);
		play.Then("shake\nframes 10");
		float jump = Velocity(play).y;
		Assert.InRange(jump, 15f, 20f);
		play.Then("shake\nframes 10");
		Assert.InRange((float)Velocity(play).y, jump - 3f, jump - 0.5f);
		play.Then("wait 2\nshake\nframes 10");
		Assert.InRange((float)Velocity(play).y, 10f, 40f);
		play = Play.Run("seed 1\nlevel Drive\nwait 1");
		play.Place(Car, 20, 0, 0, true);
		play.Then("wait 1.9");
		Assert.Equal(20f, (float)Obj(play, Car).transform.eulerAngles.x, 1);
		play.Then("wait 1");
		Assert.InRange((float)Obj(play, Car).transform.up.y, 0.99f, 1f);
		play = Play.Run("seed 1\nlevel Drive\n" + string.Concat(Enumerable.Repeat("down 512 600\nwait 0.6\nup 512 600\nwait 1\n", 6)));
		Assert.InRange((float)Obj(play, Car).transform.position.z, 2.5f, 4f);
	}

	// Driving fast the camera zooms out with speed, is held inside the world edges (z at most 100 - 102.2)
	// and carries the GUI secondary camera as its child.
	[Fact]
	public void CameraZoomsOutWithSpeedInsideWorldEdges()
	{
		Play play = Play.Run("seed 1\nlevel Drive\nwait 1\ndown 512 700\nwait 5");
		dynamic cam = Obj(play, "Main Camera");
		float speed = Velocity(play).magnitude;
		Assert.InRange((float)cam.transform.position.y, 23f * speed * 0.09f - 1f, 23f * speed * 0.09f + 1f);
		Assert.Equal(-2.2f, (float)cam.transform.position.z, 2);
		dynamic gui = Obj(play, "GUIObjectCam").camera;
		Assert.Equal("Main Camera", gui.transform.parent.name);
		Assert.Equal(1 << 16, (int)gui.cullingMask);
		Assert.Equal(2f, (float)gui.depth);
	}

	// Wings then off the ground within 1 s: wings out with their sound, wind and the music's flight layer
	// fade in, the fall is held at maxFallSpeed; landing folds the wings and fades both out.
	[Fact]
	public void WingsThenJumpFliesUntilLanding()
	{
		Play play = Play.Run("seed 1\nlevel Drive\nwait 2.5\nsend CarWithCharacter activateWings\nshake\nframes 10");
		Assert.True(Obj(play, "Wings").animation.IsPlaying("carwingsOut"));
		Assert.Equal("wingsOut", Audio(play, "Settings").clip.name);
		Assert.Equal("flightMusic", Audio(play, "asExtra").clip.name);
		Assert.InRange((float)Audio(play, "asExtra").volume, 0.05f, 0.15f);
		play.Then("wait 3");
		Assert.True(Obj(play, "Wings").animation.IsPlaying("carwingsFly"));
		Assert.Equal(-0.7f, (float)Velocity(play).y, 3);
		Assert.Equal(0.2f, (float)Audio(play, "asExtra").volume);
		Assert.Equal(0.9f, (float)Audio(play, "Wind").volume);
		play.Then("wait 22");
		Assert.False(Get(play, "TBFlightControl", "hasWings", Car));
		Assert.Equal(0f, (float)Audio(play, "asExtra").volume);
		Assert.False(Audio(play, "Wind").isPlaying);
		Assert.DoesNotContain("Exception", play.Output);
	}

	// Wings that do not leave the ground within 1 s lapse; edit mode stops a flight at once.
	[Fact]
	public void WingsLapseOnGroundAndEditModeStopsFlight()
	{
		Play play = Play.Run("seed 1\nlevel Editor\nwait 1\nsend CarWithCharacter activateWings\nwait 1.2\nshake\nframes 10");
		Assert.InRange((float)Velocity(play).y, 10f, 20f);
		Assert.False(Get(play, "TBFlightControl", "hasWings", Car));
		Assert.False(Get(play, "TBFlightControl", "wingsAreOut", Car));
		play.Then("send CarWithCharacter activateWings\nframes 2");
		Assert.True(Get(play, "TBFlightControl", "wingsAreOut", Car));
		play.Then("tap DriveEditToggleButton");
		Assert.False(Get(play, "TBFlightControl", "wingsAreOut", Car));
		Assert.Equal("wingsIn", Audio(play, "Settings").clip.name);
	}

	// The menu's player sampled mid-clip: intro loops in intro mode, then the main theme every 5th clip (the intro
	// instead every 4th time), the forced follow-ups, random loops without repeats, the pool refilled without the last.
	[Fact]
	public void MusicSequenceFollowsThemeIntervalsAndForcedFollowUps()
	{
		Play play = Play.Run("seed 1\nlevel Menu\nwait 5");
		List<string> clips = new List<string>();
		for (int i = 0; i < 22; i++)
		{
			if (i > 0) play.Then(i == 2 ? "send MusicEngine8Bars setIntroMode false\nwait 9.6" : "wait 9.6");
			clips.Add(Current(play).clip.name);
		}
		Assert.Equal(new[] { 0, 1, 17 }, Enumerable.Range(0, 22).Where(i => clips[i] == "introLoop"));
		Assert.Equal(new[] { 2, 7, 12, 18 }, Enumerable.Range(0, 22).Where(i => clips[i] == "mainTheme"));
		Dictionary<string, string> forced = new Dictionary<string, string> { { "loop_06", "loop7" }, { "loop_10", "loop11" }, { "loop_13", "loop14" }, { "loop_12", "loop4" } };
		int followed = 0;
		for (int i = 0; i < 21; i++)
			if (forced.ContainsKey(clips[i]) && !clips[i + 1].EndsWith("Loop") && !clips[i + 1].EndsWith("Theme"))
			{
				Assert.Equal(forced[clips[i]], clips[i + 1]);
				followed++;
			}
		Assert.Equal(4, followed);
		List<string> random = clips.Where(c => c.StartsWith("loop_")).ToList();
		Assert.Equal(11, random.Count);
		Assert.Equal(10, random.Take(10).Distinct().Count());
		Assert.NotEqual(random[9], random[10]);
		Assert.Equal(8, ((IList)Get(play, "MusicPlayer8bars", "availableLoops", "MusicEngine8Bars")).Count);
		// In a clip's last second the next one waits on the other source while this one plays to its end.
		play.Then("wait 6.2");
		dynamic previous = Audio(play, Current(play) == Audio(play, "as1") ? "as2" : "as1");
		Assert.True(previous.isPlaying && previous.time > 9f && previous.clip.name == clips[21]);
		Assert.NotEqual(clips[21], Current(play).clip.name);
	}

	// Edit mode sweeps both low-pass filters down to 1000 Hz within 0.5 s; leaving it sweeps them back and off.
	[Fact]
	public void EditModeSweepsLowPassFiltersDownAndBack()
	{
		Play play = Play.Run("seed 1\nlevel Editor\nwait 1.5\ntap DriveEditToggleButton\nframes 10");
		Assert.InRange((float)Get(play, "UnityEngine.AudioLowPassFilter", "cutoffFrequency", "as1"), 2000f, 21000f);
		play.Then("wait 0.5");
		Assert.Equal(1000f, Get(play, "UnityEngine.AudioLowPassFilter", "cutoffFrequency", "as2"));
		Assert.True(Get(play, "UnityEngine.AudioLowPassFilter", "enabled", "as1"));
		play.Then("wait 1\nkey Escape\nwait 1");
		foreach (string source in new[] { "as1", "as2" })
		{
			Assert.Equal(22000f, Get(play, "UnityEngine.AudioLowPassFilter", "cutoffFrequency", source));
			Assert.False(Get(play, "UnityEngine.AudioLowPassFilter", "enabled", source));
		}
	}

	// music_enabled 0 in the phone's settings before the start keeps the music off; set while away, it stops all of it.
	[Fact]
	public void MusicDisabledInPrefsStaysSilent()
	{
		Play play = Play.Run("seed 1\npref music_enabled 0\nlevel Menu\nwait 3");
		Assert.False(Get(play, "MusicPlayer8bars", "musicIsActive"));
		Assert.False(Audio(play, "as1").isPlaying);
		Assert.Null(Audio(play, "as1").clip);
		// Turned off while the flight layer plays, the layer stops with the loops.
		play = Play.Run("seed 1\nlevel Intro\nframes 2\nlevel Drive\nwait 2.5\nsend CarWithCharacter activateWings\nshake\nwait 1\npause\npref music_enabled 0\nresume");
		Assert.False(Audio(play, "asExtra").isPlaying || Audio(play, "as1").isPlaying || Audio(play, "as2").isPlaying);
	}

	// GoHomeButton while flying: the flight layer fades out, the white backdrop fades in, then the Menu loads.
	[Fact]
	public void GoHomeFadesToMenuAndStopsMusicLayers()
	{
		Play play = Play.Run("seed 1\nlevel Drive\nwait 2.5\nsend CarWithCharacter activateWings\nshake\nwait 1\ntap GoHomeButton\nframes 20");
		Assert.Equal("Leaving", Get(play, "TBGUIController", "displayState", "GUICamera").ToString());
		Assert.InRange((float)Get(play, "TBGUIController", "backdropMatAlpha", "GUICamera"), 0.1f, 0.9f);
		Assert.InRange((float)Audio(play, "asExtra").volume, 0.05f, 0.19f);
		play.Then("wait 1.5");
		Assert.Equal(1, Get(play, "UnityEngine.Application", "loadedLevel"));
		Assert.False(Audio(play, "asExtra").isPlaying);
		Assert.Equal(0f, (float)Audio(play, "asExtra").volume);
		Assert.DoesNotContain("Exception", play.Output);
	}

	// Escape while driving hides the driving buttons and goes home the same way.
	[Fact]
	public void EscapeWhileDrivingHidesButtonsAndGoesHome()
	{
		Play play = Play.Run("seed 1\nlevel Drive\nwait 1\nkey Escape");
		Assert.Null(Find(play, "GoHomeButton"));
		Assert.Null(Find(play, "RestoreButton"));
		Assert.Equal("Leaving", Get(play, "TBGUIController", "displayState", "GUICamera").ToString());
		play.Then("wait 0.5");
		Assert.Equal(1, Get(play, "UnityEngine.Application", "loadedLevel"));
	}
}
