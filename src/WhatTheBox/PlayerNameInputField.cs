using UnityEngine;
using UnityEngine.UI;

namespace WhatTheBox
{
	/// <summary>
	/// The player's name field: it shows the saved name and, while updateWithChange is on, saves each
	/// change in the game's saved settings (SaveManager, where /nick saves it too) and makes it the
	/// network player's name.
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
			string savedName = SaveManager.GetString(playerNamePrefKey, null);
			if (savedName != null)
			{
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
			SaveManager.SetString(playerNamePrefKey, value);
			SaveManager.Save();
		}
	}
}
