/*
 * Runs one networked box player, whether it is the local human, a remote copy or an AI, from spawn
 * through death and respawn. It covers movement, gun and knife attacks, health regeneration, idle
 * stickers, scoring and per-player UI. Every instance registers in shared static lists when
 * enabled; the team totals, master lookup and unstick checks read those lists. The owning client
 * reads input in Update, applies gravity and movement in FixedUpdate, and streams health and state
 * every tick plus a fuller snapshot every 0.33 seconds. Receivers replay state changes by calling
 * Born or Die. Damage, kills, fire transfer, chat and alerts travel as Photon RPCs. Gameplay
 * values tuned on the master are copied by others through SetMasterVariables once changedVariables
 * is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Crosstales.BadWord;
using DG.Tweening;
using Photon;
using Steamworks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using MovementEffects;
using CodeStage.AntiCheat.ObscuredTypes;
using Rewired;
using Rewired.ComponentControls.Effects;

namespace WhatTheBox {
	/// <summary>
	/// Main player manager
	/// </summary>
	public class CPlayerManager : PunBehaviour, IPunObservable{
		/// <summary>
		/// Local human player: set in Start and again in Born for the owned, non-AI instance. Other
		/// instances compare their Team against it to decide whether to show teammate labels.
		/// </summary>
		public static CPlayerManager myPlayer;
		/// <summary>
		/// Backing cache for masterPlayer. It is filled lazily by the getter, by Start when the
		/// room is customized, and by UpdateMasterCheck each second.
		/// </summary>
		private static CPlayerManager _masterPlayer;
		/// <summary>
		/// Maps a player's transform back to its manager. Entries are added in OnEnable and removed
		/// in OnDisable, and at most one entry exists per transform.
		/// </summary>
		public static Dictionary<Transform, CPlayerManager> playersDict = new Dictionary<Transform, CPlayerManager>();
		/// <summary>
		/// Holds every enabled instance, AI included. Team totals, GetPlayerFromID and the unstick
		/// checks iterate this list.
		/// </summary>
		public static List<CPlayerManager> playersList = new List<CPlayerManager>();
		/// <summary>
		/// Like playersList but without AI instances, maintained by the same OnEnable/OnDisable
		/// pair.
		/// </summary>
		public static List<CPlayerManager> realPlayersList = new List<CPlayerManager>();
		public static List<CPlayerManager> enemyAIList = new List<CPlayerManager>();
        private float lastTimeFireScoreTick = 0f;

		/// <summary>
		/// Updated on every scene load. While it equals "Reload", SetVisual does nothing and Update
		/// zeroes velocity.
		/// </summary>
		public static string ActiveSceneName = "";
		public static bool debugStuff = false;
		/// <summary>
		/// Read from the room property "penalties" in GetCustomProperties. When false, Update skips
		/// HandleStickers entirely.
		/// </summary>
		public static bool campingPenalties = true;
		/// <summary>
		/// Read from the room property "customized".
		/// </summary>
		public static bool customizeRoom = false;

		[Tooltip("The local player instance. Use this to know if the local player is represented in the Scene")]
		public static GameObject LocalPlayerInstance;
		
		CharacterController _charControl;
		
		/// <summary>
		/// MaxHealth is the refill target. Born sets Health to MaxHealth, so Health's own
		/// initializer only matters before the first spawn.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt MaxHealth = 5;
		[Tooltip("The current Health of our player")]
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt Health = 10;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool canReload = true;
		
		[HideInInspector]
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool changedVariables = false;
		[HideInInspector]
		public int MasterMaxHealth = 3;
		[HideInInspector]
		public int MasterMaxAmmo = 5;
		[HideInInspector]
		public float MasterPlayerSpeed = 7f;
		[HideInInspector]
		public float MasterReloadTime = 1f;
		[HideInInspector]
		public float MasterJumpForce;
		[HideInInspector]
		public float MasterGravity = 30f;
		[HideInInspector]
		public float MasterShootCooldown = 0.75f;
		[HideInInspector]
		public float MasterBulletSpeed = 50f;

		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt Ammo = 5;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt maxAmmo = 5;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredByte Team = 0; //0 is no team, 1 is blue, 2 is red

		float lastTimeReloaded;
		/// <summary>
		/// Set by Reload and cleared in UpdateMine once ReloadTime has elapsed. Switching weapons
		/// or respawning also clears it, which cancels a reload in progress.
		/// </summary>
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredBool Reloading = false;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat ReloadTime = 1F;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat jumpForce = 12F;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool canShoot = true;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool canKnife = true;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool canJump;

		/// <summary>
		/// Time of the last one-point health regeneration tick. Together with HealthRegenCooldown,
		/// it spaces out regeneration in UpdateMine.
		/// </summary>
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat lastHealthRegenTick;
		/// <summary>
		/// Ensures only one random tip is chosen per death; Born resets it.
		/// </summary>
		private bool clickToSpawnTip;
		public bool Spectating = false;

		/// <summary>
		/// h and v are the raw movement axes written by ProcessInputs and consumed by TryMovement
		/// in FixedUpdate. Update forces both to 0 during a restart so the player stops.
		/// </summary>
		public float h;
		public float v;
		public Vector3 moveAxis;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat acceleration = 35.0f;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat deceleration = 45.0f;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat gravity = 30.0f;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat shootCooldown = 0.75f;
		Vector3 distanceCheck1;
		Vector3 distanceCheck2;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool canMove = true;
		/// <summary>
		/// Base horizontal speed. TryApplyMovement multiplies it by 1.25 while holding the knife
		/// and by 0.75 while carrying a flag.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat vel = 3;
		/// <summary>
		/// Written by the owner in TryApplyMovement and streamed to others. It drives the "Moving"
		/// animator flag, and on remote copies it refreshes lastTimeMoved.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool isMoving = false;

		Animator anim;
		
		[NonSerialized]
		private bool initialized = false;
		private Camera mCamera;
		private Transform _debugSphere;
		
		/// <summary>
		/// Combined velocity fed to CharacterController.Move. Its x and z come from moveVelocity,
		/// and y comes from addGravity and Jump.
		/// </summary>
		Vector3 velocity;
		public ulong playerSteamID = 0;
		public Transform EffectDeath;
		public Transform EffectHurt;
		public Transform GunSpawnPoint;
		public Transform muzzleFlashPoint;
		public Transform MuzzleFlashPrefab;
		public CBullet BulletPrefab;
		public Transform ExclamationPrefab;
		public NameShower nameShowerPrefab;
		/// <summary>
		/// Seconds after lastTimeSpawned during which Die and RPCTakeDamage return early.
		/// </summary>
		public float spawnInvulnerability = 1.5f;
		public SpriteRenderer[] stickers;
		public GameObject liveBox;
		public GameObject deadBox;
		public Transform KnifeCheckDmgPoint;
		public GameObject liveBoxRenderer;
		public Animator BoxCutterAnim;
		private MeshRenderer boxCutterMeshRenderer;
		public ParticleSystem FireParticle;
		public bool isEnemyAI;
		public EnemyAI enemyAI;
		private Player player;
		public PlayerState state;
		public CostumeType costumeType;
		public byte costume;
		public byte showingCostume;
		/// <summary>
		/// Indexed by SetCostume, which activates only the matching entry.
		/// </summary>
		public GameObject[] boxCostumes;
		public bool pickTeamNextRound;
		
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt CurrentWeapon = 1; // 0 knife, 1 gun
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat HealthRegenCooldown = 5f;
		public bool IsFiring;
		public bool IsOnFire;
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt killStreak = 0;
		public PlayerManagerEvent TakeDamageEvent = new PlayerManagerEvent();
		float distToGround;
		public Color JuggerBoxFXColor = Color.green;
		float lastFired;
		float lastExclamation;
		/// <summary>
		/// Number of idle stickers to show, from 0 to 5. The owner computes it in HandleStickers;
		/// remote copies receive it through the stream.
		/// </summary>
		public int lastStickerShown;

		/// <summary>
		/// The spawn prompt countdown in SetVisual is measured from this. Start and LevelWasLoaded
		/// set it six seconds back so the prompt is available at once.
		/// </summary>
		[HideInInspector] public float lastTimeDied;
		float lastTimeInput = 0f;
		[HideInInspector] public float lastTimeMoved = 0f;
		float lastTimeSentFullInfo = 0;
		[HideInInspector] public float lastTimeSpawned = 0f;
		float lastCheckedStickers = 0f;
		[HideInInspector] public float lastTimeMovedMouse = 0f;
		float lastTimeChangedTeams;
		/// <summary>
		/// lastHitBy holds the aggressor's view ID, or -1 when nobody has hit this player since
		/// spawning.
		/// </summary>
		[HideInInspector] public float lastTimeHit = 0f;
		[HideInInspector] public int lastHitBy = -1;
		/// <summary>
		/// While this is less than about 0.25 to 0.5 seconds old, the player counts as holding the
		/// flag. In that window the weapon is forced to the knife, its mesh is hidden, and speed
		/// and jump are reduced.
		/// </summary>
		[HideInInspector] public float lastTimeHeldFlag;

		string prevName = "";
		
		float lastTimeDuckTapeStuckCheck = 0f;

		public GameObject teamNameGO;
		public TextMeshProUGUI teamNameText;
		public Image teamCircleVisual;
		public LayerMask groundLayers;
		public LayerMask movPlatformLayers;
		public LayerMask enemyLayers;
		public LayerMask shootableLayers;

		public int ping;
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _score = 0;
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _kills = 0;
		private CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _deaths = 0;
		public float lastKilled = 0f;
		public int killInLittleTime = 0; //To get "Double Kill", "Triple Kill", "Quad Kill", etc
		float lastTimePlayedCountdownSound = 0f;
		protected Timing _timing;
		private CameraManager cameraWork;
		float lastCameraRotY = 0f;
		/// <summary>
		/// Display names for AI instances. coloredSpecialName uses the entry at randomAIName, which
		/// Start picks for owned AI, whenever the photonView has no owner.
		/// </summary>
		private string[] AINames = new string[]{"[AI] Cardboard", "[AI] Boxer", "[AI] Boxxy", "[AI] Boxbot", "[AI] Boxent", "[AI] Cardboarder", "[AI] Boxlet", "[AI] Boxominom", "[AI] Boxal", "[AI] Boxhue", "[AI] Sir Boxalot"};
		int randomAIName;

		// Static reference to the master player
		public static CPlayerManager masterPlayer {
			// Scans only when the cache is empty or the cached object was destroyed, since Unity's
			// null check covers destroyed objects. It picks the instance whose owner is the master
			// client and returns null if none is found.
			get {
				if (_masterPlayer == null) {
					for (int i = 0; i < playersList.Count; i++) {
						if (playersList[i].photonView.owner != null && playersList[i].photonView.owner.isMasterClient)
							_masterPlayer = playersList[i];
					}
				}
				return _masterPlayer;
			}
			set { _masterPlayer = value; }
		}
		
		// Public property for caching on the CharacterController
		public CharacterController charControl{
			// Caches the CharacterController on first use. It returns null if the object has none,
			// and the movement code then fetches it again.
			get{
				if (_charControl != null) return _charControl;
				
				_charControl = GetComponent<CharacterController>();
				if(_charControl != null) return _charControl;
				
				return null;
			}
			set { _charControl = value; }
		}
		/// <summary>
		/// A value of 0 means no Steam ID is known. The stream sends the ID only when this is true,
		/// so receivers keep their previous value otherwise.
		/// </summary>
		public bool HasSteamId {
			get { return playerSteamID != 0; }
		}
		public bool isDev {
			// The special-name checks all require a known Steam ID before asking Get for the
			// player's status.
			get { return playerSteamID != 0 && Get.isDev(playerSteamID); }
		}
		public bool isSpecialRainbow {
			get { return playerSteamID != 0 && Get.isSpecialRainbow(playerSteamID); }
		}
		public bool isSpecialBlues {
			get { return playerSteamID != 0 && Get.isSpecialBlue(playerSteamID); }
		}
		public Transform debugSphere{
			get{
				// Built on first use with its collider removed, so the primitive cannot block the
				// raycasts it visualizes. It is positioned only when debugStuff is on inside the
				// editor.
				if (_debugSphere == null) {
					var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
					Destroy(sphere.GetComponent<SphereCollider>());
					sphere.GetComponent<MeshRenderer>().material = null;
					_debugSphere = sphere.transform;
				}
				return _debugSphere;
			}
		}
		
		public Camera MainCamera {
			// Caches Camera.main, which is looked up again if the camera is destroyed.
			get { if(mCamera == null) mCamera = Camera.main; return mCamera; }
		}
		/// <summary>
		/// Counts enabled players, AI included, whose Team is 1. Players with Team 0 are counted by
		/// neither team.
		/// </summary>
		public static int BluePlayers {
			get {
				int blue = 0;
				for (int i = 0; i < playersList.Count; i++) {
					if (playersList[i].Team == 1)
						blue++;
				}
				return blue;
			}
		}
		public static int RedPlayers {
			get {
				int red = 0;
				for (int i = 0; i < playersList.Count; i++) {
					if (playersList[i].Team == 2)
						red++;
				}
				return red;
			}
		}
		/// <summary>
		/// The team totals below sum Score, Kills or Deaths over playersList for team 2 (red) or
		/// team 1 (blue). For example, red players with scores 3 and 4 give RedTeamScore = 7.
		/// </summary>
		public static int RedTeamScore {
			get {
				int red = 0;
				for (int i = 0; i < playersList.Count; i++) {
					if (playersList[i].Team == 2)
						red += playersList[i].Score;
				}
				return red;
			}
		}
		public static int BlueTeamScore {
			get {
				int blue = 0;
				for (int i = 0; i < playersList.Count; i++) {
					if (playersList[i].Team == 1)
						blue += playersList[i].Score;
				}
				return blue;
			}
		}
		public static int RedTeamKills {
			get {
				int red = 0;
				for (int i = 0; i < playersList.Count; i++) {
					if (playersList[i].Team == 2)
						red += playersList[i].Kills;
				}
				return red;
			}
		}
		public static int BlueTeamKills {
			get {
				int blue = 0;
				for (int i = 0; i < playersList.Count; i++) {
					if (playersList[i].Team == 1)
						blue += playersList[i].Kills;
				}
				return blue;
			}
		}
		public static int BlueTeamDeaths {
			get {
				int total = 0;
				for (int i = 0; i < playersList.Count; i++) {
					if (playersList[i].Team == 1)
						total += playersList[i].Deaths;
				}
				return total;
			}
		}
		public static int RedTeamDeaths {
			get {
				int total = 0;
				for (int i = 0; i < playersList.Count; i++) {
					if (playersList[i].Team == 2)
						total += playersList[i].Deaths;
				}
				return total;
			}
		}

		/// <summary>
		/// The integer comparison means only a real change triggers a scoreboard rebuild. Assigning
		/// 3 when the score is already 3 does nothing.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt Score {
			get { return _score; }
			set {
				if ((int) _score != (int) value) {
					_score = value;
					CGameManager.UpdateScoreList();
				}
			}
		}
		/// <summary>
		/// Any change of value, up or down, refreshes the scoreboard. It also reports a kill to
		/// CGameManager.DidKill when the instance is the owned human player.
		/// </summary>
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt Kills {
			get { return _kills; }
			set {
				if ((int) _kills != (int) value) {
					_kills = value;
					CGameManager.UpdateScoreList();
					if (photonView.isMine && !isEnemyAI)
						CGameManager.Instance.DidKill();
				}
			}
		}
		public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt Deaths {
			get { return _deaths; }
			set {
				if ((int) _deaths != (int) value) {
					_deaths = value;
					CGameManager.UpdateScoreList();
				}
			}
		}

		/// <summary>
		/// Returns the Timing runner on this object, reusing an existing component or adding one if
		/// missing. KnifeAttack, WaitForRespawn and DucktTapeUnstuck run through it; each of them
		/// yields Time.time-based resume points.
		/// </summary>
		public MovementEffects.Timing timing {
			get {
				if (_timing != null)
					return _timing;

				if (_timing == null) {
					_timing = this.gameObject.GetComponent<Timing>();
					if (_timing != null)
						return _timing;
				}

				if (_timing == null) _timing = this.gameObject.AddComponent<Timing>();

				return _timing;
			}
		}
		
		/// <summary>
		/// Linear search by Photon view ID. It returns null when no enabled player has that ID, for
		/// example after the player has left.
		/// </summary>
		public CPlayerManager GetPlayerFromID(int _ID) {
			for (int i = 0; i < playersList.Count; i++) {
				if (playersList[i].photonView.viewID == _ID)
					return playersList[i];
			}
			return null;
		}
		/// <summary>
		/// Chooses which spawn group to use. It returns the player's Team only when both team mode
		/// and team spawns are on, and otherwise 0.
		/// </summary>
		public int SpawnTeam {
			get {
				if (CGameManager.Instance.TeamMode && CGameManager.Instance.UseTeamSpawns)
					return Team;
				return 0;
			}
		}

		/// <summary>
		/// Only the owning client reads its own Steam ID here; other clients learn it from the
		/// stream. Because of DontDestroyOnLoad, the object survives map changes, which is why
		/// LevelWasLoaded resets stats.
		/// </summary>
		void Awake() {
			if (photonView.isMine && SteamManager.Initialized && SteamUser.GetSteamID() != CSteamID.Nil)
				playerSteamID = SteamUser.GetSteamID().m_SteamID;

			if (!PhotonNetwork.offlineMode)
				BadWordManager.Filter.ReplaceCharacters = "#@#!$#@*";

			shake = GetComponent<Shake>();
			anim = liveBox.GetComponent<Animator>();
			// Set ten seconds in the past so ChangeTeam, which requires ten seconds since the last
			// change, works immediately.
			lastTimeChangedTeams = Time.time - 10;
			boxCutterMeshRenderer = BoxCutterAnim.GetComponent<MeshRenderer>();
			
			lastTimeInput = Time.time;
			lastTimeMoved = Time.time;
			lastCheckedStickers = Time.time;
			lastFired = Time.time;
			// Set one second back so the first OnPhotonSerializeView call already sends the full
			// snapshot.
			lastTimeSentFullInfo = Time.time - 1;

			if (photonView.isMine && !isEnemyAI) {
				LocalPlayerInstance = gameObject;
				CChat.messages = string.Empty;
			}

			distToGround = GetComponent<Collider>().bounds.extents.y;

			DontDestroyOnLoad(gameObject);
		}
		
		/// <summary>
		/// Only OneShot alters stats: it sets 1 health, 1 round and no reloading. Every other mode
		/// just re-enables reloading and the knife. Start calls this for the owned human before
		/// SetDefaultVariables, so the master copies record the mode-adjusted values.
		/// </summary>
		public void SetGameModeInfo() {
			switch (CGameManager.gameMode) {
				case GameMode.Deathmatch:
					canReload = true;
					canKnife = true;
					break;
				case GameMode.OneShot:
					MaxHealth = 1;
					Health = MaxHealth;
					HealthUI.SetHealthText(Health, false);
					maxAmmo = 1;
					Ammo = 1;
					if (photonView.isMine)
						AmmoUI.SetAmmoText(Ammo);
					canReload = false;
					break;
				case GameMode.SuperBox:
					canReload = true;
					canKnife = true;
					break;
				default:
					canReload = true;
					canKnife = true;
					break;
			}
		}
		
		/// <summary>
		/// Every input read in this class goes through Rewired player 0, including the reload
		/// button check that UpdateMine also runs for AI instances. Update defers this until
		/// ReInput.isReady.
		/// </summary>
		void Initialize() {
			player = ReInput.players.GetPlayer(0);
			initialized = true;
		}
		
		/// <summary>
		/// Pools for effects and bullets are created before anything can spawn them. The state
		/// starts as Unspawned, and SetVisual's spawn prompt or the AI delay then brings the player
		/// to Live.
		/// </summary>
		void Start() {
			EffectDeath.CreatePool();
			EffectHurt.CreatePool();

			canMove = true;
			BulletPrefab.CreatePool();
			lastFired = Time.time;

			cameraWork = gameObject.GetComponent<CameraManager>();
			this.state = PlayerState.Unspawned;
			
			// Six seconds back puts the 5.5-second gate in SetVisual already open. An unspawned
			// player therefore sees the countdown and auto-spawns at the 9.5-second mark, about
			// 3.5 seconds after Start, unless they press Fire first.
			lastTimeDied = Time.time - 6;
			lastHitBy = -1;
			Score = 0;
			Kills = 0;
			
			if (!isEnemyAI) {
				CGameManager.UpdateScoreList();

				if (cameraWork != null) {
					if (photonView.isMine)
						cameraWork.OnStartFollowing();
				}
				else {
					Debug.LogError("<Color=Red><b>Missing</b></Color> CameraWork Component on player Prefab.", this);
				}
				GetCustomProperties();
			}
			

			if (photonView.isMine) {
				if (!isEnemyAI) {
					myPlayer = this;

					if (CChat.instance != null && CGameManager.Instance != null) {
						CChat.ReceiveServerMessage("Room joined! " + Get.Colored(PhotonNetwork.room.name, Color.green) + " - " + Get.Colored(CGameManager.Instance.GetBoxPun(), Color.cyan));
						if (PhotonNetwork.isMasterClient)
							CChat.ReceiveServerMessage("You can switch maps by entering: /rotatemap");
						if (CGameManager.Instance.TeamMode)
							CChat.ReceiveServerMessage("You can type team-only messages by starting with: /t ");
						if (PhotonNetwork.playerName.ToLower().StartsWith("guest"))
							CChat.ReceiveServerMessage("To change your nickname type " + Get.Colored("/nick", Color.green) + Get.Colored(" new-name", Color.cyan));
					}
				}
				else {
					// Owned AI instances pick a display name and refresh the scoreboard one second
					// later so the name appears there.
					randomAIName = UnityEngine.Random.Range(0, AINames.Length);
					Invoke("DelayedUpdateScoreList", 1);
				}
			}

			// This instance is recorded as master only when its owner is the master client and the
			// room property "customized" is true; UpdateMasterCheck later sets it without that
			// condition.
			if (photonView.owner != null && photonView.owner.isMasterClient && CustomPropertyHelper.GetCustomProperty("customized", false) && !isEnemyAI) {
				masterPlayer = this;
				CChat.ReceiveServerMessage("To enable game customization send in chat: " + Get.Colored("/customize", Color.cyan));
			}
			
			if (photonView.isMine && !isEnemyAI) {
				SetGameModeInfo();
				SetDefaultVariables();
				AmmoUI.SetAmmoText(Ammo);
			}
			
			// Costume index 2 is forced on this map, both here and after every scene load.
			if (SceneManagerHelper.ActiveSceneName == "SnowyMountains")
				SetCostume(2);
			// Non-master human clients ask the master for the custom level by sending their own
			// view ID, so SendRequestForMap can reply to exactly that player.
			if (SceneManagerHelper.ActiveSceneName == "CustomLevel" &&
				 !PhotonNetwork.isMasterClient && !isEnemyAI) {
				Debug.Log(Get.ColorString("Sending request for custom map", Color.cyan));
				photonView.RPC("SendRequestForMap", PhotonTargets.MasterClient, photonView.viewID);
			}

			// AI instances switch straight to Live after two seconds without going through Born.
			if (photonView.isMine && isEnemyAI)
				StartCoroutine(AIDelaySpawn());
		}

		IEnumerator AIDelaySpawn() {
			yield return new WaitForSeconds(2f);
			state = PlayerState.Live;
		}

		/// <summary>
		/// Missing room keys leave the static settings unchanged. Present values are cast straight
		/// to bool.
		/// </summary>
		public void GetCustomProperties() {
			object value = null;
			object value2 = null;

			PhotonNetwork.room.customProperties.TryGetValue("penalties", out value);
			if (value != null)
				campingPenalties = (bool) value;

			PhotonNetwork.room.customProperties.TryGetValue("customized", out value2);
			if (value2 != null)
				customizeRoom = (bool) value2;
		}

		/// <summary>
		/// The owner maps idle time since lastTimeInput to a sticker count. Outside Deathmatch the
		/// thresholds are 5, 7.5, 10, 12.5 and 15 seconds; in Deathmatch they are 12.5, 15, 17.5,
		/// 20 and 25. For example, 16 idle seconds in Deathmatch give 2 stickers. Remote copies
		/// skip this step and only fade stickers to the streamed count.
		/// </summary>
		public void HandleStickers() {
			if (photonView.isMine) {
				if (Get.IntervalElapsedSince(lastTimeInput, CGameManager.gameMode != GameMode.Deathmatch ? 15f : 25f))
					lastStickerShown = 5;
				else if (Get.IntervalElapsedSince(lastTimeInput, CGameManager.gameMode != GameMode.Deathmatch ? 12.5f : 20f))
					lastStickerShown = 4;
				else if (Get.IntervalElapsedSince(lastTimeInput, CGameManager.gameMode != GameMode.Deathmatch ? 10f : 17.5f))
					lastStickerShown = 3;
				else if (Get.IntervalElapsedSince(lastTimeInput, CGameManager.gameMode != GameMode.Deathmatch ? 7.5f : 15f))
					lastStickerShown = 2;
				else if (Get.IntervalElapsedSince(lastTimeInput, CGameManager.gameMode != GameMode.Deathmatch ? 5f : 12.5f))
					lastStickerShown = 1;
				else
					lastStickerShown = 0;

				// No stickers are shown during a restart or while the player is not live.
				if (CGameManager.Restarting || state != PlayerState.Live)
					lastStickerShown = 0;
			}
			// Sticker i is visible when i + 1 <= lastStickerShown, so a count of 2 shows
			// stickers[0] and stickers[1]. A fade starts only when alpha is not already at its
			// target. DOKill stops any opposite fade first so two tweens never fight.
			for (int i = 0; i < stickers.Length; i++) {
				int currentIndex = i + 1;
				if (currentIndex <= lastStickerShown) {
					if (stickers[i].color.a < 0.999f) {
						stickers[i].DOKill();
						stickers[i].DOFade(1f, 0.35f);
					}
				}
				else {
					if (stickers[i].color.a > 0.001f) {
						stickers[i].DOKill();
						stickers[i].DOFade(0f, 0.35f);
					}
				}
			}
		}

		/// <summary>
		/// Runs only on the master client and writes into the master player's Master* fields.
		/// Integer stats are rounded up, so 2.1 becomes 3. Unknown names change nothing, but
		/// SetMasterVariables still runs.
		/// </summary>
		[PunRPC]
		public void RPCVariableChangeRequest(string variable, float amount) {
			if (PhotonNetwork.isMasterClient && masterPlayer != null) {
				switch (variable) {
					case "maxhealth":
						masterPlayer.MasterMaxHealth = Mathf.CeilToInt(amount);
						break;
					case "maxammo":
						masterPlayer.MasterMaxAmmo = Mathf.CeilToInt(amount);
						break;
					case "playerspeed":
						masterPlayer.MasterPlayerSpeed = amount;
						break;
					case "reloadtime":
						masterPlayer.MasterReloadTime = amount;
						break;
					case "jumpforce":
						masterPlayer.MasterJumpForce = amount;
						break;
					case "gravity":
						masterPlayer.MasterGravity = amount;
						break;
					case "shootcooldown":
						masterPlayer.MasterShootCooldown = amount;
						break;
					case "bulletspeed":
						masterPlayer.MasterBulletSpeed = amount;
						break;
				}
				SetMasterVariables();
			}
		}
		/// <summary>
		/// Any client can request a tuning change; the RPC is delivered to the master client only.
		/// </summary>
		public void VariableChangeRequest(string variable, float amount) {
			photonView.RPC("RPCVariableChangeRequest", PhotonTargets.MasterClient, variable, amount);
		}
		/// <summary>
		/// Marks the master's instance as changed. Until this is set, other players neither receive
		/// the Master* block in the stream nor copy it in Update.
		/// </summary>
		[PunRPC]
		public void RPCEnableCheat() {
			if (PhotonNetwork.isMasterClient && masterPlayer != null)
				masterPlayer.changedVariables = true;
		}
		public void EnableCheat() {
			photonView.RPC("RPCEnableCheat", PhotonTargets.MasterClient);
		}

		/// <summary>
		/// Seeds the Master* copies from this player's current stats and clears the changed flag,
		/// so an untouched master publishes its own defaults.
		/// </summary>
		public void SetDefaultVariables() {
			changedVariables = false;
			MasterMaxHealth = MaxHealth;
			MasterMaxAmmo = maxAmmo;
			MasterPlayerSpeed = vel;
			MasterReloadTime = ReloadTime;
			MasterJumpForce = jumpForce;
			MasterGravity = gravity;
			MasterShootCooldown = shootCooldown;
			MasterBulletSpeed = BulletPrefab.bulletSpeed;
		}

		/// <summary>
		/// Copies each master value that differs onto this player and mirrors it into this player's
		/// own Master* field. A health or ammo change also refills. For example, MaxHealth 5
		/// against master 8 gives MaxHealth 8 and Health 8. Bullet speed is only stored, because
		/// FireBullet applies it per bullet.
		/// </summary>
		public void SetMasterVariables() {
			if (masterPlayer == null) 
				return;
				
			if (MaxHealth != masterPlayer.MasterMaxHealth) {
				MaxHealth = masterPlayer.MasterMaxHealth;
				MasterMaxHealth = MaxHealth;
				Health = MaxHealth;
				HealthUI.SetHealthText(Health, false);
			}
			if (maxAmmo != masterPlayer.MasterMaxAmmo) {
				maxAmmo = masterPlayer.MasterMaxAmmo;
				MasterMaxAmmo = maxAmmo;
				Ammo = maxAmmo;
				if(photonView.isMine)
					AmmoUI.SetAmmoText(Ammo);
			}
			if (vel != masterPlayer.MasterPlayerSpeed) {
				vel = masterPlayer.MasterPlayerSpeed;
				MasterPlayerSpeed = vel;
			}
			if (ReloadTime != masterPlayer.MasterReloadTime) {
				ReloadTime = masterPlayer.MasterReloadTime;
				MasterReloadTime = ReloadTime;
			}
			if (jumpForce != masterPlayer.MasterJumpForce) {
				jumpForce = masterPlayer.MasterJumpForce;
				MasterJumpForce = jumpForce;
			}
			if (gravity != masterPlayer.MasterGravity) {
				gravity = masterPlayer.MasterGravity;
				MasterGravity = gravity;
			}
			if (shootCooldown != masterPlayer.MasterShootCooldown) {
				shootCooldown = masterPlayer.MasterShootCooldown;
				MasterShootCooldown = shootCooldown;
			}
			if (MasterBulletSpeed != masterPlayer.MasterBulletSpeed)
				MasterBulletSpeed = masterPlayer.MasterBulletSpeed;
		}

		/// <summary>
		/// Registration is guarded against duplicates. The sceneLoaded subscription added here is
		/// removed in OnDisable, so LevelWasLoaded runs only while the player is enabled.
		/// </summary>
		void OnEnable() {
			if (!playersList.Contains(this))
				playersList.Add(this);
			if(!isEnemyAI && !realPlayersList.Contains(this))
				realPlayersList.Add(this);
			if(!playersDict.ContainsKey(transform))
				playersDict[transform] = this;

			SceneManager.sceneLoaded += LevelWasLoaded;
		}

		void OnDisable() {
			if (playersList.Contains(this))
				playersList.Remove(this);
			if(!isEnemyAI && realPlayersList.Contains(this))
				realPlayersList.Remove(this);
			if(playersDict.ContainsKey(transform))
				playersDict.Remove(transform);

			SceneManager.sceneLoaded -= LevelWasLoaded;
		}

		/// <summary>
		/// Physics runs only on the owning client: gravity first, then movement from the h and v
		/// values gathered in Update.
		/// </summary>
		void FixedUpdate() {
			if (photonView.isMine) {
				FixedUpdateMine();
				if (this.state == PlayerState.Live && !CGameManager.Restarting) 
					TryMovement(h, v);
			}
		}
		
		/// <summary>
		/// Runs for every instance, owned or remote, AI or human. Nothing happens until Rewired is
		/// ready, because input and Initialize depend on it.
		/// </summary>
		void Update() {
			if (!ReInput.isReady) return;
			
			if (!initialized) Initialize();

			if (CGameManager.Instance != null && CGameManager.Restarting) {
				h = 0;
				v = 0;
				IsFiring = false;
			}
			
			// While the mode explanation panel is visible, the death time is pinned 5.5 seconds
			// back. This holds the spawn countdown at its start until the panel fades.
			if (CGameManager.Instance != null && CGameManager.Instance.ModeExplain != null && CGameManager.Instance.ModeExplain.alpha > 0.1f)
				lastTimeDied = Time.time - 5.5f;
				
			SetVisual();

			if (ActiveSceneName == "Reload")
				velocity = Vector3.zero;

			// A player who falls below y = -50 is moved above a random spawn point.
			if (transform.position.y < -50f && SpawnPoint.points.Count > 0) 
				transform.position = SpawnPoint.points[UnityEngine.Random.Range(0, SpawnPoint.points.Count)].transform.position.Above();

			// Twice a second, a change in yaw of more than 5 degrees counts as input. For example,
			// a 3-degree drift does not reset the idle timer that drives stickers and the frost
			// overlay.
			if (!CGameManager.Restarting && state == PlayerState.Live && Get.IntervalElapsedSince(lastCheckedStickers, 0.5f)) {
				lastCheckedStickers = Time.time;
				if (Mathf.Abs(lastCameraRotY - transform.rotation.eulerAngles.y) > 5f)
					lastTimeInput = Time.time;
				lastCameraRotY = transform.rotation.eulerAngles.y;
				if (campingPenalties)
					HandleStickers();

				// After one idle second, frost coverage eases toward 0.7 slowly. Any input clears
				// it at fifteen times the rate.
				if (photonView.isMine && PostProcessingEffectsControl.instance != null && PostProcessingEffectsControl.instance.frost != null) {
					if (Get.IntervalElapsedSince(lastTimeInput, 1f))
						PostProcessingEffectsControl.instance.frost.coverage = Mathf.Lerp(PostProcessingEffectsControl.instance.frost.coverage, 0.7f, Time.deltaTime * 1f);
					else
						PostProcessingEffectsControl.instance.frost.coverage = Mathf.Lerp(PostProcessingEffectsControl.instance.frost.coverage, 0f, Time.deltaTime * 15f);
				}
			}

			// Each instance runs its once-per-second housekeeping on its own timer.
			if (Get.IntervalElapsedSince(lastCheckedMaster, 1f))
				UpdateMasterCheck();

			// Once the master has tuned values, every instance re-applies them at most once per
			// second.
			if (masterPlayer != null && masterPlayer.changedVariables && Get.IntervalElapsedSince(lastUpdatedToMaster, 1f)) {
				SetMasterVariables();
				lastUpdatedToMaster = Time.time;
			}

			UpdateFireParticles();
			
			// The knife model and hidden ammo text go with weapon 0; the gun shows the ammo text.
			// Only the owned human touches the shared AmmoUI.
			if (this.state == PlayerState.Live) {

				if (CurrentWeapon == 0) {
					if (!BoxCutterAnim.gameObject.activeInHierarchy)
						BoxCutterAnim.gameObject.SetActive(true);
					if (photonView.isMine && !isEnemyAI && AmmoUI.instance != null && AmmoUI.instance.tmpText.enabled)
						AmmoUI.instance.tmpText.enabled = false;
				}
				else {
					if (BoxCutterAnim.gameObject.activeInHierarchy)
						BoxCutterAnim.gameObject.SetActive(false);
					if (photonView.isMine && !isEnemyAI && AmmoUI.instance != null && !AmmoUI.instance.tmpText.enabled)
						AmmoUI.instance.tmpText.enabled = true;
				}
				// The walk animation plays only when the player is both moving and grounded.
				anim.SetBool("Moving",isMoving && IsGrounded());
			}
			else {
				// A dead or unspawned player cannot keep the fire latch held.
				if (IsFiring)
					IsFiring = false;
			}

			// The owner never sees its own teammate label.
			if (photonView.isMine) {
				UpdateMine();
				if (teamNameGO.gameObject.activeInHierarchy)
					teamNameGO.gameObject.SetActive(false);

				// Debug where we are shooting at
				if (debugStuff && Application.isEditor) {
					// The editor-only debug sphere marks where a shot from the camera would land,
					// using the same 50-unit linecast as real firing.
					var finalPoint = MainCamera.transform.position + MainCamera.transform.forward * 50f;
					RaycastHit debugHit = new RaycastHit();
					if (Physics.Linecast(MainCamera.transform.position, finalPoint, out debugHit, shootableLayers)) {
						if (debugHit.transform != transform && !debugHit.collider.isTrigger) {
							finalPoint = debugHit.point;
						}
					}
					debugSphere.position = finalPoint;
				}
			}
		}

		/// <summary>
		/// For the owned human, this refreshes ping and cancels reloading while the knife is out.
		/// For other instances, it shows the name label only for teammates of the local player. The
		/// label text is rewritten only when the name string changes.
		/// </summary>
		private void UpdateMasterCheck() {
			if (photonView.isMine && !isEnemyAI) {
				ping = PhotonNetwork.GetPing();

				if (CurrentWeapon == 0 && Reloading) Reloading = false;

				if (teamNameGO.gameObject.activeInHierarchy)
					teamNameGO.gameObject.SetActive(false);
			}
			else {
				if (myPlayer != null && CGameManager.Instance != null && CGameManager.Instance.TeamMode) {
					if (myPlayer.Team == Team) {
						if(!teamNameGO.gameObject.activeInHierarchy)
							teamNameGO.gameObject.SetActive(true);
						if (teamNameText.text != coloredSpecialName) {
							teamNameText.text = coloredSpecialName;
							teamCircleVisual.color = Team == 1 ? Color.cyan : Color.red;
						}
					}
					else {
						if (teamNameGO.gameObject.activeInHierarchy)
							teamNameGO.gameObject.SetActive(false);
					}
				}
				else {
					if (teamNameGO.gameObject.activeInHierarchy)
						teamNameGO.gameObject.SetActive(false);
				}
			}

			// Tracks master changes for human players and rebuilds the scoreboard when an owner's
			// name changes.
			if (!isEnemyAI) {
				if (photonView.owner != null) {
					if (photonView.owner.isMasterClient && masterPlayer != this && !isEnemyAI)
						masterPlayer = this;
				}

				if (prevName != photonView.owner.name) {
					prevName = photonView.owner.name;
					CGameManager.UpdateScoreList();
				}
			}

			lastCheckedMaster = Time.time;

			// In OneShot, reloading is allowed only while the player is alone in the room.
			if (CGameManager.gameMode == GameMode.OneShot) {
				canReload = playersList.Count == 1;
			}
		}
		
		/// <summary>
		/// Acts only when IsOnFire differs from the particle emission state, so each transition is
		/// handled once, whether it was set locally or by the stream. In SuperBox, catching fire
		/// raises MaxHealth to ceil(1.5 × MasterMaxHealth), for example 5 becomes 8, and losing
		/// fire restores MasterMaxHealth. Both cases refill health.
		/// </summary>
		private void UpdateFireParticles() {
			if (FireParticle.emission.enabled != IsOnFire) {
				var em = FireParticle.emission;
				em.enabled = IsOnFire;
				if (IsOnFire) {
					SoundManagerExtensionMethods.PlaySound("BoxOnFire", transform.position);
					if (CGameManager.gameMode == GameMode.SuperBox) {
						canShoot = true;
						canKnife = true;
						canReload = true;
						MaxHealth = Mathf.CeilToInt(MasterMaxHealth * 1.5f);
						Health = MaxHealth;
						if (photonView.isMine)
							HealthUI.SetHealthText(Health, false);
					}
				}
				else {
					if (CGameManager.gameMode == GameMode.SuperBox) {
						canShoot = true;
						canKnife = true;
						canReload = true;
						MaxHealth = Mathf.CeilToInt(MasterMaxHealth);
						Health = MaxHealth;
						if(photonView.isMine)
							HealthUI.SetHealthText(Health, false);
					}
				}
			}
		}

		/// <summary>
		/// Owner-only per-frame logic: debug text, team picking, input, regeneration, reload,
		/// multi-kill messages, firing and the own-box visibility.
		/// </summary>
		void UpdateMine() {
			if (debugStuff) {
				if (CGameManager.Instance)
					CGameManager.Instance.debugText.text = Get.ColorStringBool(IsGrounded(), "Grounded", "Not Grounded") + " / " + BluePlayers + "/" + RedPlayers + " score blue: " + BlueTeamScore + " score red " + RedTeamScore;
			}
			else if (CGameManager.Instance != null && CGameManager.Instance.debugText.text.Length > 0)
				CGameManager.Instance.debugText.text = string.Empty;

			// A human in team mode without a team gets a free cursor and the team picker until one
			// is chosen.
			if (CGameManager.Instance != null && CGameManager.Instance.TeamMode && Team == 0 && !isEnemyAI) {
				
				Screen.lockCursor = false;
				Cursor.visible = true;

				if (CGameManager.Instance != null && CGameManager.Instance.PickTeamMenu.alpha < 0.9f) {
					CGameManager.Instance.PickTeamMenu.alpha = 1f;
					CGameManager.Instance.PickTeamMenu.interactable = true;
					CGameManager.Instance.PickTeamMenu.blocksRaycasts = true;
				}
			}

			if (this.state == PlayerState.Live && !CGameManager.Restarting) {

				if (!isEnemyAI) {
					ProcessInputs();
				}

				// In Capture the Flag, holding the flag within the last 0.25 seconds forces the
				// knife.
				if (CGameManager.Instance != null && CGameManager.gameMode == GameMode.CaptureTheFlag && !(Get.IntervalElapsedSince(lastTimeHeldFlag, 0.25f)) && CurrentWeapon != 0)
					CurrentWeapon = 0;

				// A human's box turns toward the camera yaw, closing a fraction of 10 × deltaTime
				// of the gap each frame.
				if(!isEnemyAI)
					transform.rotation = Quaternion.Slerp (transform.rotation, Quaternion.Euler(0, MainCamera.transform.eulerAngles.y, 0), Time.deltaTime * 10f);

				MoreDucktapeStuckCheck();

				// Regeneration requires 5 seconds without movement and HealthRegenCooldown since
				// the last tick, and adds one point per tick. With the default 5-second cooldown,
				// standing still at 2 of 5 health gives 3, 4 and 5 at roughly 5, 10 and 15
				// seconds.
				if ((Get.IntervalElapsedSince(lastTimeMoved, 5f) && Get.IntervalElapsedSince(lastHealthRegenTick, HealthRegenCooldown)) && Health != MaxHealth) {
					Health++;
					Health = Mathf.Clamp(Health, 0, MaxHealth);
					
					if (!isEnemyAI) 
					    HealthUI.SetHealthText(Health, false);
					
					lastHealthRegenTick = Time.time;
				}

				// The aim indicator fills as the reload progresses. For example, 0.4 seconds into
				// a 1-second reload shows 0.4. Ammo refills once ReloadTime has fully elapsed.
				if ((Reloading && CurrentWeapon == 1 && canReload)) {
					if(!isEnemyAI) AimUI.SetAimAmount((Time.time - lastTimeReloaded) / ReloadTime);
					if (Get.IntervalElapsedSince(lastTimeReloaded, ReloadTime)) {
						Ammo = maxAmmo;

						if (photonView.isMine && !isEnemyAI)
							AmmoUI.SetAmmoText(maxAmmo);
						Reloading = false;
					}
				}

				// Two seconds after the latest kill, the counted burst is announced: 2 gives
				// "squared", 3 "cubed", 4 "quad". Larger counts get no message, and the counter
				// resets either way.
				if (killInLittleTime > 0 && Get.IntervalElapsedSince(lastKilled, 2f) && !isEnemyAI && photonView.owner != null) {
					switch (killInLittleTime) {
						case 2:
							photonView.RPC("RPCAllMessage", PhotonTargets.All, Get.Colored(photonView.owner.name + " squared!", Color.yellow), false, true);
							break;
						case 3:
							photonView.RPC("RPCAllMessage", PhotonTargets.All, Get.Colored(photonView.owner.name + " cubed!", Color.red), false, true);
							break;
						case 4:
							photonView.RPC("RPCAllMessage", PhotonTargets.All, Get.Colored(photonView.owner.name + " quad!", Color.red), false, true);
							break;
					}
					killInLittleTime = 0;
				}
			}

			if (!isEnemyAI) {
				HealthUI.SetHealthText(Health, false);
			}
			
			// Reloading starts automatically on an empty magazine, or manually on the Reload
			// button when not full. The aim indicator shows full while no reload runs.
			if (!Reloading && canReload && CurrentWeapon == 1) {
				if (!isEnemyAI) AimUI.SetAimAmount(1);
				if(Ammo <= 0)
					Reload();
				if (player.GetButtonDown("Reload") && Ammo != maxAmmo)
					Reload();
			}
			
			// The aim point is 50 units ahead, pulled back to the first non-trigger hit that isn't
			// this player. AI aim from the gun point instead and switch to their desired shot
			// position whenever they have a target.
			if (IsFiring) {
				if (!CChat.TypingChat || isEnemyAI) {
					var finalPoint = MainCamera.transform.position + MainCamera.transform.forward * 50f;
					RaycastHit hit = new RaycastHit();

					if (isEnemyAI) {
						finalPoint = GunSpawnPoint.transform.position + GunSpawnPoint.transform.forward * 50f;
						if (Physics.Linecast(GunSpawnPoint.transform.position, finalPoint, out hit, shootableLayers)) {
							if (hit.transform != transform && !hit.collider.isTrigger) {
								finalPoint = hit.point;
							}
						}
						if (enemyAI != null && enemyAI.target != null)
							finalPoint = enemyAI.desiredShootPosition;
					}
					else {
						if (Physics.Linecast(MainCamera.transform.position, finalPoint, out hit, shootableLayers)) {
							if (hit.transform != transform && !hit.collider.isTrigger) {
								finalPoint = hit.point;
							}
						}
					}


					// A gun shot needs the cooldown since lastFired, ammo and no reload in
					// progress. Ammo drops before FireBullet, which resets lastFired.
					if (CurrentWeapon == 1) {
						if (Get.IntervalElapsedSince(lastFired, shootCooldown) && Ammo > 0 && !Reloading && canShoot) {
							Ammo--;
							if (photonView.isMine && !isEnemyAI)
								AmmoUI.SetAmmoText(Ammo);
							FireBullet(GunSpawnPoint.position, finalPoint);
						}
					}
					else if (CurrentWeapon == 0) {
						if (canKnife) {
							if (Get.IntervalElapsedSince(lastFired, shootCooldown * 2.5f)) {
								lastFired = Time.time;
								BoxCutterAnim.SetTrigger("Attack");
								photonView.RPC("RPCKnifeAttack", PhotonTargets.Others);
								timing.RunProcess(KnifeAttack());
							}
						}
					}
				}
			}
			
			// The own live box mesh is shown only while the camera zoom is nonzero.
			if (!isEnemyAI && liveBoxRenderer.activeInHierarchy != !(cameraWork.currentZoom == 0f)) 
			    liveBoxRenderer.SetActive(!(cameraWork.currentZoom == 0f));
		}

		/// <summary>
		/// For 1.25 seconds after spawning, every 0.1 seconds, the player jumps to a random spawn
		/// if any other player, alive or dead, is within 2 units in 3D.
		/// </summary>
		private void MoreDucktapeStuckCheck() {
			if (!Get.IntervalElapsedSince(lastTimeSpawned, 1.25f) && Get.IntervalElapsedSince(lastTimeDuckTapeStuckCheck, 0.1f)) {
				lastTimeDuckTapeStuckCheck = Time.time;
				for (int i = 0; i < playersList.Count; i++) {
					if (playersList[i].transform != transform) {

						distanceCheck1 = transform.position;
						distanceCheck2 = playersList[i].transform.position;
								   
						if (Get.DistanceTo(distanceCheck1, distanceCheck2) < 2f)
							transform.position = SpawnPoint.GetRandomSpawnPoint(SpawnTeam).GetGroundPosition(2.5f);
					}
				}
			}
		}

		/// <summary>
		/// Gravity accumulates only while airborne.
		/// </summary>
		void FixedUpdateMine() {
			if (!IsGrounded())
				addGravity();
		}
		
		/// <summary>
		/// Remote clients only replay the swing animation; the hit sweep runs on the attacker's
		/// client.
		/// </summary>
		[PunRPC]
		public void RPCKnifeAttack() {
			BoxCutterAnim.SetTrigger("Attack");
		}

		/// <summary>
		/// Only starts the timer and plays the sound. UpdateMine finishes the reload after
		/// ReloadTime, and the call does nothing when reloading is disabled.
		/// </summary>
		void Reload() {
			if (!canReload) return;
			Reloading = true;
			SoundManagerExtensionMethods.PlaySound("ReloadingGun", transform.position);
			lastTimeReloaded = Time.time;
		}

		/// <summary>
		/// Replays a shot from another client with local = false, so it is not broadcast again.
		/// </summary>
		[PunRPC]
		void RPCFireBullet(Vector3 originPos, Vector3 firePos) {
			FireBullet(originPos, firePos, false); 
		}
		
		/// <summary>
		/// Spawns a pooled bullet owned by this player and aimed at firePos. Once the master's
		/// values are active, the master bullet speed overrides the prefab speed. The muzzle flash
		/// is skipped when the camera is within 1 unit of the flash point.
		/// </summary>
		void FireBullet(Vector3 originPos, Vector3 firePos, bool local = true) {
			var newBullet = BulletPrefab.Spawn();
			newBullet.transform.position = originPos;
			newBullet.owner = this;
			newBullet.Owner = transform;

			newBullet.transform.LookAt(firePos);
			SoundManagerExtensionMethods.PlaySound("PewPewSFX", GunSpawnPoint.position);
			
			if (masterPlayer != null && masterPlayer.changedVariables)
				newBullet.bulletSpeed = masterPlayer.MasterBulletSpeed;

			if(Get.DistanceTo(MainCamera.transform, muzzleFlashPoint) > 1f) {
				var shootflash = MuzzleFlashPrefab.Spawn(muzzleFlashPoint);
				shootflash.localPosition = Vector3.zero;
				shootflash.localRotation = Quaternion.identity;
			}


			// If the spawn point already overlaps a wall, the bullet resolves as a wall impact at
			// once and the method returns. The loop body returns on its first pass, so it acts as
			// an "any overlap" check, and no RPC is sent for such a shot.
			Collider[] wallColliders = Physics.OverlapSphere(newBullet.transform.position, 0.1f, newBullet.WallMask);
			int wallCollidersLength = wallColliders.Length;
			for (int i = 0; i < wallCollidersLength; i++) {
				newBullet.Hit("WallShotImpact", false);
				lastFired = Time.time;
				return;
			}
			
			newBullet.startShoot(firePos - originPos, 250f, IsOnFire);
			lastFired = Time.time;
			newBullet.ownerLocal = local;
			
			// Only shots that start here are forwarded; replays arrive with local = false.
			if(local)
				photonView.RPC("RPCFireBullet", PhotonTargets.Others, originPos, firePos);
		}

		/// <summary>
		/// The player persists across scenes, so every load resets stats, fire and idle timers. The
		/// "Reload" scene is a holding state: the player stays unspawned and drops their team when
		/// pickTeamNextRound is set. Any other scene spawns the player and picks a spot 0.1 to 0.25
		/// seconds later.
		/// </summary>
		void LevelWasLoaded(Scene arg0, LoadSceneMode loadSceneMode) {
			ActiveSceneName = SceneManagerHelper.ActiveSceneName;
			if (SceneManagerHelper.ActiveSceneName != "Reload")
				Invoke("DelayedPickNewSpot", UnityEngine.Random.Range(0.1f, 0.25f));
			else {
				this.state = PlayerState.Unspawned;
				if (pickTeamNextRound)
					Team = 0;
				SetVisual();
			}
			
			SetCostume(0);
			
			Debug.Log("Loaded a new map... " + SceneManagerHelper.ActiveSceneName +"  Players: " + playersList.Count);
			IsOnFire = false;
			lastTimeInput = Time.time;
			lastTimeMoved = Time.time;
			lastTimeDied = Time.time - 6;
			Score = 0;
			Kills = 0;
			Deaths = 0;
			if (SceneManagerHelper.ActiveSceneName != "Reload") {
				Born();
				Invoke("DelayedUpdateScore", 0.1f);
			}

			// The room's map list is re-applied, falling back to "Factory" when the property is
			// missing.
			CustomPropertyHelper.SetCustomMapList(CustomPropertyHelper.GetCustomProperty("maps", "Factory"));
			// The master removes every networked falling box. Iterating from the end keeps indices
			// valid if the list shrinks as boxes are destroyed.
			if (PhotonNetwork.isMasterClient && EnvFallingBox.dynBoxes.Count > 0) {
				for (int i = EnvFallingBox.dynBoxes.Count - 1; i >= 0; i--) {
					PhotonNetwork.Destroy(EnvFallingBox.dynBoxes[i].gameObject);
				}
			}
			if (SceneManagerHelper.ActiveSceneName == "SnowyMountains")
				SetCostume(2);
			if (SceneManagerHelper.ActiveSceneName == "CustomLevel" &&
				!PhotonNetwork.isMasterClient) {
				Debug.Log(Get.ColorString("Sending request for custom map", Color.cyan));
				photonView.RPC("SendRequestForMap", PhotonTargets.MasterClient, photonView.viewID);
			}
		}

		/// <summary>
		/// Runs on the master client. It answers only the owner of the requesting view with the
		/// current custom map serialized to bytes. No reply is sent if that view ID isn't in
		/// playersList.
		/// </summary>
		[PunRPC]
		public void SendRequestForMap(int viewId) {
			Debug.Log(Get.ColorString("Received request for custom map", Color.yellow));
			for (int i = 0; i < playersList.Count; i++) {
				if (playersList[i].photonView.viewID == viewId) {
					Debug.Log(Get.ColorString("Sending custom map", Color.cyan));
					photonView.RPC("ReceiveNewMap", playersList[i].photonView.owner, LevelSerializer.JsonToBytes(LevelSerializer.currentMapJson));
				}
			}
		}
		/// <summary>
		/// AI instances and the master ignore incoming maps. Other clients store the JSON and load
		/// it at once, or keep polling until a LevelSerializer exists.
		/// </summary>
		[PunRPC]
		public void ReceiveNewMap(byte[] mapByteArray) {
			if (isEnemyAI)
				return;
			Debug.Log(Get.ColorString("Received new map ", Color.green) + " " + LevelSerializer.GetJsonFromBytes(mapByteArray));
			Debug.Log((LevelSerializer.instance != null) ? " Level serializer exists" : "No Level Serializer exists");
			if (!PhotonNetwork.isMasterClient) {
				LevelSerializer.currentMapJson = LevelSerializer.GetJsonFromBytes(mapByteArray);
				if (LevelSerializer.instance)
					LevelSerializer.instance.DeserializeJson(LevelSerializer.GetJsonFromBytes(mapByteArray), true, false);
				else StartCoroutine(WaitAndLoadCustomMap());
			}
		}

		/// <summary>
		/// Checks every 0.1 seconds with no timeout until a LevelSerializer appears, then loads the
		/// stored map once.
		/// </summary>
		IEnumerator WaitAndLoadCustomMap() {
			if (isEnemyAI) yield break;
			bool loadedMap = false;
			while (!loadedMap) {
				yield return new WaitForSeconds(0.1f);
				if (LevelSerializer.instance) {
					LevelSerializer.instance.DeserializeJson(LevelSerializer.currentMapJson, true, false);
					loadedMap = true;
				}
			}
		}
		
		/// <summary>
		/// Exactly the matching index is activated; an out-of-range number hides every costume. For
		/// example, SetCostume(5) with three costumes shows none.
		/// </summary>
		public void SetCostume(int costumeNumber) {
			for (int i = 0; i < boxCostumes.Length; i++)
				boxCostumes[i].SetActive(costumeNumber == i);
		}

		/// <summary>
		/// Called through Invoke after a scene load so the spawn points of the new map are in
		/// place.
		/// </summary>
		void DelayedPickNewSpot() {
			transform.position = SpawnPoint.GetRandomSpawnPoint(SpawnTeam).GetGroundPosition(2.5f);
		}
		void DelayedUpdateScore() {
			CGameManager.UpdateScoreList();
		}

		/// <summary>
		/// Reads movement and mouse activity every frame. Mouse motion beyond ±0.05 on either axis
		/// counts as recent mouse use. Weapon, jump and fire buttons are ignored while chat is
		/// being typed. ChangeWeapons toggles between 0 and 1 and cancels any reload.
		/// </summary>
		void ProcessInputs() {
			h = player.GetAxis("Horizontal");
			v = player.GetAxis("Vertical");

			float mouseX = Input.GetAxis("Mouse X");
			float mouseY = Input.GetAxis("Mouse Y");
			if (mouseX > 0.05f || mouseX < -0.05f)
				lastTimeMovedMouse = Time.time;
			if (mouseY > 0.05f || mouseY < -0.05f)
				lastTimeMovedMouse = Time.time;
			
			if (player.GetButtonDown("MeleeWeapon") && !CChat.TypingChat) {
				CurrentWeapon = 0;
				Reloading = false;
				AimUI.SetAimAmount(0);
			}
			if (player.GetButtonDown("PistolWeapon") && !CChat.TypingChat)
				CurrentWeapon = 1;

			if (player.GetButtonDown("ChangeWeapons") && !CChat.TypingChat) {
				Reloading = false;
				AimUI.SetAimAmount(0);
				CurrentWeapon++;
				if (CurrentWeapon > 1)
					CurrentWeapon = 0;
			}

			if (player.GetButtonDown("Jump") && !CChat.TypingChat)
				Jump();

			// Firing starts only with the cursor locked, at least 0.1 seconds after locking, 0.2
			// seconds after spawning, and not over UI. The early return also skips the button-up
			// check for that frame.
			if (player.GetButtonDown("Fire") && !CChat.TypingChat && !CGameManager.isInDialog && Screen.lockCursor) {
				if(Get.PauseIndependentIntervalElapsedSince(CGameManager.lastTimeLockedCursor, 0.1f) && Get.IntervalElapsedSince(lastTimeSpawned, 0.2f)) {
				
					if (EventSystem.current.IsPointerOverGameObject())
						return;

					// Fire is latched: IsFiring stays true until the button is released, so
					// holding it keeps shooting at the cooldown rate.
					if (!IsFiring)
						IsFiring = true;
				}
			}
			if (player.GetButtonUp("Fire") && IsFiring)
				IsFiring = false;
		}

		#region IPunObservable implementation

		/// <summary>
		/// Writer and reader must consume fields in exactly the same order and types. Health, state
		/// and the full-info flag go every tick. The full block follows only when the flag is true,
		/// which happens at most every 0.33 seconds. The Steam ID and the Master* block are each
		/// preceded by a bool saying whether they follow.
		/// </summary>
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
			if (stream.isWriting) {
				bool sendFullInfo = false;
				if (Get.IntervalElapsedSince(lastTimeSentFullInfo, 0.33f)) {
					sendFullInfo = true;
					lastTimeSentFullInfo = Time.time;
				}
				
				stream.SendNext((int) Health);
				stream.SendNext(state);
				stream.SendNext(sendFullInfo);
				
				if (sendFullInfo) {
					stream.SendNext(HasSteamId);
					if (HasSteamId)
						stream.SendNext((long)playerSteamID);
					stream.SendNext((int) Score);
					stream.SendNext((int) Kills);
					stream.SendNext((int) Deaths);
					stream.SendNext((bool) isMoving);
					stream.SendNext(lastStickerShown);
					stream.SendNext((int) CurrentWeapon);
					stream.SendNext(IsOnFire);
					stream.SendNext(ping);
					stream.SendNext((byte) Team);
					
					stream.SendNext((bool) changedVariables);
					if (changedVariables) {
						stream.SendNext(MasterMaxHealth);
						stream.SendNext(MasterMaxAmmo);
						stream.SendNext(MasterPlayerSpeed);
						stream.SendNext(MasterReloadTime);
						stream.SendNext(MasterJumpForce);
						stream.SendNext(MasterGravity);
						stream.SendNext(MasterShootCooldown);
						stream.SendNext(MasterBulletSpeed);
					}
				}
			}
			else {
				Health = (int) stream.ReceiveNext();
				
				// Remote copies run Born or Die locally when the streamed state changes, which
				// replays spawn and death effects and visuals.
				var previousState = state;
				state = (PlayerState) stream.ReceiveNext();
				if (previousState != state) {
					switch (state) {
						case PlayerState.Live:
							Born();
							break;
						case PlayerState.Dead:
							Die();
							break;
						case PlayerState.Unspawned:
							break;
					}
				}
					
				var hasFullInfo = (bool) stream.ReceiveNext();
				if (hasFullInfo) {
					var hasSteamID = (bool) stream.ReceiveNext();
					// When no ID is sent, the previously known ID is kept.
					if (hasSteamID)
						playerSteamID = (ulong)(long) stream.ReceiveNext();
					Score = (int) stream.ReceiveNext();
					Kills = (int) stream.ReceiveNext();
					Deaths = (int) stream.ReceiveNext();
					isMoving = (bool) stream.ReceiveNext();
					// A streamed "moving" flag counts as movement, which keeps remote regeneration
					// and idle timers in step.
					if (isMoving)
						lastTimeMoved = Time.time;
					lastStickerShown = (int) stream.ReceiveNext();
					CurrentWeapon = (int) stream.ReceiveNext();
					IsOnFire = (bool) stream.ReceiveNext();
					ping = (int) stream.ReceiveNext();
					byte newTeam = (byte) stream.ReceiveNext();
					// A team change refreshes the scoreboard half a second later.
					if (Team != newTeam)
						Invoke("DelayedUpdateScoreList", 0.5f);
					Team = newTeam;
					changedVariables = (bool) stream.ReceiveNext();
					if (changedVariables) {
						// When the master's snapshot reports tuned values, every local instance is
						// flagged, so Update starts copying master values onto all of them.
						if (photonView.owner != null && photonView.owner.isMasterClient)
							for (int i = 0; i < playersList.Count; i++)
								playersList[i].changedVariables = changedVariables;
						MasterMaxHealth = (int) stream.ReceiveNext();
						MasterMaxAmmo = (int) stream.ReceiveNext();
						MasterPlayerSpeed = (float) stream.ReceiveNext();
						MasterReloadTime = (float) stream.ReceiveNext();
						MasterJumpForce = (float) stream.ReceiveNext();
						MasterGravity = (float) stream.ReceiveNext();
						MasterShootCooldown = (float) stream.ReceiveNext();
						MasterBulletSpeed = (float) stream.ReceiveNext();
					}
				}
			}
		}

		/// <summary>
		/// Invoke target used after an AI starts and after a team change.
		/// </summary>
		void DelayedUpdateScoreList() {
			CGameManager.UpdateScoreList();
		}

		#endregion
		
		/// <summary>
		/// After 0.05 seconds, it sweeps a 0.55-radius sphere 0.75 units forward each frame until
		/// 0.2 seconds after lastFired, a weapon change or death. For a swing at t = 10, that is
		/// roughly 10.05 to 10.2. Each target is hit once per swing. Damage is 3, or 1 while
		/// holding the flag, and teammates are spared in team mode unless friendly fire is on.
		/// </summary>
		IEnumerator<float> KnifeAttack() {
			List<Transform> affectedPlayers = new List<Transform>();
			yield return Time.time + 0.05f;
			SoundManagerExtensionMethods.PlaySound("KnifeAttack", BoxCutterAnim.transform.position);
			while (!Get.IntervalElapsedSince(lastFired, 0.2f) && CurrentWeapon == 0 && state == PlayerState.Live) {
				var foundPlayers = Physics.SphereCastAll(GunSpawnPoint.transform.position, 0.55f, transform.forward, 0.75f, enemyLayers);
				for (int i = 0; i < foundPlayers.Length; i++) {
					if (foundPlayers[i].transform != transform && !affectedPlayers.Contains(foundPlayers[i].transform)) {
						CPlayerManager player = foundPlayers[i].transform.gameObject.GetComponent<CPlayerManager>();
						if (player != null){
							affectedPlayers.Add(foundPlayers[i].transform);
							bool canHurt = false;
							if (!CGameManager.Instance || !CGameManager.Instance.TeamMode || CGameManager.Instance.FriendlyFire) 
								canHurt = true;
							else {
								if (player.Team != Team)
									canHurt = true;
							}
							if(canHurt) {
								player.TakeDamage((Get.IntervalElapsedSince(lastTimeHeldFlag, 0.2f)) ? 1 : 3, photonView.viewID);
								SoundManagerExtensionMethods.PlaySound("KnifeImpact", BoxCutterAnim.transform.position);
							}
						}
					}
				}
				yield return 0f;
			}
		}

		/// <summary>
		/// Counts down 5 to 1 one second apart, without alerts during a restart or for AI. It then
		/// fades to black and respawns at an isolated floor point about 5 seconds after death. The
		/// unstick routine starts next, and the screen fades back in. For a human, the action
		/// tracker is pushed 15 seconds back.
		/// </summary>
		IEnumerator<float> WaitForRespawn() {
			if (!CGameManager.Restarting && !isEnemyAI)
				AlertManager.Alert("5", Color.white, AlertType.Middle, 1f, 1f);
			yield return Time.time + 1;
			if (!CGameManager.Restarting && !isEnemyAI)
				AlertManager.Alert("4", Color.white, AlertType.Middle, 1f, 1f);
			yield return Time.time + 1;
			if (!CGameManager.Restarting && !isEnemyAI)
				AlertManager.Alert("3", Color.white, AlertType.Middle, 1f, 1f);
			yield return Time.time + 1;
			if (!CGameManager.Restarting && !isEnemyAI)
				AlertManager.Alert("2", Color.white, AlertType.Middle, 1f, 1f);
			yield return Time.time + 1;
			if (!CGameManager.Restarting && !isEnemyAI)
				AlertManager.Alert("1", Color.white, AlertType.Middle, 1f, 1f);
			yield return Time.time + 0.5f;
			if (CGameManager.Instance != null && CGameManager.Instance.ScreenFadeBlack && !isEnemyAI) {
				CGameManager.Instance.ScreenFadeBlack.DOKill();
				CGameManager.Instance.ScreenFadeBlack.DOFade(1f, 0.5f);
			}
			// AI are moved before Born as well as after it.
			if (isEnemyAI) {
				Vector3 newPos = SpawnPoint.GetRealRandomIsolatedFloorPos(SpawnTeam).Above();
				Debug.Log("Respawning enemy AI " + photonView.viewID + Get.ColorString(" current position ", Color.yellow) + transform.position + " / new pos " + newPos);
				transform.position = newPos;
			}
			yield return Time.time + 0.5f;
			Born();
			transform.position = SpawnPoint.GetRealRandomIsolatedFloorPos(SpawnTeam).Above();
			timing.RunProcess(DucktTapeUnstuck());
			if (!isEnemyAI) {
				CGameManager.lastTimeFoundAction = Time.time - 15f;
				CGameManager.lastActionAmount = 0;
			}
			yield return Time.time + 0.25f;
			if (CGameManager.Instance != null && CGameManager.Instance.ScreenFadeBlack && !isEnemyAI) {
				CGameManager.Instance.ScreenFadeBlack.DOKill();
				CGameManager.Instance.ScreenFadeBlack.DOFade(0f, 0.5f);
			}
			yield return 0f;
		}
		
		/// <summary>
		/// Returns false and does nothing during spawn invulnerability. Only the owner zeroes
		/// velocity, counts the death when anyone else is present, drops an airborne box to the
		/// ground with a bounce, and starts the respawn countdown. The layer switch is undone by
		/// Born, which sets layer 8 again.
		/// </summary>
		public bool Die() {
			if (!Get.IntervalElapsedSince(lastTimeSpawned, spawnInvulnerability)) return false;

			Get.SetLayerRecursively(gameObject, 10);
			this.state = PlayerState.Dead;
			IsFiring = false;
			IsOnFire = false;
			killStreak = 0;
			SoundManagerExtensionMethods.PlaySound("BoxExplode", transform.position);
			lastTimeDied = Time.time;

			if (photonView.isMine) {
				velocity = Vector3.zero;
				if (playersList.Count > 1)
					Deaths++;
				if(!IsGrounded())
					transform.DOMove(Get.FindGroundPosition(transform.position, groundLayers, 0.5f), 0.55f).SetEase(Ease.OutBounce);
				timing.RunProcess(WaitForRespawn());
			}
			else
				lastTimeSpawned = Time.time + CGameManager.Instance.TimeRespawn + 1f;
			SetVisual();

			return true;
		}

		/// <summary>
		/// For the owned human, this toggles the crosshair, which shows only while live with the
		/// stats panel hidden, and drives the spawn prompt. For every instance, it toggles the
		/// knife mesh and the live and dead box models. Nothing happens in the "Reload" scene or
		/// without a game manager.
		/// </summary>
		void SetVisual() {
			if (ActiveSceneName == "Reload")
				return;
			
			if (CGameManager.Instance == null) 
			    return;
			
			if (photonView.isMine && !isEnemyAI) {
				if (state == PlayerState.Live && CGameManager.Instance.StatsPanel.alpha < 0.1f) {
					if (CGameManager.Instance != null && CGameManager.Instance.AimUICanvasGroup.alpha < 0.9)
						CGameManager.Instance.AimUICanvasGroup.alpha = 1f;
				}
				else if (CGameManager.Instance != null && CGameManager.Instance.AimUICanvasGroup.alpha > 0.1)
					CGameManager.Instance.AimUICanvasGroup.alpha = 0f;

				if ((state == PlayerState.Unspawned || state == PlayerState.Dead) && !CGameManager.Restarting &&
				    CGameManager.Instance != null && CGameManager.Instance.ModeExplain.alpha < 0.4f && !Spectating) {
					if (!CGameManager.Instance.clickToSpawnText.enabled) 
						CGameManager.Instance.clickToSpawnText.enabled = true;

					// Timeline after death: from 5.5 seconds the prompt shows the three-second
					// text, from 6.5 to 8.5 the two-second text, from 8.5 to 9.5 the one-second
					// text, and at 9.5 the player spawns. This path mostly serves unspawned
					// players, since the owner's respawn countdown usually brings a dead player
					// back at about 5 seconds.
					if (Get.IntervalElapsedSince(lastTimeDied, 5.5f)) {
						if (Get.IntervalElapsedSince(lastTimePlayedCountdownSound, 1f))
							lastTimePlayedCountdownSound = Time.time;

						CGameManager.Instance.clickToSpawnText.text = "Press the Fire button to Spawn" + Environment.NewLine + "<size=30>or wait 3 seconds...</size>";
						if (Get.IntervalElapsedSince(lastTimeDied, 6.5f) &&
						    !Get.IntervalElapsedSince(lastTimeDied, 7.5f)) {
							if (Get.IntervalElapsedSince(lastTimePlayedCountdownSound, 0.99f))
								lastTimePlayedCountdownSound = Time.time;
							CGameManager.Instance.clickToSpawnText.text = "Press the Fire button to Spawn" +
							                                              Environment.NewLine +
							                                              "<size=30>or wait 2 seconds...</size>";
						}
						else if (Get.IntervalElapsedSince(lastTimeDied, 7.5f) &&
						         !Get.IntervalElapsedSince(lastTimeDied, 8.5f)) {
							CGameManager.Instance.clickToSpawnText.text = "Press the Fire button to Spawn" +
							                                              Environment.NewLine +
							                                              "<size=30>or wait 2 seconds...</size>";
						}
						else if (Get.IntervalElapsedSince(lastTimeDied, 8.5f) &&
						         !Get.IntervalElapsedSince(lastTimeDied, 9.5f)) {
							if (Get.IntervalElapsedSince(lastTimePlayedCountdownSound, 0.99f))
								lastTimePlayedCountdownSound = Time.time;
							CGameManager.Instance.clickToSpawnText.text = "Press the Fire button to Spawn" +
							                                              Environment.NewLine +
							                                              "<size=30>or wait 1 second...</size>";
						}
						else if (Get.IntervalElapsedSince(lastTimeDied, 9.5f)) {
							CGameManager.Instance.clickToSpawnText.text = "Press the Fire button to Spawn";
							Born();
							state = PlayerState.Live;
						}

						// Fire, Jump or Enter spawns the player immediately once the prompt is
						// open and the mode explanation is hidden.
						if (player.GetButtonDown("Fire") || player.GetButtonDown("Jump") ||
						    player.GetButtonDown("Enter")) {
							if (CGameManager.Instance.ModeExplain.alpha < 0.1f) {
								Born();
								state = PlayerState.Live;
							}
						}
					}
					else {
						// Before the prompt opens, one random tip is chosen per death. Range(0, 5)
						// yields 0 to 4, and 4 falls to the default case.
						if (!clickToSpawnTip && !Spectating) {
							clickToSpawnTip = true;
							int randomTip = UnityEngine.Random.Range(0, 5);
							switch (randomTip) {
								case 0:
									CGameManager.Instance.clickToSpawnText.text = "<size=26>Did you know you can tap Q to swap weapons?</size>".Colored(Color.cyan);
									break;
								case 1:
									CGameManager.Instance.clickToSpawnText.text = "<size=26>Did you know that if you stand still for long enough you'll recover health?</size>".Colored(Color.cyan);
									break;
								case 2:
									CGameManager.Instance.clickToSpawnText.text = "<size=26>Did you know that holding the box cutter makes you run faster?</size>";
									break;
								case 3:
									CGameManager.Instance.clickToSpawnText.text = "<size=26>Did you know that with camping penalties turned on, stickers will appear in your box if you stand still too long?</size>".Colored(Color.cyan);
									break;
								default:
									CGameManager.Instance.clickToSpawnText.text = "<size=26>Did you know that the first commercially made cardboard box was made in 1817 in england?</size>".Colored(Color.cyan);
									break;
							}
						}
						if (!CGameManager.Instance.clickToSpawnText.enabled && !Spectating) 
							CGameManager.Instance.clickToSpawnText.enabled = true;
						
					}
				}
				else {
					if (CGameManager.Instance != null && CGameManager.Instance.clickToSpawnText.enabled)
						CGameManager.Instance.clickToSpawnText.enabled = false;
				}
			}
			
			// The knife mesh is hidden while the flag is held, using the same 0.25-second window
			// that forces the knife.
			if (boxCutterMeshRenderer != null && boxCutterMeshRenderer.enabled != Get.IntervalElapsedSince(lastTimeHeldFlag, 0.25f))
				boxCutterMeshRenderer.enabled = Get.IntervalElapsedSince(lastTimeHeldFlag, 0.25f);
			
			if (deadBox.gameObject.activeInHierarchy != (state == PlayerState.Dead)) 
			    deadBox.gameObject.SetActive(state == PlayerState.Dead);
				
			if (liveBox.gameObject.activeInHierarchy != (state == PlayerState.Live))
				liveBox.gameObject.SetActive(state == PlayerState.Live);
		}
		
		/// <summary>
		/// Resets every timer that idle, regeneration, invulnerability and unstick checks measure
		/// from. It also resets streak, aggressor and reload, sets the fire particle style by mode,
		/// and refills ammo and health to their maximums. The weapon is set back to the gun. The
		/// unstick check timer is set 0.1 seconds back so its first pass runs immediately.
		/// </summary>
		public void Born() {
			if(photonView.owner != null) 
				Debug.Log("Spawned " + photonView.owner.name);
			lastTimeDuckTapeStuckCheck = Time.time - 0.1f;
			clickToSpawnTip = false;
			lastTimeSpawned = Time.time;
			lastTimeMoved = Time.time;
			lastTimeInput = Time.time;
			lastTimeFireScoreTick = Time.time;
			Get.SetLayerRecursively(gameObject, 8);
			killStreak = 0;
			lastHitBy = -1;
			Reloading = false;
			
			
			if (CGameManager.gameMode == GameMode.OneShot)
				maxAmmo = 1;
			
			if (CGameManager.gameMode == GameMode.SuperBox) {
				FireParticle.startColor = JuggerBoxFXColor;
				FireParticle.startLifetime = 1.25f;
			}
			else {
				Color col = Color.white;
				col.a = 0.25f;
				FireParticle.startColor = col;
				FireParticle.startLifetime = 1f;
			}
			this.state = PlayerState.Live;
			
			Ammo = maxAmmo;
			Health = MaxHealth;
			
			if (photonView.isMine && !isEnemyAI) {
				if (myPlayer != this) 
					myPlayer = this;
				AmmoUI.SetAmmoText(Ammo, true);
				HealthUI.SetHealthText(Health, true);
			}
			
			CurrentWeapon = 1;
			// With lastTimeInput just reset, the owner computes zero stickers here, clearing any
			// left from before.
			HandleStickers();
			DucktTapeUnstuck();
			SoundManagerExtensionMethods.PlaySound("BoxSpawn", transform.position);
			// The owner resets camera zoom and starts the one-second unstick routine through the
			// runner.
			if (photonView.isMine) {
				cameraWork.SetZoomToCurrent();
				timing.RunProcess(DucktTapeUnstuck());
			}
			SetVisual();
		}

		/// <summary>
		/// Waits 0.2 seconds, then checks every 0.2 seconds for one second. Only horizontal
		/// distance counts, with y zeroed, so stacked players also count. If any living player is
		/// within 2 units, this player jumps to a random spawn point for its team.
		/// </summary>
		IEnumerator<float> DucktTapeUnstuck() {
			float startedDuckTape = Time.time;
			yield return Time.time + 0.2f;
			while (!Get.IntervalElapsedSince(startedDuckTape, 1f)) {
				bool amIStuckInSomeone = false;
				for (int i = 0; i < playersList.Count; i++) {
					if (playersList[i].transform != transform && playersList[i].state != PlayerState.Dead) {
						var playerPosition = new Vector3(playersList[i].transform.position.x, 0, playersList[i].transform.position.z);
						var mePosition = new Vector3(transform.position.x, 0, transform.position.z);
						if (playersList[i].transform != transform && playersList[i].state != PlayerState.Dead) {
							Debug.Log("Distance to me " + Get.DistanceTo(playerPosition, mePosition));
							if (Get.DistanceTo(playerPosition, mePosition) < 2f) {
								amIStuckInSomeone = true;
							}
						}
					}
				}
				if (amIStuckInSomeone)
					transform.position = SpawnPoint.GetRandomSpawnPoint(SpawnTeam).GetGroundPosition(2.5f);
				yield return Time.time + 0.2f;
			}
		}

		/// <summary>
		/// True when the camera-relative move direction is not approximately zero.
		/// </summary>
		private bool moving { get { return !moveAxis.Approximately(Vector3.zero); } }

		/// <summary>
		/// The input vector is normalized so diagonals aren't faster: (1, 0, 1) becomes about
		/// (0.707, 0, 0.707). It is then turned into camera space; moveVelocity keeps only x and z,
		/// dropping any vertical part from camera pitch. Typing in chat zeroes it.
		/// </summary>
		public void TryMovement(float h, float v){
			if (!canMove) return;
			moveAxis = new Vector3(h, 0, v);
			moveAxis.y = 0;
			if (!Get.Approximately(moveAxis, Vector3.zero))
				moveAxis.Normalize();
			else
				moveAxis = Vector3.zero;
			moveAxis = MainCamera.transform.TransformDirection(moveAxis);
			if (CChat.TypingChat)
				moveAxis = Vector3.zero;
			TryApplyMovement();
		}
		
		/// <summary>
		/// General kill message to call all clients to display the RPCKillMessage
		/// </summary>
		/// <param name="killer">Who killed</param>
		/// <param name="killed">Who died</param>
		[PunRPC]
		public void RPCKillMessage(string killer, string killed) {
			string trimmedKiller = killer.Trim();
			string trimmedKilled = killed.Trim();
			string killmessage = (trimmedKiller + " killed " + trimmedKilled).Colored(Color.yellow);
			AlertManager.Alert(killmessage, Color.white, AlertType.TopSmall, 1.5f, 0.9f);
			CChat.ReceiveKillMessage(killmessage);
		}
		/// <summary>
		/// Delivered to the killer's owner, so the stat changes happen where they are owned and
		/// streamed. SuperBox scores only while on fire; King of the Boxes and Capture the Flag
		/// count kills only; other modes add both. The victim's name is announced to everyone, and
		/// OneShot refills the single round.
		/// </summary>
		[PunRPC]
		public void KillMessage(int otherPlayer) {
			CPlayerManager theOtherGuy = GetPlayerFromID(otherPlayer);
			if (theOtherGuy != null) {
				switch (CGameManager.gameMode) {
					case GameMode.SuperBox:
						if (IsOnFire)
							Score++;
						Kills++;
						break;
					case GameMode.KingOfTheBoxes:
						Kills++;
						break;
					case GameMode.CaptureTheFlag:
						Kills++;
						break;
					default:
						Score++;
						Kills++;
						break;
				}

				lastKilled = Time.time;
				killInLittleTime++;
				killStreak++;
				CheckForKillStreakFire();
				if (photonView.owner != null && theOtherGuy.photonView.owner != null)
				    photonView.RPC("RPCKillMessage", PhotonTargets.All, photonView.owner.name, theOtherGuy.photonView.owner.name);

				if (photonView.isMine && CGameManager.Instance != null)
					CGameManager.Instance.lastPlaceDidKill = theOtherGuy.transform.position;

				if (CGameManager.gameMode == GameMode.OneShot) {
					Ammo = 1;
					maxAmmo = 1;
					if (photonView.isMine)
						AmmoUI.SetAmmoText(Ammo);
				}
			}
		}

		/// <summary>
		/// Called after each streak increment, so the messages at 3 and 10 fire once per streak.
		/// Fire starts at 5 or more outside SuperBox, and only once thanks to the IsOnFire guard.
		/// AI and ownerless views are skipped.
		/// </summary>
		public void CheckForKillStreakFire() {
			if(isEnemyAI)
				return;
			if (photonView.owner == null)
				return;
			if(killStreak == 3) 
				photonView.RPC("RPCAllMessage", PhotonTargets.All, Get.Colored(photonView.owner.name + " can't contain itself!", Color.yellow), false, true);
			if (killStreak >= 5 && CGameManager.gameMode != GameMode.SuperBox && !IsOnFire) {
				IsOnFire = true;
				photonView.RPC("RPCAllMessage", PhotonTargets.All, Get.Colored(photonView.owner.name + " is on fire!", Color.red), true, true);
			}
			if(killStreak == 10) 
				photonView.RPC("RPCAllMessage", PhotonTargets.All, Get.Colored(photonView.owner.name + " is unboxable!", Color.red), false, true);
		}

		/// <summary>
		/// Routes the kill to the killer's owner, or to everyone when the killer's view has no
		/// owner.
		/// </summary>
		public void AlertOfKill(CPlayerManager victim, CPlayerManager killer) {
			if (killer.photonView.owner != null)
				photonView.RPC("KillMessage", killer.photonView.owner, victim.photonView.viewID);
			else
				photonView.RPC("KillMessage", PhotonTargets.All, victim.photonView.viewID);
		}
		
		public void AlertAll(string message, bool chat, bool alert) {
			photonView.RPC("RPCAllMessage", PhotonTargets.All, message, chat, alert);
			Debug.Log("Doing alert all");
		}

		/// <summary>
		/// Eases horizontal velocity toward the target speed at acceleration units per second, and
		/// back to zero at deceleration units per second. The flag penalty overrides the knife
		/// bonus: with vel 3, the knife gives 3.75 and carrying the flag gives 2.25. Once
		/// horizontal velocity settles at zero, only the vertical part is applied.
		/// </summary>
		public bool TryApplyMovement()
		{
			isMoving = moving;
			if(moving) {
				var angle = (Vector3.Dot(moveAxis, transform.forward) + 1f) / 2f;
				angle = angle + 1f * (1f - angle);

				float curVel = (float) vel;
				if (CurrentWeapon == 0)
					curVel = (float) vel * 1.25f;
				if (!Get.IntervalElapsedSince(lastTimeHeldFlag, 0.5f))
					curVel = (float) vel * 0.75f;

				moveVelocity = Vector3.MoveTowards(moveVelocity, moveAxis * curVel * angle, (float) acceleration * Time.deltaTime);

				if(charControl == null)
					charControl = GetComponent<CharacterController>();
				
				charControl.Move(velocity * Time.deltaTime);

				// Moving counts as input, resetting the idle timers used by stickers, frost and
				// regeneration.
				lastTimeInput = Time.time;
				lastTimeMoved = Time.time;
				return true;
			}else{
				moveVelocity = Vector3.MoveTowards(moveVelocity, Vector3.zero, (float) deceleration * Time.deltaTime);
				
				if(charControl == null)
					charControl = GetComponent<CharacterController>();
				
				if(!Get.Approximately(moveVelocity, Vector3.zero))
					charControl.Move(velocity * Time.deltaTime);
				else
					charControl.Move(new Vector3(0, velocity.y, 0) * Time.deltaTime);

				return false;
			}
		}

		/// <summary>
		/// Broadcasts so every client applies the same fire transfer through CGameManager.
		/// </summary>
		public void TransferFire(int setOnFireID, bool addscore) {
			photonView.RPC("RPCSetOnFire", PhotonTargets.All, setOnFireID, addscore);
		}

		[PunRPC]
		public void RPCSetOnFire(int setOnFireID, bool addscore) {
			CGameManager.DoTransferFire(setOnFireID, addscore);
		}
		
		/// <summary>
		/// Timestamps for the once-per-second master check and master-value copy in Update.
		/// </summary>
		float lastUpdatedToMaster = 0f;
		float lastCheckedMaster = 0f;

		/// <summary>
		/// An ownerless view gets its AI name. In a team, the name is colored red or cyan with a
		/// developer prefix when applicable. Without a team, it gets a per-username color, and
		/// special or developer players get a rainbow variant. Bad-word filtering applies last when
		/// enabled.
		/// </summary>
		public string coloredSpecialName {
			get {
				if (photonView.owner == null)
					return AINames[randomAIName];
				if (Team > 0) {
					string nameText = (isDev ? CxLauncher.DevNameThingie : string.Empty) + photonView.owner.name.Trim().Colored(Team == 2 ? Color.red : Color.cyan);
					return CGameManager.BadWordsFiltering ? BWFManager.ReplaceAll(nameText, ManagerMask.BadWord) : nameText;
				}
				else {
					string nameText = photonView.owner.name.Trim().Colored(CChat.ColorFromUsername(photonView.owner.name.Trim()));
					if (isSpecialRainbow || isSpecialBlues || isDev) {
						if (Team == 0) {
							nameText = (isDev ? CxLauncher.DevNameThingie : string.Empty) + ((isSpecialBlues || isDev) ? nameText.SanitizeString().Rainbow(true) : (isSpecialRainbow ? nameText.SanitizeString().Rainbow(false) : nameText));
						}
					}
					return CGameManager.BadWordsFiltering ? BWFManager.ReplaceAll(nameText, ManagerMask.BadWord) : nameText;
				}
			}
		}

		/// <summary>
		/// Each receiver filters the text itself, then routes it to chat and/or the top alert as
		/// requested.
		/// </summary>
		[PunRPC]
		public void RPCAllMessage(string message, bool chat, bool alert) {
			message = CGameManager.BadWordsFiltering ? BWFManager.ReplaceAll(message, ManagerMask.BadWord) : message;
			if (chat)
				CChat.ReceiveKillMessage(message);
			if (alert)
				AlertManager.Alert(message, Color.white, AlertType.Top, 2f, 0.8f);
		}

		/// <summary>
		/// Returns true when no CharacterController exists. Both capsule ends sit at the same
		/// point, so the cast is a sphere of 97% of the controller radius moved 0.33 units down.
		/// Only a hit on groundLayers yields true, and it records the surface normal; every other
		/// outcome returns false.
		/// </summary>
		public bool IsGrounded() {
			if (charControl == null) return true;
			
			Vector3 capsuleBottomSphere = transform.position + charControl.center;
			Vector3 capsuleTopSphere = capsuleBottomSphere;
			                   
			RaycastHit hit;
			bool isGrounded = false;
			if (Physics.CapsuleCast(capsuleTopSphere, capsuleBottomSphere, charControl.radius * 0.97f, -transform.up, out hit, 0.33f, groundLayers)) {
				isGrounded = true;
				m_GroundNormal = hit.normal;
			}
			else if (Physics.CapsuleCast(capsuleTopSphere, capsuleBottomSphere, charControl.radius * 0.97f, -transform.up, out hit, 0.33f)){
				if (hit.collider.gameObject.layer != groundLayers && hit.collider.gameObject != this.gameObject){
					isGrounded = false;
				}
			}
			else{
				isGrounded = false;
			}

			return isGrounded;
		}

		Vector3 m_GroundNormal;

		/// <summary>
		/// A view over velocity's x and z. Setting it leaves the vertical component from gravity
		/// and jumps untouched.
		/// </summary>
		private Vector3 moveVelocity { 
			get { return new Vector3(velocity.x, 0, velocity.z); } 
			set { velocity.x = value.x; velocity.z = value.z; } 
		}

		/// <summary>
		/// Jumping requires the ground and canJump. Holding the gun gives 90% force and the flag
		/// gives 75%: with jumpForce 12, that is 10.8 and 9. A jump counts as both movement and
		/// input.
		/// </summary>
		public void Jump() {
			if (!IsGrounded() || !canJump) return;
			float curJumpForce = (float) jumpForce;
			if (CurrentWeapon == 0)
				curJumpForce = (float) jumpForce;
			else
				curJumpForce = (float) jumpForce * 0.9f;
				
			if (!Get.IntervalElapsedSince(lastTimeHeldFlag, 0.5f)) 
				curJumpForce = (float) jumpForce * 0.75f;
			
			velocity.y = curJumpForce;
			SoundManagerExtensionMethods.PlaySound("BoxJump", transform.position);
			lastTimeMoved = Time.time;
			lastTimeInput = Time.time;
		}

		/// <summary>
		/// Runs on every client. Each client plays the hit sound, refreshes timers and records the
		/// aggressor, but only the owner subtracts health and decides death. On a kill, the owner
		/// alerts the killer, announces the end of a streak of 3 or more, passes SuperBox fire to
		/// the killer's owner, then calls Die.
		/// </summary>
		[PunRPC]
		void RPCTakeDamage(int damage = 4, int agressorID = -1){
			if(state != PlayerState.Live)
				return;

			if (!Get.IntervalElapsedSince(lastTimeSpawned, spawnInvulnerability))
				return;

			SoundManagerExtensionMethods.PlaySound("BoxShotImpact", transform.position);
			lastTimeMoved = Time.time;
			lastTimeInput = Time.time;
			lastTimeHit = Time.time;
			lastHitBy = agressorID;
			HandleStickers();

			if (photonView.isMine) {
				if(!isEnemyAI) {
					CGameManager.lastTimeFoundAction = Time.time;
					CGameManager.lastActionAmount++;
				}
				Health -= damage;
				if (agressorID != -1) {
					CPlayerManager agressor = GetPlayerFromID(agressorID);
					if (agressor != null && TakeDamageEvent != null)
						TakeDamageEvent.Invoke(agressor);
				}
				if (Health <= 0 && state == PlayerState.Live) {
					Health = 0;
					
					if (agressorID != -1) {
						CPlayerManager theGuy = GetPlayerFromID(agressorID);
						if (theGuy != null) {
							theGuy.AlertOfKill(this, theGuy);
							if (killStreak >= 3 && photonView.owner != null && theGuy.photonView.owner != null)
								photonView.RPC("RPCAllMessage", PhotonTargets.All, Get.Colored(theGuy.photonView.owner.name + " delivered " + photonView.owner.name + " up!", Color.green), false, true);
							
							if (CGameManager.gameMode == GameMode.SuperBox && IsOnFire)
								TransferFire(theGuy.photonView.ownerId, true);
						}
					}
					Die();
				}
			}
			// Other clients read Health here as the last streamed value. lastExclamation is
			// refreshed on every hit, so the marker and name only appear after a five-second gap
			// without hits. The owner never sees its own marker.
			if (Health > 0) {
				if (Get.IntervalElapsedSince(lastExclamation, 5f) && !photonView.isMine) {
					var exclamation = ExclamationPrefab.Spawn();
					exclamation.position = transform.position;
					var nameShower = nameShowerPrefab.Spawn();
					nameShower.transform.position = transform.position.Above(1);
					SoundManagerExtensionMethods.PlaySound("BoxFound", transform.position);
					nameShower.SetName(coloredSpecialName);
				}
				lastExclamation = Time.time;

				shake.shake(0.5f);
				
				Transform effect = EffectHurt.Spawn();
				effect.transform.position = transform.position;
			}
			else {
				Transform effect = EffectDeath.Spawn();
				effect.transform.position = transform.position;
			}
		}

		private Shake shake;

		// Call this to deal damage from another source
		public void TakeDamage(int damage, int agressorID){
			// Rejected locally unless live and at least two seconds past the last death. The RPC
			// then runs on all clients, including this one.
			if (this.state != PlayerState.Live || !Get.IntervalElapsedSince(lastTimeDied, 2f)) return;

			photonView.RPC("RPCTakeDamage", PhotonTargets.All, damage, agressorID);
		}
		
		/// <summary>
		/// Falling speed is capped at 30 units per second. For example, with gravity 30, a player
		/// reaches the cap after one second of falling from rest.
		/// </summary>
		public void addGravity() {
			if(charControl == null) return;
			
			velocity.y -= (float) gravity * Time.deltaTime;
			if(velocity.y < -30f)
				velocity.y = -30f;
		}

		/// <summary>
		/// Clearing the team reopens the team picker in UpdateMine. Changes are allowed at most
		/// once every ten seconds.
		/// </summary>
		public void ChangeTeam() {
			if (Get.IntervalElapsedSince(lastTimeChangedTeams, 10f)) {
				Team = 0;
				lastTimeChangedTeams = Time.time;
			}
		}

		/// <summary>
		/// Sends the text with this view's ID to every client, which filters it on receipt.
		/// </summary>
		public void SendChatMessage(string message) {
			photonView.RPC("ReceiveChatMessage", PhotonTargets.All, message, photonView.viewID);
		}

		[PunRPC]
		public void ReceiveChatMessage(string message, int senderID) {
			CChat.ReceiveMessage(CGameManager.BadWordsFiltering ? BWFManager.ReplaceAll(message, ManagerMask.BadWord) : message, senderID);
		}
	}
}
