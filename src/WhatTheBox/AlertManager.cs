using TMPro;
using UnityEngine;

namespace WhatTheBox
{
	public enum AlertType
	{
		Top,
		TopSmall,
		Middle,
		Bottom
	}

	/// <summary>
	/// Shows a message in one of the HUD's alert slots, in its colour and size, for a while; nothing
	/// while alerts are turned off (CGameManager.showingAlerts).
	/// </summary>
	public class AlertManager : MonoBehaviour
	{
		public static AlertManager instance;

		public TextMeshProUGUI top;
		public TextMeshProUGUI topSmall;
		public TextMeshProUGUI middle;
		public TextMeshProUGUI bottom;

		private readonly float[] hideAt = new float[4];

		void Awake()
		{
			instance = this;
		}

		public static void Alert(string text, Color color, AlertType type, float duration = 2f, float scale = 1f)
		{
			if (instance == null || !CGameManager.showingAlerts)
				return;

			TextMeshProUGUI slot = instance.Slot(type);
			slot.text = text;
			slot.color = color;
			slot.transform.localScale = Vector3.one * scale;
			slot.gameObject.SetActive(true);
			instance.hideAt[(int)type] = Time.time + duration;
		}

		TextMeshProUGUI Slot(AlertType type)
		{
			switch (type)
			{
				case AlertType.Top: return top;
				case AlertType.TopSmall: return topSmall;
				case AlertType.Middle: return middle;
				default: return bottom;
			}
		}

		void Update()
		{
			for (int i = 0; i < hideAt.Length; i++)
			{
				TextMeshProUGUI slot = Slot((AlertType)i);
				if (slot.gameObject.activeSelf && Time.time >= hideAt[i])
					slot.gameObject.SetActive(false);
			}
		}
	}
}
