using UnityEngine;

namespace WhatTheBox
{
	/// <summary>
	/// The "Reload" scene's manager: the master goes on from there to the next map of the room's
	/// list. lastLevelLoaded is the map (or custom map file) last sent to the players.
	/// </summary>
	public class ReloadManager : MonoBehaviour
	{
		public static string lastLevelLoaded = string.Empty;

		public float delay = 1f;

		void Start()
		{
			if (PhotonNetwork.isMasterClient)
				Invoke("LoadNextLevel", delay);
		}

		void LoadNextLevel()
		{
			CGameManager.LoadRandomLevel();
		}
	}
}
