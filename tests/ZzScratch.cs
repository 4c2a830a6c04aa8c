using System;
using System.Reflection;
using Xunit;
using Xunit.Abstractions;

public class ZzScratch
{
	readonly ITestOutputHelper o;
	public ZzScratch(ITestOutputHelper o) { this.o = o; }
	static dynamic Get(Play p, string type, string member, string obj = null) { return p.Get(type, member, obj); }
	static dynamic Obj(Play p, string name) { return p.Get("UnityEngine.Transform", "gameObject", name); }
	static object Find(Play p, string name) { return p.Type("UnityEngine.GameObject").GetMethod("Find").Invoke(null, new object[] { name }); }
	static object F(object x, string n) { for (Type t = x.GetType(); t != null; t = t.BaseType) { FieldInfo f = t.GetField(n, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance); if (f != null) return f.GetValue(x); } return null; }
	static object Item(Play p, int i) { return ((Array)p.Get("TBGUIScrollable", "items", "ShelfRoot")).GetValue(i); }
	string Counts(Play p) { string s = ""; for (int i = 0; i < 4; i++) s += F(Item(p, i), "currentAmount") + "/" + F(Item(p, i), "maxAmount") + " "; return s; }
	const string Edit = "seed 1\nlevel Editor\nwait 1.5\ntap DriveEditToggleButton\nwait 1.5\n";

	void Log(Play p){ foreach (string l in p.Output.Split('\n')) if (l.StartsWith("[") && !l.Contains("TBcap")) o.WriteLine(l); }
	[Fact]
	public void Probe()
	{
		const string Take = "down 132 100\nmove 132 180\nmove 132 260\nframes 3\nmove 400 450\nframes 3\n";
		Play p = Play.Run(Edit + Take + "up 400 450\nwait 1");
		dynamic cam = Obj(p, "Main Camera");
		dynamic b = Obj(p, "ItemBlock(Clone)").transform;
		o.WriteLine("placed " + b.position + " rot " + b.eulerAngles + " home " + Get(p,"TBHoming","homePosition","ItemBlock(Clone)") + " pinch " + Get(p,"TBMainCamera","pinchLevel","Main Camera"));
		p.Then("down 454 355\nwait 0.2\nmove 550 330\nframes 3\nmove 650 20\nframes 3");
		o.WriteLine("dragged low " + b.position + " screen " + cam.camera.WorldToScreenPoint(b.position) + " offset " + Get(p,"TBGUIController","shelfDragLimitOffset","GUICamera"));
		p.Then("move 650 300\nframes 3");
		o.WriteLine("dragged " + b.position + " screen " + cam.camera.WorldToScreenPoint(b.position));
		p.Then("touch2 650 300 750 300\ntouch2 650 300 740 340\ntouch2 650 300 720 380");
		o.WriteLine("twist " + b.eulerAngles + " pos " + b.position);
		p.Then("lift2\nwait 1");
		o.WriteLine("dropped " + b.position + " rot " + b.eulerAngles + " cam " + cam.transform.position);
		p.Then("down 200 600\nmove 250 600\nmove 350 600\nmove 450 600\nup 450 600\nframes 5");
		o.WriteLine("pan cam " + cam.transform.position + " block " + b.position);
		p.Then("touch2 400 400 600 400\ntouch2 350 400 650 400\ntouch2 300 400 700 400\ntouch2 200 400 800 400\nlift2\nframes 5");
		o.WriteLine("pinch " + Get(p,"TBMainCamera","pinchLevel","Main Camera") + " cam " + cam.transform.position);
		p.Then("touch2 100 400 900 400\ntouch2 300 400 700 400\ntouch2 400 400 600 400\ntouch2 450 400 550 400\ntouch2 490 400 510 400\nlift2\nframes 5");
		o.WriteLine("pinch in " + Get(p,"TBMainCamera","pinchLevel","Main Camera") + " cam " + cam.transform.position);
		Log(p);
	}
}
