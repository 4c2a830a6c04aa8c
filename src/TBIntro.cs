/*
 * Runs once at startup: registers three Android toggle settings, starts loading the Menu scene in
 * the background, plays an intro movie matched to the screen height, then destroys itself when
 * loading finishes. Until then OnGUI covers the screen with the white texture.
 */
using UnityEngine;
using System.Collections;
using TelvelixGrowTool;

public class  TBIntro : MonoBehaviour
	{
		IEnumerator Start()
		{
			Application.targetFrameRate = 60;
			string movieName = "Intro_Cars_320.mp4";

            AndroidSettings.RegisterSetting(new AndroidSettings.ToggleSetting("music_enabled", true));
            AndroidSettings.RegisterSetting(new AndroidSettings.ToggleSetting(Promo.PromoPrefsKey, true));
            AndroidSettings.RegisterSetting(new AndroidSettings.ToggleSetting(Parents.ParentsPrefsKey, true));

            yield return new WaitForSeconds(0.1f);

            AsyncOperation async = Application.LoadLevelAsync("Menu");

			// Heights above 700 get the 854 file and heights above 500 the 640 file; a 480-high
			// screen keeps the 320 default.
			if(Screen.height > 700)
			{
				movieName = "Intro_Cars_854.mp4";
			}
			else if(Screen.height > 500)
			{
				movieName = "Intro_Cars_640.mp4";
			}

            Facade.OnApplicationStart();
            Facade.PlayIntroMovie(movieName);

            yield return async;
			Destroy(gameObject);
		}
		
		public Texture2D white;
		void OnGUI()
		{
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), white);
		}
	}
