/*
 * Runs the game's start through scripted input with Play. Each test starts a fresh script at the
 * Intro level, reads state back through Play.Get and searches the log with Play.Has. The scripts
 * go from the start button through character and scene selection into a playable level, step back
 * with Escape or quit with it on the first screen, and check how a parental gate and a web view
 * hold or pause the menu. The waits in a script give each menu transition time to finish before
 * the next tap or assertion.
 */
using Xunit;

public class MenuTests
{
	[Fact]
	public void IntroRegistersSettingsPlaysMovieByHeightAndLoadsMenu()
	{
		// Dump writes each object with its components on indented lines, so a TBMenu component
		// line and no TBIntro one show that the menu level has replaced the intro within 0.5 s;
		// the 640 movie is the one expected for this 600 px high screen.
		Play play = Play.Run("screen 1024 600 132\nlevel Intro\nwait 0.5\ndump");
		Assert.True(play.Has("AndroidSettings.RegisterSetting(music_enabled, True)"));
		Assert.True(play.Has("AndroidSettings.RegisterSetting(parents, True)"));
		Assert.True(play.Has("Facade.PlayIntroMovie(Intro_Cars_640.mp4)"));
		Assert.True(play.Has("\n  TBMenu "));
		Assert.False(play.Has("\n  TBIntro"));
	}

	[Fact]
	public void MenuFlowFromStartButtonToDriveLevel()
	{
		// Tap takes an object name here (startButton, char2, worldSign) and screen coordinates
		// elsewhere, as in "tap 50 50" below.
		Play play = Play.Run("seed 1\nlevel Intro\nwait 1\ntap startButton\nwait 2.5\ntap char2\nwait 4.5\ntap worldSign\nwait 2");
		Assert.True(play.Has("Facade.TrackEvent(Scene Loaded, {sceneName=Drive, chosenPlayer=CarWithCharacter2}, True)"));
		// The Drive scene loads as level 2; the Editor scene loads as 3 in the next test.
		Assert.Equal(2, play.Get("UnityEngine.Application", "loadedLevel"));
		// Only the chosen car (the girl's) stays active; input and camera follow it.
		play.Then("wait 1\ndown 512 600\nwait 1");
		// GameObject.Find returns only active objects, so null means no active object keeps the
		// other car's name.
		Assert.Null(play.Type("UnityEngine.GameObject").GetMethod("Find").Invoke(null, new object[] { "CarWithCharacter" }));
		Assert.Equal("CarWithCharacter2", ((dynamic)play.Get("MeldaToSettings", "activeCar")).name);
		dynamic car = play.Get("UnityEngine.Transform", "gameObject", "CarWithCharacter2");
		Assert.Equal("CarWithCharacter2", ((dynamic)play.Get("TBMainCamera", "follow", "Main Camera")).name);
		Assert.True((float)car.rigidbody.velocity.magnitude > 3f);
		Assert.False(play.Has("Exception"));
	}

	[Fact]
	public void TapOnNothingKeepsSceneSelectionEscapeStepsBackAndEditorSignTakesTheBoy()
	{
		// The point (50, 50) hits no sign, so the menu stays in SceneSelection and no Scene Loaded
		// event is logged.
		Play play = Play.Run("seed 1\nlevel Intro\nwait 1\ntap startButton\nwait 2.5\ntap char2\nwait 4.5\ntap 50 50\nwait 0.5");
		Assert.Equal("SceneSelection", play.Get("TBMenu", "displayState", "Menu Camera").ToString());
		Assert.False(play.Has("Scene Loaded"));
		play.Then("key Escape\nwait 2");
		Assert.Equal("CharacterSelection", play.Get("TBMenu", "displayState", "Menu Camera").ToString());
		play.Then("tap char1\nwait 4.5\ntap editorSign\nwait 2");
		Assert.True(play.Has("Facade.TrackEvent(Scene Loaded, {sceneName=Editor, chosenPlayer=CarWithCharacter}, True)"));
		Assert.Equal(3, play.Get("UnityEngine.Application", "loadedLevel"));
		// The follow target's text begins with its name and a space, so this StartsWith rules out
		// CarWithCharacter2.
		Assert.StartsWith("CarWithCharacter (", play.Get("TBMainCamera", "follow", "Main Camera").ToString());
		Assert.False(play.Has("Exception"));
	}

	[Fact]
	public void EscapeAtTheStartQuitsAndTheRunStops()
	{
		Play play = Play.Run("seed 1\nlevel Intro\nwait 1\nkey Escape\nwait 1");
		// QuitRequested is read statically from UnityEngine.Host, with no object name.
		Assert.True((bool)play.Get("UnityEngine.Host", "QuitRequested"));
	}

	// While the SDK's parental gate is up the start button does nothing; while its web view covers
	// the game the pause is expected, so a device that would switch AA on and quit goes on.
	[Fact]
	public void ParentalGateHoldsTheStartButtonAndWebViewPauseIsExpected()
	{
		// With the gate on, the tap must leave the menu at PlayButton even after the 2.5 s a
		// transition takes.
		Play play = Play.Run("seed 1\ndevice PC 4096 1024\nlevel Intro\nwait 1\ngate on\ntap startButton\nwait 2.5");
		Assert.Equal("PlayButton", play.Get("TBMenu", "displayState", "Menu Camera").ToString());
		// The same tap goes through once the gate is off; webview open then pauses the game.
		play.Then("gate off\ntap startButton\nwait 2.5\nwebview open\nwait 0.5");
		Assert.Equal("CharacterSelection", play.Get("TBMenu", "displayState", "Menu Camera").ToString());
		Assert.True(play.Has("TBSystemSettings.FacadeOnOnWebViewWillAppear"));
		Assert.True(play.Has("Expected Application Pause"));
		Assert.False((bool)play.Get("UnityEngine.Host", "QuitRequested"));
		play.Then("webview close");
		Assert.True(play.Has("TBSystemSettings.FacadeOnOnWebViewDidDisappear"));
		// A device level stored by an earlier start (High) expects the web view's pause as well.
		play = Play.Run("pref forcedDeviceLevel 3\nlevel Intro\nwait 1\nlevel Menu\nwait 1\nwebview open\nwait 0.5");
		Assert.True(play.Has("Expected Application Pause"));
		Assert.False((bool)play.Get("UnityEngine.Host", "QuitRequested"));
	}
}
