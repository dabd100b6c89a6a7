/*
 * The Start coroutine shows the running version on the attached label, then asks itch.io for the
 * latest Windows build and reveals the update button when that build is newer. It then polls
 * streamCheck and swaps the forums button for the livestream button when the reply is "1". The
 * public methods open external pages. OpenUpdateURL also quits the application half a second
 * later.
 */
using UnityEngine;
using System.Collections;
using TMPro;

namespace WhatTheBox
{
	public class CheckNewVersion : MonoBehaviour
	{
		public TextMeshProUGUI versionText;
		public GameObject updateButton;
		public GameObject forumsButton;
		public GameObject livestreamButton;
		public string updateurl = "https://www.game.example";
		public string streamCheck = "http://stream.example/StreamOnline.php?page=studiodev";


		IEnumerator Start()
		{
			versionText = GetComponent<TextMeshProUGUI>();
			string currentVersion = CxLauncher._gameVersion.Replace("cx", string.Empty);
			versionText.text = "Version " + currentVersion;
			// The update button starts hidden; it shows when the latest version is newer.
			updateButton.gameObject.SetActive(false);

			WWW itchWww = new WWW("https://itch.io/api/1/x/wharf/latest?target=studiodev/what-the-box&channel_name=win");
			yield return itchWww;

			int latest = 0;
			string latestItch = string.Empty;
			if (itchWww != null)
			{
				JSONObject js = new JSONObject(itchWww.text);
				if (js.HasField("latest"))
				{
					latestItch = js["latest"].str;
					// Versions compare as integers with the dots removed, so 1.3.0 becomes 130; a
					// failed parse leaves latest at 0.
					string latestString = js["latest"].str.Replace(".", string.Empty);
					int.TryParse(latestString, out latest);

				}
				itchWww.Dispose();
			}

			Debug.Log("Latest is " + latest);
			int current;
			int.TryParse(currentVersion.Replace(".", string.Empty), out current);
			updateButton.SetActive(latest > current);


			WWW twitchWww = new WWW(streamCheck);
			yield return twitchWww;

			if (twitchWww != null)
			{
				// Only an exact "1" reply counts as online; any other reply leaves both buttons as
				// they were.
				if (twitchWww.text == "1")
				{
					Debug.Log("Online");
					forumsButton.SetActive(false);
					livestreamButton.SetActive(true);
				}
				twitchWww.Dispose();
			}
		}

		public void OpenUpdateURL()
		{
			Application.OpenURL(updateurl);
			// delayedClose runs by name 0.5 seconds later and quits the application.
			Invoke("delayedClose", 0.5f);
		}

		void delayedClose()
		{
			Application.Quit();
		}

		public void OpenGreenlightURL()
		{
			Application.OpenURL("http://game.example/greenlight/");
		}

		public void OpenForumsURL()
		{
			// The event is logged to analytics before the page opens.
			Analytics.gua.sendEventHit("OpenWebsite","https://www.reddit.com/r/whatthebox/",null,-1);
			Application.OpenURL("https://www.reddit.com/r/whatthebox/");
		}

		public void OpenStreamURL()
		{
			Analytics.gua.sendEventHit("OpenWebsite","https://www.twitch.tv/studiodev/",null,-1);
			Application.OpenURL("https://www.twitch.tv/studiodev/");
		}

	}
}
