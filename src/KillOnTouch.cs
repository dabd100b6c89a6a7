/*
 * Deals 50 damage to a live player with health above zero who touches this object, through a
 * collision, a trigger or both, as the two flags allow.
 */
using UnityEngine;

public class KillOnTouch : MonoBehaviour 
{
 	public bool killOnTrigger = true;
    public bool killOnCollision = true;

	void OnCollisionEnter(Collision collision) {
		if (!killOnCollision)
		{
			return;
		}

		Debug.Log("Collision Entered " + collision.gameObject);
		// The touching transform itself must be a key in playersDict. A collider on some other
		// transform gives no match.
		if(WhatTheBox.CPlayerManager.playersDict.ContainsKey(collision.transform))
		{
			WhatTheBox.CPlayerManager player = WhatTheBox.CPlayerManager.playersDict[collision.transform];
			if(player != null && player.state == WhatTheBox.PlayerState.Live && player.Health > 0)
			{
				// The second argument is always -1 for this source of damage.
				player.TakeDamage( 50, -1);
			}
		}
    }
    void OnTriggerEnter(Collider collision) {

		if (!killOnTrigger)
		{
			return;
		}

		Debug.Log("Collision Entered " + collision.gameObject);
        if(WhatTheBox.CPlayerManager.playersDict.ContainsKey(collision.transform))
		{
			WhatTheBox.CPlayerManager player = WhatTheBox.CPlayerManager.playersDict[collision.transform];
			if(player != null && player.state == WhatTheBox.PlayerState.Live  && player.Health > 0)
			{
				player.TakeDamage( 50, -1);
			}
		}
    }
  
}
