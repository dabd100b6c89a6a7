using UnityEngine;

namespace WhatTheBox
{
	/// <summary>
	/// A pooled bullet. It flies straight at bulletSpeed from where it was fired, stops on the first
	/// wall (WallMask) or box it meets, and is recycled. Only the shooter's own copy (ownerLocal) deals
	/// the damage, so a hit counts once across the room. As with the knife, a teammate is spared in
	/// team modes unless friendly fire is on.
	/// </summary>
	public class CBullet : MonoBehaviour
	{
		public float bulletSpeed = 60f;
		public int damage = 1;
		public LayerMask WallMask;
		public LayerMask PlayerMask = 1 << 8;

		[HideInInspector] public CPlayerManager owner;
		[HideInInspector] public Transform Owner;
		[HideInInspector] public bool ownerLocal;

		private Vector3 direction;
		private float distanceLeft;
		private bool onFire;
		private bool flying;

		/// <summary>Starts the flight along the direction, for at most maxDistance; a bullet of a
		/// player on fire deals double damage.</summary>
		public void startShoot(Vector3 shootDirection, float maxDistance, bool isOnFire)
		{
			direction = shootDirection.normalized;
			distanceLeft = maxDistance;
			onFire = isOnFire;
			flying = true;
		}

		void Update()
		{
			if (!flying)
				return;

			float step = Mathf.Min(bulletSpeed * Time.deltaTime, distanceLeft);
			Vector3 from = transform.position;
			RaycastHit hit;
			if (Physics.Raycast(from, direction, out hit, step, WallMask | PlayerMask) && hit.transform.root != Owner)
			{
				transform.position = hit.point;
				CPlayerManager player = hit.collider.GetComponentInParent<CPlayerManager>();
				BoxBot bot = hit.collider.GetComponentInParent<BoxBot>();
				if (player != null)
				{
					if (ownerLocal && owner != null && (!CGameManager.Instance || !CGameManager.Instance.TeamMode || CGameManager.Instance.FriendlyFire || player.Team != owner.Team))
						player.TakeDamage(onFire ? damage * 2 : damage, owner.photonView.viewID);
					Hit(string.Empty, true);
				}
				else if (bot != null)
				{
					if (ownerLocal)
						bot.Kill();
					Hit(string.Empty, true);
				}
				else
					Hit("WallShotImpact", false);
				return;
			}

			transform.position = from + direction * step;
			distanceLeft -= step;
			if (distanceLeft <= 0f)
				Hit(string.Empty, false);
		}

		/// <summary>Ends the bullet: plays the impact sound, if any, where it stopped.</summary>
		public void Hit(string impactSound, bool hitPlayer)
		{
			flying = false;
			if (!string.IsNullOrEmpty(impactSound))
				SoundManagerExtensionMethods.PlaySound(impactSound, transform.position);
			this.Recycle();
		}
	}
}
