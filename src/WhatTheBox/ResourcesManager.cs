using Rewired.UI.ControlMapper;
using UnityEngine;

namespace WhatTheBox
{
	/// <summary>
	/// Sits on the "ResourcesManager" prefab with the music and mixer managers, and holds what the
	/// menus share: the controls mapper. It also flags a detected cheater.
	/// </summary>
	public class ResourcesManager : MonoBehaviour
	{
		private static ResourcesManager _instance;

		public ControlMapper ctrlMapper;

		public static ResourcesManager get
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<ResourcesManager>();
					if (_instance == null)
						_instance = ((GameObject)Instantiate(Resources.Load("ResourcesManager"))).GetComponent<ResourcesManager>();
				}
				return _instance;
			}
		}

		/// <summary>Marks the local player as a cheater: matches are closed to him from then on.</summary>
		public void CheaterDetected(int cheatType)
		{
			Debug.LogWarning("Cheat detected: " + cheatType);
			CGameManager.Cheater = true;
		}
	}
}
