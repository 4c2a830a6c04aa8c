// Stand-in for the maker's SDK: each call logs a line; nothing is shown. The host opens and closes its parental
// gate and its web view, as the player's taps on the SDK's own buttons would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelvelixGrowTool
{
	public static class Facade
	{
		public static event Action OnWebViewWillAppear;
		public static event Action OnWebViewDidDisappear;

		public static void OpenWebView() { if (OnWebViewWillAppear != null) OnWebViewWillAppear(); }
		public static void CloseWebView() { if (OnWebViewDidDisappear != null) OnWebViewDidDisappear(); }

		public static void OnApplicationStart() { Debug.Log("Facade.OnApplicationStart()"); }
		public static void PlayIntroMovie(string name) { Debug.Log("Facade.PlayIntroMovie(" + name + ")"); }
		public static void TrackEvent(string name, Dictionary<string, object> parameters, bool flag)
		{
			Debug.Log("Facade.TrackEvent(" + name + ", {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}, " + flag + ")");
		}
		public static void ShowGUI(bool a, bool b) { Debug.Log("Facade.ShowGUI(" + a + ", " + b + ")"); }
		public static void HideGUI(bool a) { Debug.Log("Facade.HideGUI(" + a + ")"); }
	}

	public static class AndroidSettings
	{
		public class ToggleSetting
		{
			internal string key;
			internal bool defaultOn;
			public ToggleSetting(string key, bool defaultOn) { this.key = key; this.defaultOn = defaultOn; }
		}

		public static void RegisterSetting(ToggleSetting setting)
		{
			Debug.Log("AndroidSettings.RegisterSetting(" + setting.key + ", " + setting.defaultOn + ")");
			if (!PlayerPrefs.HasKey(setting.key)) PlayerPrefs.SetInt(setting.key, setting.defaultOn ? 1 : 0);
		}
	}

	public static class Promo { public const string PromoPrefsKey = "promo"; }
	public static class Parents { public const string ParentsPrefsKey = "parents"; }
	public static class ParentalLock { public static bool visible; }
}
