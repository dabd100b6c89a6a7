using System.Collections.Generic;
using UnityEngine;

namespace WhatTheBox
{
	/// <summary>
	/// A bot of the solo minigame, spawned from a pool while the local player waits alone. It walks
	/// straight at the local player and hurts on touch; a shot kills it. Kills and deaths go to
	/// CGameManager's BoxBotsKilled and DiedToBoxBots.
	/// </summary>
	public class BoxBot : MonoBehaviour
	{
		public static List<BoxBot> bots = new List<BoxBot>();

		public float speed = 3f;
		public float reach = 1.2f;
		public int damage = 1;
		public float hitInterval = 1f;

		private float lastHit;

		void OnEnable()
		{
			if (!bots.Contains(this))
				bots.Add(this);
		}

		void OnDisable()
		{
			bots.Remove(this);
		}

		void Update()
		{
			CPlayerManager target = CPlayerManager.myPlayer;
			if (target == null || target.state != PlayerState.Live)
				return;

			Vector3 toTarget = target.transform.position - transform.position;
			toTarget.y = 0f;
			if (toTarget.magnitude > reach)
			{
				transform.position += toTarget.normalized * Mathf.Min(speed * Time.deltaTime, toTarget.magnitude - reach);
				transform.LookAt(transform.position + toTarget);
			}
			else if (Get.IntervalElapsedSince(lastHit, hitInterval))
			{
				lastHit = Time.time;
				bool kills = target.Health <= damage;
				target.TakeDamage(damage, -1);
				if (kills && target.state == PlayerState.Dead && CGameManager.Instance != null)
					CGameManager.Instance.DiedToBoxBots++;
			}
		}

		public void Kill()
		{
			if (CGameManager.Instance != null)
				CGameManager.Instance.BoxBotsKilled++;
			this.Recycle();
		}
	}
}
