/*
 * Checks device-level detection, pause and resume handling, frame capture, button behaviour and
 * placement by running input scripts through Play. Several tests start a second Play on the first
 * one's DataDir, so PlayerPrefs.txt, savedWorld.xml and the capture folder left by one run are
 * what the next start sees. Section cuts one object's block out of the latest dump for text
 * checks, and Prop reads a public field or property by reflection.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class SettingsAndToolsTests
{
	/// <summary>
	/// Two intro frames register the settings and set the device level before Editor loads; callers
	/// add their own waits.
	/// </summary>
	const string IntroThenEditor = "seed 1\nlevel Intro\nframes 2\nlevel Editor\n";

	/// <summary>
	/// Read statically and compared as text, such as High or Crap.
	/// </summary>
	static string DeviceLevel(Play play) { return play.Get("TBSystemSettings", "DeviceLevel").ToString(); }
	/// <summary>
	/// A public field is tried first, then a public property; a field holding null also falls
	/// through to the property lookup.
	/// </summary>
	static object Prop(object o, string name) { Type t = o.GetType(); return t.GetField(name)?.GetValue(o) ?? t.GetProperty(name).GetValue(o); }
	// The last dump's lines for one object: its path line and its components.
	static string Section(Play play, string path)
	{
		string o = play.Output;
		// LastIndexOf picks the most recent dump, and the +1 steps past the newline so the section
		// starts at the path; a path absent from the output gives i 0.
		int i = o.LastIndexOf("\n" + path + " at ") + 1, end = i;
		// Each pass moves end to the start of the next line and goes on while that line begins
		// with a space, so the section is the path line plus its indented component lines, ending
		// before the next object's path.
		while ((end = o.IndexOf('\n', end) + 1) < o.Length && o[end] == ' ') { }
		return o.Substring(i, end - i);
	}

	[Theory]
	[InlineData("samsung GT-I8190 4096 1024", "Medium")]
	[InlineData("PC 600 101", "High")]
	[InlineData("PC 600 100", "Medium")]
	[InlineData("PC 250 50", "Low")]
	[InlineData("PC 250 49", "Crap")]
	public void DeviceLevelFromModelTableElseMemoryBins(string device, string level)
	{
		Assert.Equal(level, DeviceLevel(Play.Run("device " + device + "\nlevel Intro\nframes 1")));
	}

	[Fact]
	public void SlowFramesLowerTheDeviceLevelOnceAAIsDecidedAndShelfCountsFollow()
	{
		// The first visit past the menu counts once a session; the second session no longer tests AA.
		Play first = Play.Run(IntroThenEditor + "frames 2\nlevel Drive\nframes 1");
		// The first session writes AAconsiderationLevel=3, which the second run reads through the
		// shared DataDir.
		Assert.Contains("AAconsiderationLevel=3", File.ReadAllLines(Path.Combine(first.DataDir, "PlayerPrefs.txt")));
		Play second = Play.Run(IntroThenEditor + "wait 1.5", first.DataDir);
		Assert.Equal(4, second.Get("TBShelfItem", "maxAmount", "tmpShelfItem(Clone)"));
		// Capturing at 10 frames a second makes each frame 0.1 s.
		second.Then("key C\nframes 40");
		// Forty frames of 0.1 s drop the level from High to Medium, and maxAmount follows from 4
		// to 3.
		Assert.Equal("Medium", DeviceLevel(second));
		Assert.Equal(3, second.Get("TBShelfItem", "maxAmount", "tmpShelfItem(Clone)"));
		Assert.DoesNotContain("Exception", second.Output);
		// A new start on the same DataDir still reports Medium, so the lowered level was stored.
		Assert.Equal("Medium", DeviceLevel(Play.Run("level Intro\nframes 1", first.DataDir)));
	}

	[Fact]
	public void PauseInEditorSavesTheWorldAndResumeRunsTheSettingCallbacks()
	{
		Play play = Play.Run(IntroThenEditor + "wait 1.5");
		Assert.True(play.Has("savedWorld.xml'. No big deal!"));
		// The log line and the empty allItemConfigHolders show the editor started without a saved
		// world.
		Assert.Empty((System.Collections.IList)play.Get("TBEditor", "allItemConfigHolders", "Editor"));
		// The touch moves up from the first shelf item, carries a block to (400, 450) and drops
		// it; pause then writes the world.
		play.Then("tap DriveEditToggleButton\nwait 1.5\ndown 132 100\nmove 132 260\nframes 3\nmove 400 450\nframes 3\nup 400 450\nframes 2\npause");
		Assert.Contains("<string>ItemBlock</string>", File.ReadAllText(Path.Combine(play.DataDir, "savedWorld.xml")));
		// The player turns the music off in the device's settings while the game is away.
		play.Then("pref music_enabled 0");
		// Changing the pref alone leaves musicIsActive true; only resume applies it.
		Assert.True((bool)play.Get("MusicPlayer8bars", "musicIsActive"));
		play.Then("resume");
		Assert.False((bool)play.Get("MusicPlayer8bars", "musicIsActive"));
		Assert.DoesNotContain("Exception", play.Output);
	}

	[Fact]
	public void PauseInDriveSavesNothingButSwitchesAAOnForAMediumDeviceAndQuits()
	{
		Play play = Play.Run("seed 1\ndevice PC 400 100\nlevel Intro\nframes 2\nlevel Drive\nframes 2\npause");
		// Unlike the Editor pause above, a pause in Drive writes no savedWorld.xml.
		Assert.False(File.Exists(Path.Combine(play.DataDir, "savedWorld.xml")));
		Assert.True(play.Has("Turning on AA."));
		Assert.Equal(4, play.Get("UnityEngine.QualitySettings", "antiAliasing"));
		Assert.True((bool)play.Get("UnityEngine.Host", "QuitRequested"));
	}

	// A failed AA test (slow frames in a playable level) outlasts the quit: the next start's pause in the menu
	// doesn't turn AA on for the Medium device.
	[Fact]
	public void QuitKeepsTheFailedAATest()
	{
		// Key C starts and stops the capture that makes the frames slow; GoHomeButton leads back
		// to the menu, where Escape quits.
		Play first = Play.Run("device PC 400 100\n" + IntroThenEditor + "wait 1.5\nkey C\nframes 40\nkey C\ntap GoHomeButton\nwait 3\nkey Escape\nframes 1");
		Assert.True((bool)first.Get("UnityEngine.Host", "QuitRequested"));
		// The second start reuses DataDir, so the failed test stored by the first decides that the
		// menu pause turns nothing on.
		Assert.False(Play.Run("level Intro\nframes 2\nlevel Menu\nframes 2\npause", first.DataDir).Has("Turning on AA."));
	}

	[Fact]
	public void ButtonActsOnlyWhenReleasedInside()
	{
		// The press lands on GoHomeButton at (70, 698) but is released at (500, 400), outside it.
		Play play = Play.Run("seed 1\nlevel Editor\nwait 1.5\ndown 70 698\nframes 2\nmove 500 400\nup 500 400\nframes 1\ndump");
		Assert.Contains("playing cancel", Section(play, "GUICamera/GoHomeButton"));
		Assert.Contains("clip - ", Section(play, "Editor"));
		play.Then("wait 1\ntap GoHomeButton\nframes 1\ndump");
		Assert.Contains("playing release", Section(play, "GUICamera/GoHomeButton"));
		Assert.Contains("clip buttonRelease playing True", Section(play, "Editor"));
		Assert.Equal(3, play.Get("UnityEngine.Application", "loadedLevel"));
		play.Then("wait 1");
		// The level is still 3 right after the release and becomes 1 a second later.
		Assert.Equal(1, play.Get("UnityEngine.Application", "loadedLevel"));
	}

	[Fact]
	public void ButtonsArePlacedFromTheirCornerByScreenHeightAndTheArrowByAspect()
	{
		Play play = Play.Run("screen 2048 1536 264\nlevel Editor\nframes 1\ndump\nscreen 1366 768 132\nlevel Editor\nframes 1\ndump");
		// Screen offsets from the corners scale with height: GoHomeButton sits 140 px in at 1536
		// high and 70 at 768, and RestoreButton at 2048 - 140 = 1908 and 1366 - 70 = 1296.
		foreach (string s in new[] { "GoHomeButton at (-4.42, -996.86, 12) screen (140, 1396.02", "RestoreButton at (4.42, -998.06, 12) screen (1908, 1156.01",
			"ShelfArrow at (4.6, -1005, 10)", "GoHomeButton at (-6.13, -996.86, 12) screen (70, 698.01", "RestoreButton at (6.13, -998.06, 12) screen (1296, 578.01",
			"ShelfArrow at (6.22, -1005, 10)" })
			Assert.Contains("GUICamera/" + s, play.Output);
	}

	[Fact]
	public void MenuButtonGrowsWhilePressedAndSpinsAway()
	{
		Play play = Play.Run("seed 1\nlevel Intro\nwait 1\ndown 512 384\nframes 12");
		object t = play.Get("TBMenuButton", "transform", "startButton");
		// Twelve frames of held press grow startButton to scale 1.1.
		Assert.Equal("(1.1, 1.1, 1.1)", Prop(t, "localScale").ToString());
		play.Then("up 512 384\nframes 6");
		Assert.NotEqual("(0.0, 0.0, 0.0)", Prop(t, "eulerAngles").ToString());
		play.Then("wait 0.5");
		Assert.False((bool)Prop(Prop(t, "gameObject"), "activeSelf"));
	}

	[Fact]
	public void FrameCaptureWritesOnePngAFrameBetweenTwoPressesOfC()
	{
		Play play = Play.Run("seed 1\nlevel Drive\nframes 1\nkey C\nframes 2\nkey C\nframes 3");
		string dir = Path.Combine(play.DataDir, "TBcap");
		Assert.True(play.Has("created " + dir + "\n"));
		Assert.Equal(new[] { "shot0.png", "shot1.png", "shot2.png" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
		Assert.Equal(0.02f, play.Get("UnityEngine.Time", "fixedDeltaTime"));
		// A later run finds TBcap already there and creates TBcap0 instead.
		Assert.True(Play.Run("level Drive\nframes 1", play.DataDir).Has("created " + dir + "0\n"));
	}

	[Fact]
	public void CollisionSoundIsSoftOrHardFromTheLevelsSettingsAndNoneWithout()
	{
		Play play = Play.Run("seed 1\nlevel Drive\nframes 1");
		// The lambda captures the variable play, so after the reassignment below it calls into the
		// Intro run.
		Func<bool, object> clip = hard => play.Type("MeldaToSettings").GetMethod("GetCollissionSound").Invoke(null, new object[] { hard });
		Assert.StartsWith("softHit", clip(false).ToString());
		Assert.StartsWith("hardHit", clip(true).ToString());
		play = Play.Run("level Intro\nframes 1");
		// The Intro level has no such settings, so no clip comes back.
		Assert.Null(clip(true));
	}

	[Fact]
	public void OnlyTheTopHomingObjectIsDraggableAndUprightSettledItemsTurnKinematic()
	{
		Play play = Play.Run("seed 1\nlevel Editor\nwait 1\ndump");
		Assert.Contains("TBDraggable", Section(play, "Objects/Seesaw"));
		Assert.DoesNotContain("TBDraggable", Section(play, "Objects/Seesaw/Top"));
		// Crate1 has settled upright by the first second, so it is kinematic.
		Assert.Contains("kinematic True", Section(play, "Objects/Crate1"));
	}
}
