/*
 * Shows the local player's health as text and as a fill bar tinted by team. SetHealthText is
 * static and works through the instance stored in Start, so it does nothing before Start runs. It
 * skips an amount equal to the last one unless forced.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace WhatTheBox
{
	public class HealthUI : MonoBehaviour
	{
		public TMPro.TextMeshProUGUI tmpText;
		static public HealthUI instance;
		public Image imageIndicator;
		public Image imageBackground;
		public Color redT;
		[HideInInspector]
		public Color redTAlpha;
		public Color blueT;
		[HideInInspector]
		public Color blueTAlpha;
		public static int lastHealthAmount = 100;

		// Use this for initialization
		void Start()
		{
			instance = this;
			if (tmpText != null)
			{
				tmpText.text = "Health: " + 100;
				HealthUI.lastHealthAmount = 100;
			}
			// The background tints are the team colors at 0.2 alpha.
			blueTAlpha = blueT;
			blueTAlpha.a = 0.2f;
			redTAlpha = redT;
			redTAlpha.a = 0.2f;
		}

		public static void SetHealthText(int amount, bool force = false)
		{
			if (instance != null)
			{
				if (amount != lastHealthAmount || force)
				{
					lastHealthAmount = amount;
					if(instance.tmpText != null)
						instance.tmpText.text = "Health: " + amount;
					
					// Stops any running fill tween so the new one starts from the current fill.
					instance.imageIndicator.DOKill();
					if (instance.imageIndicator != null && CPlayerManager.myPlayer != null)
					{
						// Fill is health over max health; e.g. 50 of 100 tweens to 0.5 over 0.25
						// seconds.
						instance.imageIndicator.DOFillAmount(1f * amount / (1f * CPlayerManager.myPlayer.MaxHealth), 0.25f);
						byte teamNo = (byte)CPlayerManager.myPlayer.Team;
						// Any team other than blue gets the red colors; colors are assigned only
						// when they differ from the current ones.
						if (teamNo != (byte)CGameMode.Teams.BLUE)
						{
							if (instance.imageIndicator.color != instance.redT)
							{
								instance.imageIndicator.color = instance.redT;
								instance.imageBackground.color = instance.redTAlpha;
							}
						}
						else
						{
							if (instance.imageIndicator.color != instance.blueT)
							{
								instance.imageIndicator.color = instance.blueT;
								instance.imageBackground.color = instance.blueTAlpha;
							}
						}
					}
				}
			}
		}
	}
}
