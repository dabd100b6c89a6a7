/*
 * Runs a networked flag that players of the opposing team carry off and deliver, while its own
 * team returns it home. Each enabled flag registers in the static flags list, and Update does
 * nothing until at least two players exist. While the flag is held, it follows the holder's
 * BoxCutterAnim and checks whether it has been delivered. While it is free, it scans nearby live
 * players to decide between a return and a pickup. The client that owns the photon view makes the
 * drop, return and score decisions and broadcasts them through RPCs, while OnPhotonSerializeView
 * streams the team, the held state, and either the holder or the pose.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
namespace WhatTheBox
{
    public class FlagScript : Photon.PunBehaviour, IPunObservable
    {

        /// <summary>
        /// Compared as a byte with player teams and base teams; the value 1 maps to the opposing
        /// side 2, and any other value maps to 1.
        /// </summary>
        public byte TeamSide;
        public bool BeingHeld;
        /// <summary>
        /// Photon ownerId of the carrying player, or -1 once the flag is dropped or reset.
        /// </summary>
        public int Holder;
        public static List<FlagScript> flags = new List<FlagScript>();

        public TMPro.TextMeshPro helperText;
        public GameObject helperUI;

        /// <summary>
        /// Pose received from the stream while the flag is not held; only non-owning clients apply
        /// it in Update.
        /// </summary>
        Vector3 desiredPosition;
        Quaternion desiredRotation;
        /// <summary>
        /// Timestamps used as throttles: each is refreshed when its action runs, so the next run
        /// waits another interval.
        /// </summary>
        float lastTimeCheckedScore;
        float lastUpdateBase;
        Breathe flagBreathe;


        float lastPickedMessage;
        float lastReturnedMessage;
        float lastDroppedMessage;
        float lastTimeReset;
        float lastTimeFlagSFX;

        /// <summary>
        /// Caches for the lookups below; each getter refills its cache when the cached object is
        /// null or belongs to the wrong team.
        /// </summary>
        FlagScript _otherFlag;
        FlagBase _myBase;
        FlagBase _shippingTo;

        string BlueTape = "Blue Tape";
        string RedTape = "Red Tape";
        string BlueTeam = "Blue Team";
        string RedTeam = "Red Team";
        string WasPicked = "is shipping!";
        string WasDropped = "was lost in transit!";
        string WasReturned = "was returned to sender!";
        string WasDelivered = "delivers!";


        string Defend = "Defend";
        string Recover = "Recover";
        string Escort = "Escort";
        string PickUp = "Pick up";
        string Deliver = "Deliver";




        /// <summary>
        /// Linear search that returns the first flag registered for the team, or null when none is
        /// enabled.
        /// </summary>
        public static FlagScript GetFlag(byte _team)
        {
            for (int i = 0; i < flags.Count; i++)
                if (flags[i].TeamSide == _team)
                    return flags[i];
            return null;
        }
        public FlagScript otherFlag
        {
            get
            {
                // When refilling, the loop keeps the last flag of a different team, so the result
                // stays null if no such flag is enabled.
                if (_otherFlag == null || _otherFlag.TeamSide == this.TeamSide)
                {
                    for (int i = 0; i < flags.Count; i++)
                        if (flags[i].TeamSide != this.TeamSide)
                            _otherFlag = flags[i];
                }
                return _otherFlag;
            }
        }
        public FlagBase mBase
        {
            get
            {
                if (_myBase == null || (byte)_myBase.Team != this.TeamSide)
                    _myBase = FlagBase.GetBase(this.TeamSide);
                return _myBase;
            }
        }

        /// <summary>
        /// Team 1 maps to the delivery spot of team 2, and any other team maps to the spot of team
        /// 1.
        /// </summary>
        public FlagBase mShippingTo
        {
            get
            {
                if (_shippingTo == null || (byte)_shippingTo.Team != (this.TeamSide != 1 ? 1 : 2))
                    _shippingTo = FlagBase.GetDeliverySpot(this.TeamSide != 1 ? 1 : 2);
                return _shippingTo;
            }
        }

        public bool IsInBase
        {
            get
            {
                if (BeingHeld)
                    return false;

                // Example: a free flag 1.9 units from its base counts as home, while one 2.0 units
                // away does not.
                return Get.DistanceTo(mBase.transform, this.transform) < 2;
            }
        }
        public bool IsInDelivery
        {
            get
            {
                // Only a carried flag can be in delivery, the mirror image of IsInBase.
                if (!BeingHeld)
                    return false;

                return Get.DistanceTo(mShippingTo.transform, this.transform) < 2;
            }
        }




        /// <summary>
        /// Setting every throttle to now means the first sound, alert or particle refresh waits a
        /// full interval; Update later uses flagBreathe without a null check, so a Breathe child
        /// must exist.
        /// </summary>
        void Awake()
        {
            lastTimeCheckedScore = Time.time;
            lastDroppedMessage = Time.time;
            lastPickedMessage = Time.time;
            lastTimeReset = Time.time;
            lastReturnedMessage = Time.time;
            lastUpdateBase = Time.time;
            lastTimeFlagSFX = Time.time;
            flagBreathe = GetComponentInChildren<Breathe>();
        }

        void OnEnable()
        {
            if (!flags.Contains(this))
                flags.Add(this);
        }
        void OnDisable()
        {
            if (flags.Contains(this))
                flags.Remove(this);
        }
        void Update()
        {
            if (CPlayerManager.playersList.Count < 2)
                return;

            if (Get.IntervalElapsedSince(lastUpdateBase, 1))
            {
                lastUpdateBase = Time.time;

                // Lets the flag's own base refresh its particles about once per second from this
                // flag's state.
                if (mBase)
                    mBase.UpdateParticles(this);
            }



            if (BeingHeld)
            {
                //Disable flag breathe
                if (flagBreathe.enabled)
                {
                    // Resetting the breathing child's local pose keeps it from staying offset
                    // while the flag rides on the carrier.
                    flagBreathe.enabled = false;
                    flagBreathe.transform.localPosition = Vector3.zero;
                    flagBreathe.transform.localRotation = Quaternion.identity;
                }

                bool foundPlayer = false;
                for (int i = 0; i < CPlayerManager.playersList.Count; i++)
                {

                    // Holder stores an ownerId, so the carrier is found by matching each player's
                    // view owner.
                    if (CPlayerManager.playersList[i].photonView.ownerId == Holder)
                    {
                        if (CPlayerManager.playersList[i].state == PlayerState.Live)
                        {
                            transform.position = CPlayerManager.playersList[i].BoxCutterAnim.transform.position;
                            transform.rotation = CPlayerManager.playersList[i].BoxCutterAnim.transform.rotation;
                            // Records on the player that they are still carrying the flag this
                            // frame.
                            CPlayerManager.playersList[i].lastTimeHeldFlag = Time.time;
                            foundPlayer = true;
                        }
                        else
                            if (this.photonView.isMine)
                        {
                            photonView.RPC("DroppedAlert", PhotonTargets.All, TeamSide);
                            this.BeingHeld = false;
                            this.Holder = -1;
                        }

                        // The delivery check runs at most every 0.25 s and needs three things: the
                        // owner, the flag within 2.5 units of the opposing team's base, and that
                        // team's own flag sitting in its base. For example, a TeamSide 1 flag must
                        // reach base 2 while team 2's flag is home.
                        if (Get.IntervalElapsedSince(lastTimeCheckedScore, 0.25f))
                        {
                            lastTimeCheckedScore = Time.time;
                            FlagBase _base = FlagBase.GetBase(this.TeamSide != 1 ? 1 : 2);
                            if (this.photonView.isMine && _base != null && Get.IsInRange(_base.transform, this.transform.position, 2.5f) && otherFlag.IsInBase)
                            {
                                photonView.RPC("AwardPoint", PhotonTargets.All, CPlayerManager.playersList[i].photonView.ownerId, (byte)CPlayerManager.playersList[i].Team);

                                // The delivered flag goes back to its base without the "returned"
                                // alert, because DeliveredAlert already announces the capture.
                                photonView.RPC("ResetFlag", PhotonTargets.All, this.TeamSide, false);
                            }

                        }

                    }
                }
                // No matching live player was found, either because the holder left or because the
                // holder is not live, so the owner drops the flag where it is.
                if (!foundPlayer && this.photonView.isMine)
                {
                    photonView.RPC("DroppedAlert", PhotonTargets.All, TeamSide);
                    this.BeingHeld = false;
                    this.Holder = -1;
                }
            }
            else
            {
                if (!flagBreathe.enabled)
                {
                    flagBreathe.enabled = true;
                }
                // The owner keeps its local transform as the authority, and the other clients snap
                // to the last streamed pose.
                if (!photonView.isMine)
                {
                    this.transform.position = desiredPosition;
                    this.transform.rotation = desiredRotation;
                }

                for (int i = 0; i < CPlayerManager.playersList.Count; i++)
                {
                    // A player can touch the flag only if they are live, within 2 units, spawned
                    // at least 3 s ago, and died more than TimeRespawn + 3 s ago.
                    if (CPlayerManager.playersList[i].state == PlayerState.Live && Get.IsInRange(this.transform, CPlayerManager.playersList[i].transform, 2)
                        && Get.IntervalElapsedSince(CPlayerManager.playersList[i].lastTimeSpawned, 3) && Get.IntervalElapsedSince(CPlayerManager.playersList[i].lastTimeDied, CGameManager.Instance.TimeRespawn + 3))
                    {
                        if ((byte)CPlayerManager.playersList[i].Team == TeamSide)
                        {
                            // The sound plays even when the flag is already home, but
                            // PlayFlagSound throttles it; only the owner sends the reset, and only
                            // when the flag is away from its base.
                            PlayFlagSound("FlagReturned");
                            if (!IsInBase && photonView.isMine)
                                photonView.RPC("ResetFlag", PhotonTargets.All, TeamSide, true);
                        }
                        else
                        {
                            // Every client applies the pickup locally without waiting for the
                            // network. If several opposing players qualify in one frame, the last
                            // one in the list becomes the holder.
                            this.Holder = CPlayerManager.playersList[i].photonView.ownerId;
                            this.BeingHeld = true;
                            CPlayerManager.playersList[i].lastTimeHeldFlag = Time.time;
                            PlayFlagSound("FlagPickedUp");

                            if (photonView.isMine)
                                photonView.RPC("PickedAlert", PhotonTargets.All, TeamSide);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One shared one-second throttle covers every sound name, so a pickup sound can suppress a
        /// return or drop sound played within the same second.
        /// </summary>
        void PlayFlagSound(string sfxtoplay)
        {
            if (Get.IntervalElapsedSince(lastTimeFlagSFX, 1))
            {
                lastTimeFlagSFX = Time.time;

                sfxtoplay.PlaySound(transform.position);
            }
        }

        [PunRPC]
        public void ResetFlag(byte teamColor, bool showAlert)
        {
            // The flag is positioned at the base of its own TeamSide; teamColor is used only for
            // the alert.
            FlagBase _base = FlagBase.GetBase(this.TeamSide);
            if (_base != null)
            {
                transform.position = _base.transform.position;
                transform.rotation = _base.transform.rotation;
            }

            this.BeingHeld = false;
            this.Holder = -1;

            // The RPC runs on all clients, so only the owner forwards the alert to keep it from
            // being sent once per client.
            if (showAlert && this.photonView.isMine)
                photonView.RPC("ReturnedAlert", PhotonTargets.All, teamColor);
        }


        [PunRPC]
        public void AwardPoint(int scorerID, byte team)
        {
            // Each client increments the score only on the player view it owns, so a delivery adds
            // exactly one point, on the scorer's own client.
            for (int i = 0; i < CPlayerManager.playersList.Count; i++)
                if (CPlayerManager.playersList[i].photonView.ownerId == scorerID && CPlayerManager.playersList[i].photonView.isMine)
                    CPlayerManager.playersList[i].Score += 1;

            if (this.photonView.isMine)
                photonView.RPC("DeliveredAlert", PhotonTargets.All, team);

            // The score list refresh is delayed by 0.15 s, which gives the score change time to
            // spread to the other clients.
            Invoke("UpdateScoreList", 0.15f);
        }





        /// <summary>
        /// The write and read orders must match exactly: TeamSide, BeingHeld, then either Holder or
        /// the position and rotation, depending on the flag just sent.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(TeamSide);
                stream.SendNext(BeingHeld);
                if (BeingHeld)
                    stream.SendNext(Holder);
                else
                {
                    stream.SendNext(this.transform.position);
                    stream.SendNext(this.transform.rotation);
                }

            }
            else
            {
                TeamSide = (byte)stream.ReceiveNext();
                bool hadHolding = BeingHeld;
                this.BeingHeld = (bool)stream.ReceiveNext();
                // The drop sound plays only on the change from held to free, not on every packet
                // of a free flag.
                if (hadHolding != BeingHeld && BeingHeld == false)
                    PlayFlagSound("FlagDropped");
                if (BeingHeld)
                    this.Holder = (int)stream.ReceiveNext();
                else
                {
                    this.desiredPosition = (Vector3)stream.ReceiveNext();
                    this.desiredRotation = (Quaternion)stream.ReceiveNext();
                }
            }
        }



        /// <summary>
        /// Each alert maps team 1 to the blue text with cyan color and any other team to red;
        /// picked, dropped and returned alerts are throttled to one per second each, while
        /// delivered alerts are not.
        /// </summary>
        [PunRPC]
        void PickedAlert(byte _team)
        {
            if (!Get.IntervalElapsedSince(lastPickedMessage, 1))
                return;

            lastPickedMessage = Time.time;
            AlertManager.Alert((_team != 1 ? RedTape : BlueTape) + " " + WasPicked, _team != 1 ? Color.red : Color.cyan, AlertType.Bottom, 2.5f, 1f);
            Invoke("UpdateScoreList", 0.15f);
        }
        [PunRPC]
        void DroppedAlert(byte _team)
        {
            if (!Get.IntervalElapsedSince(lastDroppedMessage, 1))
                return;

            lastDroppedMessage = Time.time;
            AlertManager.Alert((_team != 1 ? RedTape : BlueTape) + " " + WasDropped, _team != 1 ? Color.red : Color.cyan, AlertType.Bottom, 2.5f, 1f);
            Invoke("UpdateScoreList", 0.15f);
        }

        [PunRPC]
        void DeliveredAlert(byte _team)
        {
            AlertManager.Alert((_team != 1 ? RedTeam : BlueTeam) + " " + WasDelivered, _team != 1 ? Color.red : Color.cyan, AlertType.Bottom, 2.5f, 1f);
            Invoke("UpdateScoreList", 0.15f);
        }
        [PunRPC]
        void ReturnedAlert(byte _team)
        {
            if (!Get.IntervalElapsedSince(lastReturnedMessage, 1))
                return;

            lastReturnedMessage = Time.time;
            AlertManager.Alert((_team != 1 ? RedTape : BlueTape) + " " + WasReturned, _team != 1 ? Color.red : Color.cyan, AlertType.Bottom, 2.5f, 1f);
            Invoke("UpdateScoreList", 0.15f);
        }


        /// <summary>
        /// Instance wrapper so that Invoke, which looks methods up by name, can reach the static
        /// score list update.
        /// </summary>
        void UpdateScoreList() { CGameManager.UpdateScoreList(); }
    }
}
