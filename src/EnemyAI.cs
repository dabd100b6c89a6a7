/*
 * Steers a bot. On the master client, sight callbacks keep CurrentlyInView. A scan every 0.3 s
 * moves recently moving live players (only other-team ones in team mode) into ViewedMoving.
 * GetNewDestination makes the nearest of them the target or wanders, and GetTargetDestination
 * points the NavMeshAgent at it. The agent only plans, because Start turns off its position
 * updates: Update copies the transform back into it every frame, and FixedUpdate drives the
 * CharacterController toward the agent's steering target through TryMovement and TryApplyMovement.
 * Stuck and off-mesh checks push, jump or warp the bot, and firing is toggled at random while the
 * target is live.
 */
using System.Collections;
using System.Collections.Generic;
using Devdog.LosPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using WhatTheBox;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class EnemyAI : MonoBehaviour, IObserverCallbacks
{
    /// <summary>
    /// Every enabled instance is listed here; OnEnable adds it at most once and OnDisable removes
    /// it.
    /// </summary>
    public static List<EnemyAI> enemyAIList = new List<EnemyAI>();

	/// <summary>
	/// Transforms the sight callbacks currently report as detected, never the bot's own; the
	/// periodic scan and the debug label both read it.
	/// </summary>
	public HashSet<Transform> CurrentlyInView = new HashSet<Transform> ();
    /// <summary>
    /// Players seen moving recently; Update drops any that leave view or stop being live,
    /// clearing the target if it was one of them.
    /// </summary>
    public HashSet<CPlayerManager> ViewedMoving = new HashSet<CPlayerManager>();

    /// <summary>
    /// Scratch list for the 0.3 s scan: movers to drop are gathered here and removed afterwards,
    /// because a HashSet cannot be changed while foreach walks it.
    /// </summary>
    private List<CPlayerManager> removeFromMoving = new List<CPlayerManager>();
    public NavMeshAgent m_Agent;
    private CPlayerManager myPlayerManager;
    public TMPro.TextMeshPro debugText;

    private float lastTimeDebugged;
    private float lastTimeCheckedIfMoving;
    private float lastTimeUpdatedDest;
    /// <summary>
    /// Length of the forward ray and of the fan of rays in FindIdealDirection.
    /// </summary>
    private float avoidanceDistance = 5;

    /// <summary>
    /// Defers to the player manager's ground check; with no CPlayerManager the bot counts as
    /// grounded.
    /// </summary>
    public bool grounded
	{
		get {
			if (myPlayerManager != null) {
				return myPlayerManager.IsGrounded();
			}

			return true;
		}
	}

    private Vector3 idealDirectionDestination;
    private Vector3 forwardDirectionDestination;
    private Vector3 testDirectionDestination;

    /// <summary>
    /// Time of the last scan in which the current target was in view, moving or not; after 5 s
    /// without that, and with no movers left, the target is dropped.
    /// </summary>
    private float lastTimeSawMoving;

    public float rotationSpeed = 10f;
    public bool canMove;

	public CharacterController charControl;

    public bool DoDebug;
    public LayerMask groundLayers;
    private Vector3 m_GroundNormal;

    public Vector3 desiredShootPosition;

    public ObscuredBool canJump;

    public Transform target;
    public bool debugDestination = true;
    public float speed = 5f;

    void OnEnable()
    {
        if ( !EnemyAI.enemyAIList.Contains(this) )
        {
            EnemyAI.enemyAIList.Add(this);
        }
    }

    void OnDisable()
    {
        if ( EnemyAI.enemyAIList.Contains(this) )
        {
            EnemyAI.enemyAIList.Remove(this);
        }
    }

    private float lastTimeWander;
    private Vector3 velocity;

    /// <summary>
    /// Taking damage makes the attacker the target at once, through TookDamage. With updatePosition
    /// off, the agent never moves the transform, so the CharacterController does all the moving and
    /// Update keeps the agent's position in step.
    /// </summary>
    void Start()
    {
        myPlayerManager = GetComponent<CPlayerManager>();
        if (myPlayerManager != null)
        {
            myPlayerManager.TakeDamageEvent.AddListener(TookDamage);
        }
        
        m_Agent = GetComponent<NavMeshAgent>();

        if (m_Agent != null)
        {
            m_Agent.updatePosition = false;
            m_Agent.updateRotation = true;
        }
    }

    /// <summary>
    /// The attacker is counted as a mover and the agent is sent to it immediately, without waiting
    /// for the 0.3 s scan; damager must be non-null because its transform is read.
    /// </summary>
    void TookDamage(CPlayerManager damager)
    {
        ViewedMoving.Add(damager);
        target = damager.transform;
        GetTargetDestination();
    }

    void OnDrawGizmos()
    {
        if (m_Agent != null && debugDestination)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(m_Agent.destination, 2);
        }
    }

    /// <summary>
    /// True when a target exists and the line from the bot to it crosses nothing on groundLayers;
    /// objects on other layers do not block it.
    /// </summary>
    private bool StraightPathToTarget
    {
        get {
            if (!target)
            {
                return false;
            }
            if ( Physics.Linecast( transform.position, target.position, groundLayers ) )
            {
                return false;
            }
            else
                return true;
        }
    }

    private float lastTimeWasntStuck;
    private float lastTimeJumped;
    private float lastCheckedSuperConfused;
    /// <summary>
    /// Set by GetNewDestination; Update picks again once 15 s have passed since this time.
    /// </summary>
    private float lastTimePickedDestination;

    /// <summary>
    /// Stuck means the bot moved less than 0.65 horizontally since the sample taken at most 3
    /// seconds ago; not live, or a clear line to the target, never counts.
    /// </summary>
    private bool isStuck
    {
        get {
            if (myPlayerManager != null && myPlayerManager.state != PlayerState.Live)
            {
                return false;
            }

            if (target != null && StraightPathToTarget )
            {
                return false;
            }

            // Both samples are flattened to y = 0, so jumping or falling does not count as
            // progress; Update refreshes lastCheckStuckVector every 3 s, so the comparison spans
            // between 0 and 3 s of movement.
            currentCheckStuckVector = transform.position;
            currentCheckStuckVector.y = 0f;
            lastCheckStuckVector.y = 0f;
            return Get.IsInRange(currentCheckStuckVector, lastCheckStuckVector, .65f);
        }
    }

    private Vector3 directionDesired;

    private Vector3 lastCheckStuckVector;
    private Vector3 currentCheckStuckVector;
    private float lastCheckStuckTime;

    /// <summary>
    /// Called at random from Update. Each call with a live target flips IsFiring, so firing
    /// switches on and off in turn; a target missing from playersDict is left alone.
    /// </summary>
    void AttempShootAtTarget()
    {
        if (!myPlayerManager)
        {
            return;
        }
        if ( target && CPlayerManager.playersDict.ContainsKey( target ) )
        {
            if ( CPlayerManager.playersDict[target].state == PlayerState.Live )
            {
                myPlayerManager.IsFiring = !myPlayerManager.IsFiring;
            }
            else
            {
                // The target is dropped as soon as it is no longer live.
                target = null;
                myPlayerManager.IsFiring = false;
            }
        }
    }

    /// <summary>
    /// Coroutine that pushes the bot for amountToForce seconds of frame time along the horizontal
    /// direction to mPosition, which is fixed when it starts; SimpleMove takes a speed per second
    /// and adds gravity itself.
    /// </summary>
    IEnumerator ForceToDirection( Vector3 mPosition, float amountToForce )
    {
        Vector3 _desiredDirection = Get.DirectionTo( transform, mPosition );
        _desiredDirection.y = 0f;
        while ( amountToForce > 0 )
        {
            if ( charControl != null )
            {
                charControl.SimpleMove( _desiredDirection * speed );
                amountToForce -= Time.deltaTime;
            }
            yield return 0;
        }
    }

    /// <summary>
    /// Unlike Update this has no master-client check. While the bot is live it feeds the x and z of
    /// the direction to the agent's steering target into TryMovement; m_Agent must be set here.
    /// </summary>
    void FixedUpdate()
    {
        if ( myPlayerManager != null && myPlayerManager.state != PlayerState.Live )
        {
            return;
        }

        Vector3 directionDesired = Get.DirectionTo(transform, m_Agent.steeringTarget);
        TryMovement( directionDesired.x, directionDesired.z );
    }

    public Vector3 moveAxis;

    void Update()
    {
        // Only the master client plans and decides for bots; other clients return here.
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        if (myPlayerManager != null && myPlayerManager.state != PlayerState.Live)
        {
            return;
        }

        // Reference position for isStuck, refreshed every 3 s.
        if ( Get.IntervalElapsedSince( lastCheckStuckTime, 3f ) )
        {
            lastCheckStuckVector = transform.position;
            lastCheckStuckTime = Time.time;
        }


        // Every 5 s, a bot with no NavMesh point within 5 units (see foundNavMeshCloseEnough) is
        // warped to a random isolated floor position for its team.
        if ( Get.IntervalElapsedSince( lastCheckedSuperConfused, 5f ) )
        {
            lastCheckedSuperConfused = Time.time;
            if ( !foundNavMeshCloseEnough( transform.position ) )
            {
                m_Agent.Warp( WhatTheBox.SpawnPoint.GetRealRandomIsolatedFloorPos( (byte)myPlayerManager.Team ) );
            }
        }
        
        

        if ( m_Agent != null )
        {
            // The agent's simulated position drifts from the transform because the
            // CharacterController moves the bot. When they are more than 2 units apart the agent
            // is warped to the transform, and every frame nextPosition is set to it so paths start
            // where the bot really is.
            if ( Get.DistanceTo( m_Agent.nextPosition, transform.position ) > 2f )
            {
                Debug.Log( m_Agent.nextPosition + Get.ColorString( " Wrong! ", Color.red ) + " " + transform.position );
                m_Agent.Warp( transform.position );
            }

            m_Agent.nextPosition = transform.position;

            // Avoidance and stuck handling run once a second.
            if ( Get.IntervalElapsedSince( lastUpdatedAvoidance, 1f ) )
            {
                // A stuck bot with no target first gets a new destination; it is then pushed
                // toward the steering target for one second and told to jump.
                if ( isStuck && myPlayerManager != null  )
                {
                    if ( target == null )
                    {
                        GetNewDestination();
                    }
                    StartCoroutine( ForceToDirection( m_Agent.steeringTarget, 1f ) );
                    myPlayerManager.Jump();
                }

                if ( !isStuck )
                {
                    lastTimeWasntStuck = Time.time;
                }

                lastUpdatedAvoidance = Time.time;
                directionDesired = FindIdealDirection( Get.DirectionTo( transform, m_Agent.steeringTarget ) );
                // lastTimeWasntStuck is refreshed on every check that is not stuck, so this warp
                // happens only after more than 5 s of consecutive stuck checks; resetting it
                // afterwards starts the next 5 s window.
                if ( Get.IntervalElapsedSince( lastTimeWasntStuck, 5f ) )
                {
                    m_Agent.Warp( WhatTheBox.SpawnPoint.GetRealRandomIsolatedFloorPos( (byte)myPlayerManager.Team ) );
                    lastTimeWasntStuck = Time.time;
                }
            }

            // Within 6 units of the target, or with a clear line to it, the bot faces the target
            // directly; otherwise it faces the next corner of the agent's path.
            if ( target != null )
            {
                if ( Get.DistanceTo( target, transform ) < 6f || StraightPathToTarget )
                {
                    directionDesired = Get.DirectionTo( transform, target.position );
                }
                else
                    directionDesired = Get.DirectionTo( transform, m_Agent.steeringTarget );
            }
            else
                directionDesired = Get.DirectionTo(transform, m_Agent.steeringTarget);
           
            // Only the yaw of the look rotation is kept, so the bot stays upright. The blend
            // factor is Time.deltaTime * rotationSpeed: at 10 with a 0.02 s frame it closes 20% of
            // the remaining angle each frame.
            Quaternion lookRotation = Quaternion.LookRotation(Get.DirectionTo(transform.position, transform.position + directionDesired * 5f), Vector3.up);
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0f, lookRotation.eulerAngles.y, 0f), Time.deltaTime * rotationSpeed);
        }

        // Any call to GetNewDestination resets lastTimePickedDestination, so this runs only after
        // 15 s with no other pick.
        if ( Get.IntervalElapsedSince( lastTimePickedDestination, 15f ) )
        {
            GetNewDestination();
        }
       
        // The debug label is shown exactly when DoDebug is on, and its text is rebuilt every 0.5
        // s.
        if ( DoDebug != debugText.gameObject.activeInHierarchy )
        {
            debugText.gameObject.SetActive( DoDebug );
        }

        if ( DoDebug && Get.IntervalElapsedSince(lastTimeDebugged, .5f) )
        {
            lastTimeDebugged = Time.time;
            // Shows the target name, cyan with a clear line and white otherwise, then its
            // distance; STUCK follows when it applies, then each viewed player, green when counted
            // as moving.
            string debugString = target != null ? (StraightPathToTarget ? Get.ColorString(target.name, Color.cyan) : Get.ColorString(target.name, Color.white)) + " " + Get.DistanceTo(transform, target) : "Null Target ";

            if ( isStuck )
            {
                debugString += Get.ColorString( "STUCK", Color.red ) + Environment.NewLine;
            }

            foreach(Transform viewTransform in CurrentlyInView )
            {
                if ( CPlayerManager.playersDict.ContainsKey( viewTransform ) )
                {
                    CPlayerManager manager = CPlayerManager.playersDict[viewTransform];
                    if ( ViewedMoving.Contains( manager ) )
                    {
                        debugString += Get.Sized( Get.ColorString( viewTransform.name, Color.green ), 9 );
                    }
                    else
                        debugString += Get.Sized( viewTransform.name, 9 );
                }
            }

            if (debugText != null)
            {
                debugText.text = debugString;
            }
        }

        

        // Target selection runs every 0.3 s.
        if ( Get.IntervalElapsedSince( lastTimeCheckedIfMoving, 0.3f ) )
        {
            float checkRemainingDistance = m_Agent.remainingDistance;
            // remainingDistance is Infinity while it is unknown; only a complete path with less
            // than 5 units left counts as arrival and triggers a new pick.
            if ( checkRemainingDistance != Mathf.Infinity && m_Agent.pathStatus == NavMeshPathStatus.PathComplete && m_Agent.remainingDistance < 5f )
            {
                GetNewDestination();
            }

            // When there are movers but no target, GetNewDestination picks one.
            if ( target == null && ViewedMoving.Count > 0 )
            {
                GetNewDestination();
            }


            // With a target, the destination is refreshed to its current position; with several
            // movers, GetNewDestination first switches to the nearest.
            if (target)
            {
                if ( ViewedMoving.Count > 1 )
                {
                    GetNewDestination();
                    GetTargetDestination();
                }
                else
                    GetTargetDestination();
            }

            // The target is dropped only when it has not been in view for 5 s and no movers
            // remain; the bot then wanders.
            if ( target != null && Get.IntervalElapsedSince( lastTimeSawMoving, 5 ) && ViewedMoving.Count == 0 )
            {
                target = null;
                GetNewDestination();

            }

            lastTimeCheckedIfMoving = Time.time;
            // A viewed player counts as moving if it moved within the last 0.4 s and is live. In
            // team mode teammates are skipped entirely, and that includes refreshing
            // lastTimeSawMoving.
            foreach ( Transform checkMoveTransform in CurrentlyInView )
            {
                if ( CPlayerManager.playersDict.ContainsKey( checkMoveTransform ) )
                {
                    CPlayerManager manager = CPlayerManager.playersDict[checkMoveTransform];
                    if ( CGameManager.Instance != null && CGameManager.Instance.TeamMode )
                    {
                        
                        if ( manager.Team != myPlayerManager.Team )
                        {
                            if ( !Get.IntervalElapsedSince( manager.lastTimeMoved, 0.4f ) && manager.state == PlayerState.Live )
                            {
                                ViewedMoving.Add( manager );
                            }
                        

                            if ( target == manager.transform )
                            {
                                lastTimeSawMoving = Time.time;
                            }

                        }

                    }
                    else
                    {
                        if ( !Get.IntervalElapsedSince( manager.lastTimeMoved, 0.4f ) && manager.state == PlayerState.Live )
                        {
                            ViewedMoving.Add( manager );
                        }

                        if ( target == manager.transform )
                        {
                            lastTimeSawMoving = Time.time;
                        }

                    }
                }
            }
            
            // The scratch list is emptied before each pass.
            if ( removeFromMoving.Count > 0 )
            {
                removeFromMoving.Clear();
            }
            ViewedMoving.RemoveWhere( m => m == null );
            foreach ( CPlayerManager manager  in ViewedMoving )
            {
                // Movers are dropped when they leave view or are no longer live; destroyed
                // ones were dropped just above.
                if ( ( manager != null && !CurrentlyInView.Contains( manager.transform ) ) || manager != null && manager.state != PlayerState.Live )
                {
                    removeFromMoving.Add( manager );
                }
            }

            if ( removeFromMoving.Count > 0 )
            {
                for ( int i = 0; i < removeFromMoving.Count; i++ )
                {
                    // Losing the target also stops firing, so the bot does not keep shooting at
                    // someone it no longer tracks.
                    if ( target == removeFromMoving[i].transform )
                    {
                        target = null;
                        if ( myPlayerManager != null )
                        {
                            myPlayerManager.IsFiring = false;
                        }
                        
                    }
                    ViewedMoving.Remove( removeFromMoving[i] );
                }
            }
        }

        // Every 3 seconds the bot decides, with a 40% chance, to toggle firing.
        if ( Get.IntervalElapsedSince( lastTimeDecidedToShoot, 3f ) )
        {
            lastTimeDecidedToShoot = Time.time;
            if ( UnityEngine.Random.value < 0.4f )
            {
                AttempShootAtTarget();
            }
        }
    }


    /// <summary>
    /// With movers present this only sets target, and Update's 0.3 s scan then calls
    /// GetTargetDestination. With several movers the nearest wins: movers at 8 and 3 units end with
    /// the 3-unit one, and a tie goes to whichever the set enumerates first because of the strict
    /// &lt;. A single mover simply becomes the target, and with none the bot wanders. Any change of
    /// target turns firing on.
    /// </summary>
    public void GetNewDestination()
    {
        lastTimePickedDestination = Time.time;
        if ( ViewedMoving.Count > 1 )
        {
            float closestDistance = Mathf.Infinity;
            foreach(CPlayerManager managerCheck in ViewedMoving ){
                if ( Get.DistanceTo( managerCheck.transform, transform ) < closestDistance )
                {
                    if ( target != managerCheck.transform )
                    {
                        target = managerCheck.transform;
                        if ( myPlayerManager != null )
                        {
                            myPlayerManager.IsFiring = true;
                        }
                    }

                    closestDistance = Get.DistanceTo( managerCheck.transform, transform );
                }
            }
        }
        else if ( ViewedMoving.Count == 1 )
        {
            foreach ( CPlayerManager managerCheck in ViewedMoving )
            {
                if ( target != managerCheck.transform )
                {
                    target = managerCheck.transform;
                    if ( myPlayerManager != null )
                    {
                        myPlayerManager.IsFiring = true;
                    }
                }
            }
        }
        else
            Wander();

        return;
    }

    /// <summary>
    /// Requires target to be set. The agent is sent to the nearest NavMesh point within 100 units
    /// of the target, or to the raw position if none is found; desiredShootPosition is the target's
    /// position jittered by up to 0.4 units in any direction.
    /// </summary>
    public void GetTargetDestination()
    {
        Vector3 targetPos = target.position;
        NavMeshHit hit;
        if (NavMesh.SamplePosition(targetPos, out hit, 100, NavMesh.AllAreas))
        {
            targetPos = hit.position;
        }
        desiredShootPosition = target.position;
        desiredShootPosition += UnityEngine.Random.insideUnitSphere * 0.4f;
        m_Agent.destination = targetPos;
    }

    /// <summary>
    /// True only when a NavMesh point exists within 100 units and lies less than 5 units away; a
    /// bot 7 units above the nearest walkable surface gets false.
    /// </summary>
    public bool foundNavMeshCloseEnough( Vector3 _testPos )
    {
        NavMeshHit hit;
        if (NavMesh.SamplePosition( _testPos, out hit, 100, NavMesh.AllAreas))
        {
            if ( Get.DistanceTo(_testPos, hit.position ) < 5 )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Throttled to once per 0.5 s. The destination is the ground position of an isolated spawn
    /// point, snapped onto the NavMesh when a point lies within 100 units.
    /// </summary>
    public void Wander()
    {
        if ( Get.IntervalElapsedSince( lastTimeWander, .5f ) )
        {
            lastTimeWander = Time.time;
            Debug.Log("Wandering!");
            Vector3 newDestination = SpawnPoint.GetIsolatedSpawnPoint( 0 ).GetGroundPosition(0f);
            NavMeshHit hit;
            if (NavMesh.SamplePosition(newDestination, out hit, 100, NavMesh.AllAreas))
            {
                newDestination = hit.position;
            }

            m_Agent.destination = newDestination;
        }
    }

    private float lastTimeNotInfinity;

    /// <summary>
    /// Start time of the 3 s window for the random firing decision in Update.
    /// </summary>
    private float lastTimeDecidedToShoot;

    /// <summary>
    /// Takes a direction, not a point. With nothing within avoidanceDistance straight ahead, that
    /// direction is returned unchanged. Otherwise 11 flat rays are cast at 36-degree steps, and the
    /// result is the unblocked direction whose tip lies nearest the tip of the desired direction,
    /// or the desired direction itself if every ray is blocked. A desired +z (90 degrees) lies
    /// equally close to 72 and 108; with both clear 72 wins, because only a strictly smaller
    /// distance replaces the best.
    /// </summary>
    private Vector3 FindIdealDirection(Vector3 desiredDestination)
    {
        float angle = 0;
        idealDirectionDestination = desiredDestination;
        forwardDirectionDestination = transform.position + desiredDestination;

        RaycastHit hit;
        Physics.Raycast(transform.position, transform.forward, out hit, avoidanceDistance);

        if ( hit.transform != null )
        {
            Debug.DrawLine(transform.position, hit.point, Color.magenta);
        }
        else
        {
            Debug.DrawLine(transform.position, transform.position + transform.forward * 2, Color.cyan);
            idealDirectionDestination = desiredDestination;
            return desiredDestination;
        }

        float closestDistance = Mathf.Infinity;

        for (int i = 0; i <= 10; ++i)
        {
            angle = i * 36;

            Vector3 directionD = new Vector3();
            // Mathf.Cos and Mathf.Sin take radians, so i*36 degrees is converted first.
            directionD.x = Mathf.Cos(angle * Mathf.Deg2Rad);
            directionD.z = Mathf.Sin(angle * Mathf.Deg2Rad);

            directionD.y = 0f;

            if (Physics.Raycast(transform.position, directionD , out hit, avoidanceDistance))
            {
                Debug.DrawLine(transform.position, hit.point, Color.red);
                continue;
            }
            else
                Debug.DrawLine(transform.position, transform.position + directionD * 2f, Color.green);

            testDirectionDestination = transform.position + directionD;

            float newDistance = Get.DistanceTo(testDirectionDestination, forwardDirectionDestination);
            if (newDistance < closestDistance)
            {
                closestDistance = newDistance;
                idealDirectionDestination = directionD;

            }
        }

        
        Debug.DrawLine(transform.position + transform.up, transform.position + transform.up + idealDirectionDestination * 2f, Color.cyan);
        return idealDirectionDestination;
    }

    #region LosPro IObserverCallbacks

    /// <summary>
    /// Called when a target is detected.
    /// </summary>
    public void OnTargetCameIntoRange(SightTargetInfo info)
    {

    }

    /// <summary>
    /// Called when a target is out of detection range.
    /// </summary>
    public void OnTargetWentOutOfRange(SightTargetInfo info)
    {
        // Leaving range, stopping detection and losing sight all remove the target from
        // CurrentlyInView in the same way; the bot's own transform is ignored.
        if ( info.target != null )
        {
            if ( info.target.transform != transform )
            {
                if ( CurrentlyInView.Contains( info.target.transform ) )
                {
                    CurrentlyInView.Remove( info.target.transform );
                }
            }
        }
    }

    /// <summary>
    /// Called when a target that's currently being tried to be detected is destroyed.
    /// </summary>
    public void OnTargetDestroyed(SightTargetInfo info)
    {

    }

    /// <summary>
    /// Called when the user tries to detect a target.
    /// </summary>
    public void OnTryingToDetectTarget(SightTargetInfo info)
    {
    }

    /// <summary>
    /// Currently detecting a target.
    /// </summary>
    public void OnDetectingTarget(SightTargetInfo info)
    {

    }

    /// <summary>
    /// Called when the user has detected a ray hit on the target.
    /// </summary>
    public void OnDetectedTarget(SightTargetInfo info)
    {
        // A newly detected player that is already moving joins ViewedMoving at once instead of
        // waiting for the 0.3 s scan; transforms already in view fail the Contains test and are
        // not rechecked here.
        if ( info.target != null )
        {
            if ( info.target.transform != transform )
            {
                if ( !CurrentlyInView.Contains( info.target.transform ) )
                {
                    CurrentlyInView.Add( info.target.transform );
                    if ( CPlayerManager.playersDict.ContainsKey( info.target.transform ) )
                    {
                        CPlayerManager manager = CPlayerManager.playersDict[info.target.transform];
                        if ( manager.isMoving )
                        {
                            ViewedMoving.Add( manager );
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called when a user is detecting, but lost it's target.
    /// </summary>
    public void OnStopDetectingTarget(SightTargetInfo info)
    {
        if ( info.target != null )
        {
            if ( info.target.transform != transform )
            {
                if ( CurrentlyInView.Contains( info.target.transform ) )
                {
                    CurrentlyInView.Remove( info.target.transform );
                }
            }
        }
    }

    /// <summary>
    /// Called when an object that was detected, lost it's visibility and can't be seen anymore.
    /// </summary>
    public void OnUnDetectedTarget(SightTargetInfo info)
    {
        if ( info.target != null )
        {
            if ( info.target.transform != transform )
            {
                if ( CurrentlyInView.Contains( info.target.transform ) )
                {
                    CurrentlyInView.Remove( info.target.transform );
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Horizontal part of velocity; the setter leaves velocity.y alone, so jump and gravity speed
    /// survive changes to horizontal speed.
    /// </summary>
    private Vector3 moveVelocity
	{
		get {
			return new Vector3(velocity.x, 0f, velocity.z);
		}
		set {
			velocity.x = value.x;
			velocity.z = value.z;
		}
	}

    public ObscuredFloat jumpForce = 12.0f;
    public ObscuredFloat gravity = 30.0f;

    public ObscuredBool isMoving = false;
    public ObscuredFloat acceleration = 35f;
    public ObscuredFloat deceleration = 45f;

    /// <summary>
    /// Builds a flat axis from h and v and normalizes it, so (3, 0, 4) becomes (0.6, 0, 0.8); a
    /// near-zero axis becomes exactly zero, which TryApplyMovement reads as not moving. Nothing
    /// happens while canMove is false.
    /// </summary>
    public void TryMovement(float h, float v)
	{
        if (!canMove)
        {
            return;
        }
        
        moveAxis = new Vector3(h, 0, v);
		moveAxis.y = 0f;

		if (!Get.Approximately(moveAxis, Vector3.zero))
		{
			moveAxis.Normalize();
		}
		else
		{
			moveAxis = Vector3.zero;
		}
		
		TryApplyMovement(); 
	}


    public bool TryApplyMovement()
	{
		isMoving = moving;
		if (moving)
		{
			// Calculate how close the moveAxis is to forward
			float moveAxisForwardAmount = (Vector3.Dot(moveAxis, transform.forward) + 1) / 2;
			// As the axis gets closer to the forward vector increase the forward move velocity
			moveAxisForwardAmount += 1f * (1f - moveAxisForwardAmount);

			// After the two lines above the factor is always 1: sideways input gives a dot of 0,
			// so (0 + 1) / 2 = 0.5 and 0.5 + 1 * 0.5 = 1. The target speed is therefore speed in
			// any direction.
			float moveSpeed = speed;
			// Horizontal velocity moves toward the target by acceleration * deltaTime per step:
			// with speed 5, acceleration 35 and a 0.02 s step that is 0.7 per step, so full speed
			// from rest takes about 8 steps.
			moveVelocity = Vector3.MoveTowards(moveVelocity, moveAxis * moveSpeed * (moveAxisForwardAmount), (float)acceleration * Time.deltaTime);


			if ( charControl == null )
			{
				charControl = GetComponent<CharacterController>();
			}


			// With no target, or one beyond 6 units, the bot moves forward. Within 5 units with a
			// clear line it moves backward along the same velocity. In every other case (5 to 6
			// units, or blocked within 6) no Move call is made this step.
			if ( target == null || ( target != null && Get.DistanceTo(transform, target) > 6f ) )
			{
				charControl.Move(velocity * Time.deltaTime );
			}
			else if ( StraightPathToTarget && Get.DistanceTo( transform, target ) < 5f )
			{
				charControl.Move(velocity * Time.deltaTime * -1f );
			}


            return true;
        }
		else {
			// When not moving, horizontal speed decays at deceleration per second, so 45 * 0.02 =
			// 0.9 per 0.02 s step; once it is about zero, only the vertical velocity is applied.
			moveVelocity = Vector3.MoveTowards(moveVelocity, Vector3.zero, (float)deceleration * Time.deltaTime);


			if ( charControl == null )
			{
				charControl = GetComponent<CharacterController>();
			}
			if ( !Get.Approximately( moveVelocity, Vector3.zero ) )
			{
				charControl.Move(velocity * Time.deltaTime);
			}
			else
				charControl.Move(new Vector3(0, velocity.y, 0) * Time.deltaTime);
        }
        
        return false;
    }

	private bool moving
	{
		get
        {
            return !Get.Approximately( moveAxis, Vector3.zero );
        }
	}

    /// <summary>
    /// Both capsule points are equal, so this sweeps a sphere of 95% of the controller radius 0.33
    /// units down from the controller centre. Only a hit on groundLayers counts, and it stores the
    /// ground normal; every other case returns false. Without a CharacterController the bot counts
    /// as grounded.
    /// </summary>
    public bool IsGrounded()
    {
        if ( charControl == null )
        {
            return true;
        }

		bool grounded = false;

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

	/// <summary>
	/// Lowers vertical speed by gravity per second and caps fall speed at 30: with gravity 30 and
	/// 0.02 s steps it loses 0.6 per step and reaches the cap after about 1 s from rest.
	/// </summary>
	public void addGravity()
	{
        if (charControl == null)
        { 
            return;
        }

        velocity.y -= (float)gravity * Time.deltaTime;
		if ( velocity.y < -30f)
		{
			velocity.y = -30f;
		}
	}

	/// <summary>
	/// Sets vertical speed to jumpForce only when grounded and canJump is true; TryApplyMovement
	/// then carries velocity.y into the controller moves.
	/// </summary>
	public void Jump()
	{
        if ( !IsGrounded() )
        {
            return;
        }

        if ( !canJump )
        {
            return;
        }

		float addedJumpForce = (float)jumpForce;
		addedJumpForce = (float)this.jumpForce;
        velocity.y = addedJumpForce;
    }

    private float lastTimeTriedJump;

    /// <summary>
    /// Time of the last once-per-second avoidance pass in Update.
    /// </summary>
    private float lastUpdatedAvoidance;
}
