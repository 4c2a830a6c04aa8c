using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

public class EditingTests
{
	const string Car = "CarWithCharacter", Block = "ItemBlock(Clone)";
	const string Edit = "seed 1\nlevel Editor\nwait 1.5\ntap DriveEditToggleButton\nwait 1.5\n";
	// Take the first shelf item (ItemBlock) by moving up, carry it to (400, 450).
	const string Take = "down 132 100\nmove 132 180\nmove 132 260\nframes 3\nmove 400 450\nframes 3\n";

	static dynamic Get(Play p, string type, string member, string obj = null) { return p.Get(type, member, obj); }
	static dynamic Obj(Play p, string name) { return p.Get("UnityEngine.Transform", "gameObject", name); }
	static dynamic Pos(Play p, string name) { return Obj(p, name).transform.position; }
	static dynamic Screen(Play p, dynamic world) { return Obj(p, "Main Camera").camera.WorldToScreenPoint(world); }
	static object Find(Play p, string name) { return p.Type("UnityEngine.GameObject").GetMethod("Find").Invoke(null, new object[] { name }); }
	static dynamic Item(Play p, int i) { return ((Array)p.Get("TBGUIScrollable", "items", "ShelfRoot")).GetValue(i); }
	static int Count(Play p, int i) { object o = Item(p, i); return (int)o.GetType().GetField("currentAmount", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }
	static int Placed(Play p) { return ((ICollection)Get(p, "TBEditor", "allItemConfigHolders", "Editor")).Count; }
	static bool Showing(Play p) { return Get(p, "TBGUIController", "menuShowing", "GUICamera"); }
	static object CamSettings(Play p, string which) { return p.Get("TBMainCamera", which + "CameraSettings", "Main Camera"); }

	// TBHoming: homes are set where objects stand when edit mode ends. Leaving edit mode wakes the living
	// objects (a dog from the shelf), entering it deactivates them.
	[Fact]
	public void EditModeLiftsCarAndGoBackSetsHomesSavesDropsCarAndWakesLivingObjects()
	{
		Play play = Play.Run(Edit);
		Assert.True(Get(play, "TBEditor", "isEditing"));
		Assert.Equal(40f, (float)Pos(play, Car).y);
		Assert.False(Get(play, "UnityEngine.Renderer", "enabled", "car_Frame"));
		// The seesaw's joint comes back from its saved Y limit.
		Assert.Equal(30f, (float)Obj(play, "Seesaw").GetComponent("ConfigurableJoint").angularZLimit.limit);
		Assert.Same(CamSettings(play, "editor"), CamSettings(play, "current"));
		Assert.True(Showing(play));
		play.Then(Take + "up 400 450\nwait 1\ntap GoBackButton\nwait 3");
		Assert.False(Get(play, "TBEditor", "isEditing"));
		Assert.Equal(Pos(play, Block).ToString(), Get(play, "TBHoming", "homePosition", Block).ToString());
		Assert.InRange((float)Pos(play, Car).y, 0f, 30f);
		Assert.True(Get(play, "UnityEngine.Renderer", "enabled", "car_Frame"));
		Assert.Same(CamSettings(play, "normal"), CamSettings(play, "current"));
		play = Play.Run(Edit + "down 932 100\nwait 0.5\nmove 700 400\nup 700 400\nwait 1\ntap GoBackButton\nwait 3");
		Assert.True(Get(play, "TBDog", "bActive", "ItemDog(Clone)"));
		play.Then("tap DriveEditToggleButton\nwait 1.5");
		Assert.False(Get(play, "TBDog", "bActive", "ItemDog(Clone)"));
	}

	// One item per config, 400 px apart; the toggle button hides and shows the shelf with its sounds. The
	// hidden shelf lies off screen: a hold where the block icon was takes nothing; shown again, it takes one.
	[Fact]
	public void ShelfHoldsOneItemPerConfigAndToggleHidesAndShowsIt()
	{
		Play play = Play.Run(Edit + "dump");
		string[] names = { "ItemBlock", "ItemWall", "ItemDog", "ItemTrigger" }, x = { "-3.8", "0.2", "4.2", "8.2" };
		for (int i = 0; i < 4; i++)
		{
			Assert.Equal(names[i], (string)Item(play, i).myConfig.prefabName[0]);
			Assert.Contains("ItemsBase/tmpShelfItem(Clone) at (" + x[i] + ", -1002.84, 12) screen (" + (132 + i * 400) + ", 100,", play.Output);
		}
		const string Hold = "down 132 100\nwait 0.5\nup 132 100\nframes 2";
		play.Then("tap ShelfToggleButton\nwait 1.2\n" + Hold);
		Assert.False(Showing(play));
		Assert.Equal(4, Count(play, 0));
		Assert.Equal("shelfDown", Obj(play, "Editor").audio.clip.name);
		play.Then("tap ShelfToggleButton\nwait 1.2");
		Assert.True(Showing(play));
		Assert.Equal("shelfUp", Obj(play, "Editor").audio.clip.name);
		play.Then(Hold);
		Assert.Equal(3, Count(play, 0));
	}

	// Counts by the device level the intro's settings pick: High 100%, Medium 75%, else 33%, rounded up.
	[Theory]
	[InlineData("PC 600 101", 4, 2)]
	[InlineData("PC 600 100", 3, 2)]
	[InlineData("PC 250 49", 2, 1)]
	public void ShelfCountsFollowDeviceLevel(string device, int blocks, int dogs)
	{
		Play play = Play.Run("device " + device + "\nlevel Intro\nframes 2\nlevel Editor\nframes 2");
		Assert.Equal(blocks, Count(play, 0));
		Assert.Equal(dogs, Count(play, 2));
	}

	// A fling keeps moving after release, then stops; limits -3.8 - 4 × 3 + 10.24 - 0.8 × 2.35 and the start.
	[Fact]
	public void ShelfFlingKeepsMomentumAndStaysWithinLimits()
	{
		Play play = Play.Run(Edit + "down 700 100\nmove 660 100\nmove 620 100\nmove 580 100\nup 580 100");
		float released = Pos(play, "ItemsBase").x;
		play.Then("wait 1");
		Assert.InRange((float)Pos(play, "ItemsBase").x, released - 0.5f, released - 0.05f);
		Assert.Equal(0f, Get(play, "TBGUIScrollable", "myVelocity", "ShelfRoot"));
		play.Then("down 900 100\nmove 500 100\nmove 100 100\nup 100 100\nwait 1");
		Assert.Equal(-7.44f, (float)Pos(play, "ItemsBase").x, 3);
		play.Then("down 300 100\nmove 900 100\nup 900 100\nwait 1");
		Assert.Equal(-3.8f, (float)Pos(play, "ItemsBase").x, 3);
	}

	// Moving up from an item takes one; the new block follows the finger to (400, 450).
	[Fact]
	public void TakingFromShelfPutsItemUnderFingerAndCountsDown()
	{
		Play play = Play.Run(Edit + Take);
		Assert.Equal(3, Count(play, 0));
		dynamic s = Screen(play, Pos(play, Block));
		Assert.Equal(400f, (float)s.x, 0);
		Assert.Equal(450f, (float)s.y, 0);
	}

	// 90 px up takes at 600 px height (100 × 600 / 768), not at 768; a 0.33 s hold takes, at 0 nothing comes;
	// a short sideways move scrolls instead.
	[Fact]
	public void TakeByScaledMoveUpOrHoldElseScroll()
	{
		Play play = Play.Run("screen 1024 600 132\n" + Edit + "down 103 78\nmove 103 128\nmove 103 168\nframes 2");
		Assert.Equal(3, Count(play, 0));
		play = Play.Run(Edit + "down 132 100\nmove 132 150\nmove 132 190\nwait 0.5\nup 132 190");
		Assert.Equal(4, Count(play, 0));
		play.Then("down 932 100\nwait 0.5\nmove 700 400\nup 700 400\nwait 0.5\ndown 932 100\nwait 0.5\nmove 600 450\nup 600 450\nwait 0.5");
		Assert.Equal(0, Count(play, 2));
		play.Then("down 932 100\nwait 0.5\nup 932 100\nframes 2");
		Assert.Equal(2, Placed(play));
		play.Then("down 532 100\nmove 515 100\nmove 500 100\nwait 0.5\nup 500 100");
		Assert.Equal(4, Count(play, 1));
		Assert.Equal(-4.12f, (float)Pos(play, "ItemsBase").x, 3);
	}

	// Drag (held above the shelf), twist, drop; pan; pinch within its limits.
	[Fact]
	public void DragTwistDropPanAndPinch()
	{
		Play play = Play.Run(Edit + Take + "up 400 450\nwait 1\ndown 454 355\nwait 0.2\nmove 550 330\nframes 3\nmove 650 20\nframes 3");
		Assert.Equal(133.3f, (float)Screen(play, Pos(play, Block)).y, 0); // 1.333 × the shelf's 100 px
		play.Then("move 650 300\nframes 3\ntouch2 650 300 750 300\ntouch2 650 300 740 340\ntouch2 650 300 720 380");
		// Twisted 48.8 degrees, times twistMultiplier 2, from 180.
		Assert.Equal(82.4f, (float)Obj(play, Block).transform.eulerAngles.y, 1);
		play.Then("lift2\nwait 1");
		Assert.Equal(0f, (float)Pos(play, Block).y, 2);
		play.Then("down 200 600\nmove 250 600\nmove 350 600\nmove 450 600\nup 450 600\nframes 5");
		Assert.InRange((float)Pos(play, "Main Camera").x, -20f, -10f);
		play.Then("touch2 400 400 600 400\ntouch2 350 400 650 400\ntouch2 200 400 800 400\nlift2\nframes 5");
		Assert.Equal(0.5f, Get(play, "TBMainCamera", "pinchLevel", "Main Camera"));
		play.Then("touch2 100 400 900 400\ntouch2 300 400 700 400\ntouch2 490 400 510 400\nlift2\nframes 5");
		Assert.Equal(1f, Get(play, "TBMainCamera", "pinchLevel", "Main Camera"));
		// A hold 13 units off Crate1 (the drag sphere reaches 15 × pinch level 0.7) grabs nothing.
		play = Play.Run(Edit + "down 900 690\nwait 0.5\nmove 500 400\nframes 5");
		Assert.Equal("(30.0, 0.0, 30.0)", Pos(play, "Crate1").ToString());
	}

	// A tap in delete mode destroys an object, its shelf item gets one back; a second bomb tap stops the
	// countdown, a third lets it run: all go, the shelf opens.
	[Fact]
	public void DeleteTapAndBomb()
	{
		Play play = Play.Run(Edit + Take + "up 400 450\nwait 0.5\n" + Take.Replace("400 450", "700 450") + "up 700 450\nwait 1\ntap DeleteButton\nwait 1.2");
		Assert.True(Get(play, "TBEditor", "deleteMode"));
		Assert.False(Showing(play));
		Assert.NotNull(Obj(play, Block).GetComponent("TrashcanShake"));
		Assert.Equal(2, Count(play, 0));
		// Pressed on one block and released over the other, neither goes; the next tap still deletes.
		play.Then("down 454 355\nframes 3\nmove 845 355\nup 845 355\nwait 0.5");
		Assert.Equal(2, Count(play, 0));
		play.Then("tap 454 355\nwait 0.5");
		Assert.Equal(3, Count(play, 0));
		Assert.StartsWith("delete", (string)Obj(play, "Editor").audio.clip.name);
		Assert.NotNull(Find(play, "DestroyParticle(Clone)"));
		play.Then("tap BombButton\nwait 1\ntap BombButton\nwait 3");
		Assert.False(Get(play, "TBGUIController", "bDeleteCountDown", "GUICamera"));
		Assert.Equal(1, Placed(play));
		play.Then("tap BombButton\nwait 4");
		Assert.Equal(0, Placed(play));
		Assert.Equal(4, Count(play, 0));
		Assert.False(Get(play, "TBEditor", "deleteMode"));
		Assert.True(Showing(play));
		Assert.DoesNotContain("Exception", play.Output);
	}

	// Homing runs 0.65 s; the fallen ball, out of view and within 10 of home, is put home (y 8) at once;
	// the flight stops; the clean-up sound plays. In view (the test puts it before the car) it eases home.
	[Fact]
	public void RestoreBringsHomingObjectsHome()
	{
		Play play = Play.Run("seed 1\nlevel Drive\nwait 2\nsend CarWithCharacter activateWings\nshake\nframes 20\ntap RestoreButton\nwait 0.3");
		Assert.Equal(8f, (float)Pos(play, "Ball").y);
		Assert.False(Get(play, "TBFlightControl", "wingsAreOut", Car));
		Assert.Equal("cleanUp", Obj(play, "Editor").audio.clip.name);
		play.Then("wait 0.3");
		Assert.True(Get(play, "TBHoming", "IsAnimating"));
		play.Then("wait 0.05");
		Assert.False(Get(play, "TBHoming", "IsAnimating"));
		play = Play.Run("seed 1\nlevel Drive\nwait 1");
		play.Place("Ball", 0, 0, 8);
		play.Then("wait 0.5\ntap RestoreButton\nwait 0.3");
		Assert.InRange((float)Pos(play, "Ball").x, 1f, 34f);
		play.Then("wait 0.4");
		Assert.Equal("(35.0, 8.0, -30.0)", Pos(play, "Ball").ToString());
	}

	// Leaving edit mode saves prefab name, home, car pose at entry; the next start rebuilds the block
	// there, off the shelf, and puts the car at the saved x/z, y 50.
	[Fact]
	public void LeavingEditModeSavesAndNextStartLoads()
	{
		Play play = Play.Run("seed 1\nlevel Editor\nwait 1\ndown 900 500\nwait 1\nup 900 500\nwait 1");
		Assert.True(play.Has("savedWorld.xml'. No big deal!"));
		dynamic car = Pos(play, Car);
		play.Then("tap DriveEditToggleButton\nwait 1.5\n" + Take + "up 400 450\nwait 1\ntap GoBackButton\nwait 0.5");
		dynamic home = Get(play, "TBHoming", "homePosition", Block);
		XElement xml = XElement.Load(Path.Combine(play.DataDir, "savedWorld.xml"));
		XElement item = xml.Element("ItemConfigs").Element("ItemConfig");
		Assert.Equal("ItemBlock", item.Element("PrefabName").Element("string").Value);
		Assert.Equal((float)home.x, (float)item.Element("Position").Element("x"));
		Assert.Equal((float)car.x, (float)xml.Element("CarPosition").Element("x"), 2);
		Assert.Equal((float)car.z, (float)xml.Element("CarPosition").Element("z"), 2);
		Play next = Play.Run("level Editor\nframes 3", play.DataDir);
		Assert.Equal(3, Count(next, 0));
		Assert.Equal(home.ToString(), ((dynamic)Get(next, "TBEditor", "allItemConfigHolders", "Editor"))[0].homing.transform.position.ToString());
		Assert.Equal(string.Format("({0:0.0}, 50.0, {1:0.0})", car.x, car.z), Pos(next, Car).ToString());
	}

	// Each prefab is made 1000 up, destroyed 0.05 s later; then the editor's lists are refreshed.
	[Fact]
	public void PreloadMakesAndDestroysPrefabsThenRefreshesLists()
	{
		Play play = Play.Run("seed 1\nlevel Editor\nframes 1");
		Assert.Equal(1000f, (float)Pos(play, Block).y);
		Assert.Null(Find(play, "ItemWall(Clone)"));
		play.Then("frames 3");
		Assert.Null(Find(play, Block));
		Assert.Equal(1000f, (float)Pos(play, "ItemWall(Clone)").y);
		play.Then("wait 0.5");
		Assert.Null(Find(play, "ItemTrigger(Clone)"));
		Assert.Equal(4, ((Array)Get(play, "TBEditor", "draggableObjects", "Editor")).Length);
	}

	// Homing spreads to child bodies, lightens them for extra gravity (High); items kinematic at once in
	// Drive; the box stack falls as one body, in one box around its boxes, until it hits the ground.
	[Fact]
	public void PhysicsHelpersInDriveLevel()
	{
		Play play = Play.Run("seed 1\nlevel Drive\nframes 1");
		Assert.NotNull(Obj(play, "Top").GetComponent("TBHoming"));
		Assert.Equal(1f, (float)Obj(play, "Crate1").rigidbody.mass);
		Assert.True(Obj(play, "Ball").GetComponent("TBHoming").IsInvoking("ExtraPhysics"));
		Assert.True(Obj(play, "Crate1").rigidbody.isKinematic && Obj(play, "StackBox0").rigidbody.isKinematic);
		Assert.False(Obj(play, "BoxStack").rigidbody.isKinematic);
		Assert.Equal("(3.0, 1.0, 1.0)", Obj(play, "BoxStack").collider.size.ToString());
		play.Then("wait 1");
		Assert.True(play.Has("collision! Ground"));
		Assert.False(Obj(play, "StackBox0").rigidbody.isKinematic);
		Assert.Null(Obj(play, "BoxStack").rigidbody);
	}
}
