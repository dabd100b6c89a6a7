using System;
using CodeStage.AntiCheat.Storage;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
#if UNITY_5_4_OR_NEWER
using UnityEngine.SceneManagement;
#endif

namespace WhatTheBox
{
	public class ExpManager : MonoBehaviour
	{
		public static string displayName = "";
		public static ObscuredLong currentExp = 0;
		public static ObscuredLong currency = 0;
		public static ObscuredLong giftBox = 0;
		public static ObscuredLong goldenCutter = 0;
		public const int FirstLevelExp = 25;
		
		void Start ()
		{
		}
		
		void Update ()
		{
            if (Input.GetKeyDown(KeyCode.F5))
            {
                Debug.Log(currentExp + " Exp - Level " + currentExp.GetLevel());
            }
		}
		
		public static void UpdateAccountDetails(System.Action<ChangeInValues> callback = null)
		{
			new AccountDetailsRequest().Send(response => {
				var change = new ChangeInValues();
				if(response != null)
				{
					displayName = response.DisplayName;
					if(response.Currency2 != null)
					{
						var previousCurrency = (long)currency;
						currency = response.Currency2.Value;
						change.positiveCurrencyChange = (long)currency >= previousCurrency ? true:false;
						change.changedCurrency = (long)Mathf.Abs((long)currency - previousCurrency);
					}
					if(response.Currency1 != null)
					{
						var previousExp = (long)currentExp;
						currentExp = response.Currency1.Value;
						change.positiveExpChange = (long)currentExp >= previousExp ? true:false;
						change.changedExp = (long)Mathf.Abs((long)currentExp - previousExp);
					}
					if(response.Currency3 != null)
					{
						var previousGiftBox = (long)giftBox;
						giftBox = response.Currency3.Value;
						change.positiveGiftChange = (long)giftBox >= previousGiftBox ? true:false;
						change.changedGiftBox = (long)Mathf.Abs((long)giftBox - previousGiftBox);
					}
					if(response.Currency4 != null)
					{
						var previousBoxCutter = (long)goldenCutter;
						goldenCutter = response.Currency4.Value;
						change.positiveBoxCutterChange = (long)goldenCutter >= previousBoxCutter ? true:false;
						change.changedBoxCutter = (long)Mathf.Abs((long)goldenCutter - previousBoxCutter);
					}
					
				}
				if(callback != null) callback(change);
			});
		}
	}
	public class ChangeInValues
	{
		public long changedExp = 0;
		public bool positiveExpChange = true;
		
		public long changedCurrency = 0;
		public bool positiveCurrencyChange = true;

		public long changedGiftBox = 0;
		public bool positiveGiftChange = true;
		
		public long changedBoxCutter = 0;
		public bool positiveBoxCutterChange = true;
		
		public override string ToString()
		{
			return $"ChangedExp: {Get.ColorString(changedExp, Color.cyan)}, PositiveExpChange: {Get.ColorStringBool(positiveExpChange,"TRUE","FALSE")}, ChangedCurrency: {Get.ColorString(changedCurrency,Color.cyan)}, PositiveCurrencyChange: {Get.ColorStringBool(positiveCurrencyChange,"TRUE","FALSE")}, ChangedGiftBox: {Get.ColorString(changedGiftBox,Color.cyan)}, PositiveGiftChange: {Get.ColorStringBool(positiveGiftChange,"TRUE","FALSE")}, ChangedBoxCutter: {Get.ColorString(changedBoxCutter,Color.cyan)}, PositiveBoxCutterChange: {Get.ColorStringBool(positiveBoxCutterChange,"TRUE","FALSE")}";
		}
	}

	static public class ExpGet
	{
		static public int GetLevel(this ObscuredLong exp)
		{
			long plainExp = exp;
			return GetLevel(plainExp);
		}
		static public int GetLevel(this long exp)
		{
			return Mathf.FloorToInt(Mathf.Sqrt(exp / ExpManager.FirstLevelExp));
		}
		static public long GetExpForLevel(this int level)
		{
			return (level * level) * ExpManager.FirstLevelExp;
		}
		static public long GetExpForNextLevel(this int level)
		{
			return ((level + 1) * (level + 1)) * ExpManager.FirstLevelExp;
		}
	}
}
