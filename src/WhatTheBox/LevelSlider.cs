using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WhatTheBox
{
	/// <summary>
	/// The experience bar: the level and how far the experience has gone towards the next one.
	/// </summary>
	public class LevelSlider : MonoBehaviour
	{
		public Slider slider;
		public TextMeshProUGUI levelText;
		public TextMeshProUGUI expText;
		public float lerpDuration = 1f;

		[HideInInspector]
		public long currentExpSlider;

		public void UpdateSlider(long exp)
		{
			StopAllCoroutines();
			currentExpSlider = exp;
			Show(exp);
		}

		/// <summary>Fills the bar from one experience to another over lerpDuration.</summary>
		public void UpdateVisualLerpingSlider(long fromExp, long toExp)
		{
			if (!gameObject.activeInHierarchy)
			{
				UpdateSlider(toExp);
				return;
			}
			StopAllCoroutines();
			currentExpSlider = toExp;
			StartCoroutine(Lerp(fromExp, toExp));
		}

		IEnumerator Lerp(long fromExp, long toExp)
		{
			for (float t = 0f; t < lerpDuration; t += Time.deltaTime)
			{
				Show((long)Mathf.Lerp(fromExp, toExp, t / lerpDuration));
				yield return null;
			}
			Show(toExp);
		}

		void Show(long exp)
		{
			int level = exp.GetLevel();
			long levelStart = level.GetExpForLevel();
			long levelEnd = level.GetExpForNextLevel();
			slider.value = (float)(exp - levelStart) / (levelEnd - levelStart);
			levelText.text = level.ToString();
			expText.text = exp + "/" + levelEnd;
		}
	}
}
