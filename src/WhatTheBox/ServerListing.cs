/*
 * Drives one row in the room browser. UpdateRoomInfo fills the row's labels from the room's custom
 * properties: name, player count, mode, match length, password lock and camping penalties. It also
 * records hasPassword, customized and version on the component. JoinRoom then hands the room name
 * to CxLauncher, asking for the password first when one is set. UpdateRoomInfo should run before
 * JoinRoom, since JoinRoom reads the customized flag it leaves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WhatTheBox
{
	public class ServerListing : MonoBehaviour
	{
		public Text roomName;
		public TMPro.TextMeshProUGUI roomOwner;
		public RoomInfo roomInfo;
		public Text roomMode;
		public Text roomPlayerAmount;
		public Text matchDurationAmount;
		public Image lockedRoomImage;
		public Button joinRoomButton;
		public bool hasPassword;
		public bool listingupdated;
		public bool customized;
		public Text roomCustomInfo;
		public string version = string.Empty;


		public void JoinRoom()
		{
			string pw = string.Empty;

			if (roomInfo.customProperties.ContainsKey("password"))
				pw = (string)roomInfo.customProperties["password"];

			// A missing or empty password joins at once, with customized rooms going through
			// ConfirmCustom instead of ReallyConnect.
			if (string.IsNullOrEmpty(pw))
			{
				if(customized)
					CxLauncher.instance.ConfirmCustom(roomInfo.name);
				else
					CxLauncher.instance.ReallyConnect(roomInfo.name);
			}
			else
				CxLauncher.AskForPassword(roomInfo.name, pw);
		}

		public void UpdateRoomInfo()
		{
			// The room name is masked for bad words only in the label; roomInfo.name stays
			// unchanged for joining.
			roomName.text = (CGameManager.BadWordsFiltering) ? Crosstales.BadWord.BWFManager.ReplaceAll(roomInfo.name, Crosstales.BadWord.ManagerMask.BadWord) : roomInfo.name;
			roomOwner.text = string.Empty;
			roomPlayerAmount.text = roomInfo.playerCount + "/" + roomInfo.maxPlayers;
			object campingPenalty = null;
			object customMode     = null;
			// Defaults used when a property is absent: penalties on, not customized, no version.
			bool campingPenaltiesOn = true;
			customized = false;
			version = string.Empty;
			// The casts on custom properties below throw InvalidCastException if a property holds
			// a different type.
			if (roomInfo.customProperties.ContainsKey("version"))
				version = (string)roomInfo.customProperties["version"];
			roomInfo.customProperties.TryGetValue("penalties", out campingPenalty);
			if (campingPenalty != null)
				campingPenaltiesOn = (bool)campingPenalty;
			roomInfo.customProperties.TryGetValue("customized", out customMode);
			if (customMode != null)
				customized = (bool)customMode;
			if (roomInfo.customProperties.ContainsKey("gamemode"))
			{
				// Unknown mode numbers and a missing gamemode both show Deathmatch.
				switch ((int)roomInfo.customProperties["gamemode"])
				{
					case (int)CGameMode.Modes.Deathmatch     : roomMode.text = LocalizationManager.DoTranslate("{game_mode_deathmatch}");     break;
					case (int)CGameMode.Modes.OneBullet      : roomMode.text = LocalizationManager.DoTranslate("{game_mode_onebullet}");      break;
					case (int)CGameMode.Modes.Juggerbox      : roomMode.text = LocalizationManager.DoTranslate("{game_mode_juggerbox}");      break;
					case (int)CGameMode.Modes.KOTB           : roomMode.text = LocalizationManager.DoTranslate("{game_mode_kingoftheboxes}"); break;
					case (int)CGameMode.Modes.TeamDeathmatch : roomMode.text = LocalizationManager.DoTranslate("{game_mode_teamdeathmatch}"); break;
					case (int)CGameMode.Modes.CaptureTheTape : roomMode.text = LocalizationManager.DoTranslate("{game_mode_capturethetape}"); break;
					default                                  : roomMode.text = LocalizationManager.DoTranslate("{game_mode_deathmatch}");     break;
				}
			}
			else
				roomMode.text = LocalizationManager.DoTranslate("{game_mode_deathmatch}"); //default if not found, assume Deathmatch
			
			// A customized room shows the customized label whatever its game mode.
			if(customized)
				roomMode.text = LocalizationManager.DoTranslate("{game_mode_customized}");

			if (roomInfo.customProperties.ContainsKey("duration"))
			{
				// The duration gets 1 added and is then floored to whole minutes. E.g. 299 gives
				// 300 × 0.01666667 ≈ 5.000001, floored to 5, and 300 also gives 5. With no
				// duration property, the previous text is kept.
				int minutes = Mathf.FloorToInt(((int)roomInfo.customProperties["duration"] + 1) * (0.01666667f));
				matchDurationAmount.text = minutes + LocalizationManager.DoTranslate(" {minute_abbreviation}");
			}
			if (roomInfo.customProperties.ContainsKey("password"))
			{
				// The lock icon shows only for a non-empty password.
				lockedRoomImage.enabled = !string.IsNullOrEmpty((string)roomInfo.customProperties["password"]);
				hasPassword = lockedRoomImage.enabled;
				if (Application.isEditor && CxLauncher.instance.haxpasswords)
					Debug.Log(roomInfo.name + " pw " + roomInfo.customProperties["password"]);
			}
			else
			{
				lockedRoomImage.enabled = false;
				hasPassword = false;
			}

			// The join button is disabled exactly when the room is full, and is only touched when
			// that state changes.
			if (joinRoomButton.interactable != !(roomInfo.maxPlayers == roomInfo.playerCount))
				joinRoomButton.interactable = !(roomInfo.maxPlayers == roomInfo.playerCount);

			roomCustomInfo.text = Get.ColorStringBool(campingPenaltiesOn, "Camping Penalties: ON", "Camping Penalties: OFF");
		}
	}
}
