using Xunit;

public class MenuTests
{
	[Fact]
	public void IntroRegistersSettingsPlaysMovieByHeightAndLoadsMenu()
	{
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
		Play play = Play.Run("seed 1\nlevel Intro\nwait 1\ntap startButton\nwait 2.5\ntap char2\nwait 4.5\ntap worldSign\nwait 2");
		Assert.True(play.Has("Facade.TrackEvent(Scene Loaded, {sceneName=Drive, chosenPlayer=CarWithCharacter2}, True)"));
		Assert.Equal(2, play.Get("UnityEngine.Application", "loadedLevel"));
		Assert.False(play.Has("Exception"));
	}
}
