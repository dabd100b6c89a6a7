/*
 * Runs the profile panel. It logs in to GameSparks with a Steam session ticket and shows the
 * login, logout and customize buttons and the level slider only in the matching authentication
 * state. It also rewrites the profile text with the Steam persona name and ExpManager's currency
 * counts. Start wires the buttons and schedules one automatic login attempt. Update then polls
 * GameSparks' authentication state every frame, refreshing account details every 10 seconds and
 * the text every half second. Logging out resets the GameSparks session, and Update shows the
 * change on the following frames.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using WhatTheBox;

public class ProfileUIHelper : MonoBehaviour
{
	public TMPro.TextMeshProUGUI ProfileText;
	public Button customizeButton;
	public Button loginButton;
	public Button logoutButton;
	public GameObject profileLoginLogoutUI;
	public GameObject profileCustomizeUI;
	public LevelSlider levelSlider;
	float lastUpdateProfileInfo;
	float lastUpdatedCurrencyInfo;
	// Use this for initialization
	void Start()
	{
		// Both timers are backdated by 5 and 10 seconds, at or beyond the intervals Update checks,
		// so the first refreshes do not wait.
		lastUpdateProfileInfo = Time.time - 5f;
		lastUpdatedCurrencyInfo = Time.time - 10f;
		loginButton.onClick.AddListener(SteamConnect);
		logoutButton.onClick.AddListener(LogOut);
		customizeButton.onClick.AddListener(GoToCustomizeUI);
		// Invoked by name after 3 seconds, so renaming AttemptSteamLogin silently stops the
		// automatic login.
		Invoke("AttemptSteamLogin", 3f);
	}

	void AttemptSteamLogin()
	{
		if (SteamManager.Initialized)
		{
			// Connects only when Steam reports a real user rather than the Nil ID.
			if (Steamworks.SteamUser.GetSteamID() != Steamworks.CSteamID.Nil)
				SteamConnect();
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (!SteamManager.Initialized)
			return;

		// Each control is toggled only when its active state disagrees with authentication, so
		// SetActive is not called every frame. The login button shows while signed out; the other
		// controls show while signed in.
		if (loginButton.gameObject.activeInHierarchy == GameSparks.Core.GS.Authenticated)
			loginButton.gameObject.SetActive(!GameSparks.Core.GS.Authenticated);

		if (logoutButton.gameObject.activeInHierarchy == !GameSparks.Core.GS.Authenticated)
			logoutButton.gameObject.SetActive(GameSparks.Core.GS.Authenticated);

		if (customizeButton.gameObject.activeInHierarchy == !GameSparks.Core.GS.Authenticated)
			customizeButton.gameObject.SetActive(GameSparks.Core.GS.Authenticated);

		if(levelSlider.gameObject.activeInHierarchy == !GameSparks.Core.GS.Authenticated)
		{
			levelSlider.gameObject.SetActive(GameSparks.Core.GS.Authenticated);
			// The slider is refreshed with the current experience each time it is shown again.
			levelSlider.UpdateSlider(ExpManager.currentExp);
		}
			
		// Account details are fetched from the server at most once per 10 seconds, and only while
		// authenticated.
		if(GameSparks.Core.GS.Authenticated && Get.IntervalElapsedSince(lastUpdatedCurrencyInfo, 10f))
		{
			lastUpdatedCurrencyInfo = Time.time;
			ExpManager.UpdateAccountDetails();
		}
		
		if( Get.IntervalElapsedSince(lastUpdateProfileInfo, 0.5f))
		{
			lastUpdateProfileInfo = Time.time;

			if(!GameSparks.Core.GS.Authenticated)
				ProfileText.text = "Not Authenticated";
			else
			{
				// Pushes experience to the slider only when it differs from what the slider last
				// showed.
				if(levelSlider.currentExpSlider != ExpManager.currentExp)
				{
					levelSlider.UpdateSlider(ExpManager.currentExp);
				}
				
				string currency = 
					"<sprite=4>: " + WhatTheBox.ExpManager.currency + "    " +
					"<sprite=3>: " + WhatTheBox.ExpManager.giftBox  + "    " +
					"<sprite=2>: " + WhatTheBox.ExpManager.goldenCutter;

                ProfileText.text = Get.Colored(Steamworks.SteamFriends.GetPersonaName(), Color.green) + Environment.NewLine + currency;
			}
		}
		
		
	}
	
	public void GoToLoginLogoutMenu()
	{
		profileLoginLogoutUI.gameObject.SetActive(true);
		profileCustomizeUI.gameObject.SetActive(false);
	}
	
	public void GoToCustomizeUI()
	{
		profileLoginLogoutUI.gameObject.SetActive(false);
		profileCustomizeUI.gameObject.SetActive(true);
	}
	
	public void LogOut()
	{
		GameSparks.Core.GS.Reset();
	}
	
	public void SteamConnect()
	{
		uint ticketLength;
		// Steam fills up to 1024 bytes; the array is then trimmed to the length Steam reports,
		// before being turned into a string for the request.
		byte[] ticket = new byte[1024];

		Steamworks.HAuthTicket auth = Steamworks.SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out ticketLength);
		System.Array.Resize(ref ticket, (int)ticketLength);

		SteamConnectRequest request = new SteamConnectRequest()
			.SetDoNotLinkToCurrentPlayer(false)
			.SetErrorOnSwitch(true)
			.SetSessionTicket(Get.ByteArrayToString(ticket))
			.SetSwitchIfPossible(true)
			.SetSyncDisplayName(true);

		if (request != null)
		{
			// The callback runs whether or not the response has errors; it logs the result and
			// refreshes account details either way.
			request.Send((response) =>
			{
				string AuthToken = response.AuthToken;
				string DisplayName = response.DisplayName;
				bool? NewPlayer = response.NewPlayer;
				GSData ScriptData = response.ScriptData;
				AuthenticationResponse._Player SwitchSummary = response.SwitchSummary;
				string UserId = response.UserId;
				UnityEngine.Debug.Log("SteamConnectRequest.HasErrors:" + response.HasErrors);
				UnityEngine.Debug.Log("SteamConnectRequest.UserId:" + response.UserId);
				UnityEngine.Debug.Log("user " + (UserId == null ? "null" : UserId) + " " + (DisplayName == null ? "null" : Get.Colored(DisplayName, Color.cyan)) + "  script data: " + (ScriptData == null ? "null" : ScriptData.JSON));
				ExpManager.UpdateAccountDetails();
			});
		}
		else
			UnityEngine.Debug.LogError(Get.Bold(Get.Colored("Whatever this is, it's null", Color.red)));
	}
}
