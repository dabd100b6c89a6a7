using UnityEngine;
using UnityEngine.UI;

namespace WhatTheBox
{
	/// <summary>
	/// The player's name field: it shows the saved name and, while updateWithChange is on, saves each
	/// change in PlayerPrefs and makes it the network player's name.
	/// </summary>
	public class PlayerNameInputField : MonoBehaviour
	{
		public const string playerNamePrefKey = "PlayerName";

		public static PlayerNameInputField instance;

		public InputField _inputField;
		public bool updateWithChange = true;

		void Awake()
		{
			instance = this;
		}

		void Start()
		{
			if (PlayerPrefs.HasKey(playerNamePrefKey))
			{
				string savedName = PlayerPrefs.GetString(playerNamePrefKey);
				_inputField.text = savedName;
				PhotonNetwork.playerName = savedName;
			}
			_inputField.onValueChanged.AddListener(SetPlayerName);
		}

		public void SetPlayerName(string value)
		{
			if (!updateWithChange)
				return;
			PhotonNetwork.playerName = value;
			PlayerPrefs.SetString(playerNamePrefKey, value);
		}
	}
}
