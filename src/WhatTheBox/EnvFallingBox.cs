/*
 * Makes a networked box fall with a CharacterController. Each enabled box joins dynBoxes and is
 * reset to falling. A non-master client asks the master for the box's pose by RPC, and the master
 * replies to all other clients with its position and rotation. Update rechecks the ground every 2
 * s, lifts the box off any player below it, and while the box is not grounded accelerates it
 * downward using the local player's gravity.
 */
namespace WhatTheBox
{
	using System.Collections.Generic;
	using UnityEngine;

	public class EnvFallingBox : Photon.PunBehaviour
	{
		public static List<EnvFallingBox> dynBoxes = new List<EnvFallingBox>();

		public LayerMask groundLayers;
		public LayerMask playerLayers;
		private Vector3 m_GroundNormal;


		private bool grounded;
		private float lastTimeGroundedCheck;

		/// <summary>
		/// Caches the CharacterController from this GameObject on first use; returns null when
		/// there is none.
		/// </summary>
		public CharacterController charControl
        {
			get
            {
				if ( _charControl != null )
                {
					return _charControl;
                }
				else
                {
					_charControl = GetComponent<CharacterController>();
					if ( _charControl != null )
                    {
						return _charControl;
                    }
					else
                    {
						return null;
                    }
                }
            }
			set
            {
				_charControl = value;
            }
        }
		private CharacterController _charControl;

		Vector3 velocity;

		Vector3 down;

        RaycastHit playerHit;

        float lastTimeReceivedPos;
		bool receivedInitialPos;

        void Awake()
        {
			
        }

		/// <summary>
		/// The first ground check comes 2 s after enabling, so a re-enabled box falls at least
		/// until then.
		/// </summary>
		void OnEnable()
        {
            grounded = false;
            lastTimeGroundedCheck = Time.time;
			velocity = Vector3.zero;
			down = (Vector3.up * -1f);
			if ( !dynBoxes.Contains(this) )
            {
				dynBoxes.Add(this);
            }

            if ( !PhotonNetwork.isMasterClient )
            {
                photonView.RPC( "InitialPosRequest", PhotonTargets.MasterClient, photonView.viewID );
            }
		}

        /// <summary>
        /// Runs on the master. The view id check ignores requests meant for another view, and the
        /// reply goes to every other client, not only the one that asked.
        /// </summary>
        [PunRPC]
        public void InitialPosRequest( int viewID )
        {
            if ( viewID == photonView.viewID )
            {
                photonView.RPC( "ResponsePosRequest", PhotonTargets.Others, photonView.viewID, transform.position, transform.rotation );
            }
        }

        [PunRPC]
        public void ResponsePosRequest( int viewID, Vector3 pos, Quaternion rot )
        {
            if ( viewID == photonView.viewID )
            {
                transform.position = pos;
                transform.rotation = rot;
                receivedInitialPos = true;
            }
        }

        void OnDisable()
        {
			if ( dynBoxes.Contains(this) )
            {
				dynBoxes.Remove(this);
            }
        }

		void Update()
        {

            // grounded is refreshed only here, so between checks a falling box keeps gaining speed
            // and a landed box stays still.
            if ( Get.IntervalElapsedSince( lastTimeGroundedCheck, 2f ) )
            {
                IsGrounded();
                lastTimeGroundedCheck = Time.time;
                if ( grounded )
                {
                    velocity.y = 0f;
                }

                // A player within 1.1 units below makes the box hop: it is moved by Get.Above and
                // given an upward speed of 10, which gravity then reduces.
                if ( Physics.Raycast( transform.position, down, out playerHit, 1.1f, playerLayers ) )
                {
                    if ( playerHit.transform.tag == "Player" )
                    {
                        transform.position = Get.Above(transform.position);
                        velocity.y = 10f;
                    }
                }
            }
            
            

			if ( !grounded )
            {
                // Without a local player no gravity is added, but the box still moves at its
                // current velocity.
                if ( CPlayerManager.myPlayer )
                {
                    velocity.y -= CPlayerManager.myPlayer.gravity * Time.deltaTime;
                }
                charControl.Move( velocity * Time.deltaTime );
            }
        }

		/// <summary>
		/// Same sphere sweep as EnemyAI.IsGrounded, but the result is stored in grounded, which
		/// Update reads. Without a controller it returns true and leaves grounded unchanged.
		/// </summary>
		public bool IsGrounded()
        {
            if ( charControl == null )
            {
                return true;
            }

            Vector3 point1 = transform.position + charControl.center;
            Vector3 point2 = point1;
            RaycastHit hit;
            if ( Physics.CapsuleCast( point1, point2, charControl.radius * 0.95f, -transform.up, out hit, 0.33f, groundLayers ) )
            {
                grounded = true;
                m_GroundNormal = hit.normal;
            }
            else if ( Physics.CapsuleCast( point1, point2, charControl.radius * 0.95f, -transform.up, out hit, 0.33f ) )
            {
                if ( hit.collider.gameObject.layer != groundLayers && hit.collider.gameObject != this.gameObject )
                {
                    grounded = false;
                }
            }
            else
            {
                grounded = false;
            }

            return grounded;
        }
    }
}
