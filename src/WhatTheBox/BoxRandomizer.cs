using System.Collections.Generic;
using UnityEngine;

namespace WhatTheBox
{
	/// <summary>
	/// A map prop with variants, of which one option shows. The master picks the options and shares
	/// them in the room properties ("box" + ID), so every player sees the same map.
	/// </summary>
	public class BoxRandomizer : MonoBehaviour
	{
		public static List<BoxRandomizer> randomizers = new List<BoxRandomizer>();

		public int ID;
		public GameObject[] Options;

		private int currentOption = -1;

		void OnEnable()
		{
			if (!randomizers.Contains(this))
				randomizers.Add(this);
		}

		void OnDisable()
		{
			randomizers.Remove(this);
		}

		public void SetOption(int option)
		{
			currentOption = option;
			for (int i = 0; i < Options.Length; i++)
				Options[i].SetActive(i == option);
		}

		/// <summary>Shows that option on the randomizer with that ID; true when it changed something.</summary>
		public static bool SetOptionByID(int id, int option)
		{
			for (int i = 0; i < randomizers.Count; i++)
			{
				BoxRandomizer randomizer = randomizers[i];
				if (randomizer.ID == id)
				{
					if (option < 0 || option >= randomizer.Options.Length || option == randomizer.currentOption)
						return false;
					randomizer.SetOption(option);
					return true;
				}
			}
			return false;
		}
	}
}
