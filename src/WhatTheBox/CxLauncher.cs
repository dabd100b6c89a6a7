/*
 * Runs the main-menu lobby: it connects to a Photon region master server, keeps an on-screen room
 * list in step with Photon's lobby list, creates rooms from the chosen mode, maps and password,
 * and joins rooms at random, by name, or after a password check. Awake sets the static instance
 * and the static ID and colour tables, and on the first load starts the name-server and region
 * connection. Update then polls the connection state, resyncs the room listings every 2 seconds,
 * fetches per-region room counts every 5 seconds, and reconnects to the saved region every 14
 * seconds while not in the lobby. Built-in maps and custom maps from local folders and Steam
 * workshop files share possibleMaps, each with a spawned toggle that mapsString reads. The
 * isConnecting and connectWhenChangingServerToggles flags let the UI handlers and Photon callbacks
 * tell a user-started action from an automatic reconnect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using DG.Tweening;
using ExitGames.Client.Photon;
using ExitGames.Demos.DemoAnimator;
using ExitGames.Demos.DemoPunVoice;
using Facepunch.Steamworks;
using GameSparks.Core;
using GameSparks.Platforms;
using TorsaNex.uMyGUI;
using MovementEffects;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Random = UnityEngine.Random;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace WhatTheBox{

	public class CxLauncher : Photon.PunBehaviour {
		/// <summary>
		/// Set in Awake. The static helpers AskForPassword, ConfirmCustom and
		/// DismissEnterPasswordWindow go through it, so they act on the launcher that woke last.
		/// </summary>
		public static CxLauncher instance;

		/// <summary>
		/// Time.time of the last room-list resync. Update compares it with a 2-second interval.
		/// </summary>
		private float lastTimeUpdatedRooms;

		/// <summary>
		/// Static, so it outlives scene reloads. Each Awake adds specialRainbowIDs again, and the
		/// set drops the repeats.
		/// </summary>
		public static HashSet<UInt64> RainbowIDs = new HashSet<UInt64>();
		
		public static HashSet<UInt64> BlueIDs = new HashSet<UInt64>();
		
		/// <summary>
		/// Listings now shown. Each listing's name is its Photon room name, which Update matches
		/// on. Entries are pooled and go back through Recycle.
		/// </summary>
		public	List<ServerListing>	rooms = new List<ServerListing>();
		public ServerListing serverListingPrefab;

		public MapSelectionToggle mapSelectionTogglePrefab;

		/// <summary>
		/// Built-in maps first, then the custom maps that CreateCustomMapToggleFromJson appends.
		/// IsMapForMode(int, ...) indexes straight into this list, and ChangedGameMode, mapsString
		/// and SelectAllMaps read each entry's toggle.
		/// </summary>
		public 	List<Map>			possibleMaps = new List<Map>();

		public CanvasGroup			CreateRoomMenu;

		public CanvasGroup			RoomListMenu;

		public CanvasGroup			EnterPassword;

		public GameObject CreatePasswordGO;

		public GameObject CancelConnectionButton;

		public Transform			mapSelectionToggleGrid;

		public Toggle				useCreatePassword;

		public Toggle				hideShowPasswordRooms;

		/// <summary>
		/// Per-region room counts, written by UpdateRoomAmountRequest. The regions are in the same
		/// order as getCloudRegion.
		/// </summary>
		public	TMPro.TextMeshProUGUI	RoomAmountUS;
		public	TMPro.TextMeshProUGUI	RoomAmountUSW;
		public	TMPro.TextMeshProUGUI	RoomAmountCAE;
		public	TMPro.TextMeshProUGUI	RoomAmountSA;
		public	TMPro.TextMeshProUGUI	RoomAmountASIA;
		public	TMPro.TextMeshProUGUI	RoomAmountJP;
		public	TMPro.TextMeshProUGUI	RoomAmountAU;
		public	TMPro.TextMeshProUGUI	RoomAmountEU;

		public	Button		createRoomButtonGameObject;

		public	Button		quickPlayButtonGameObject;

		[Tooltip("The Ui Panel to let the user enter name, connect and play")]
		public GameObject controlPanel;
		
		[Tooltip("The Ui Text to inform the user about the connection progress")]
		public TMPro.TextMeshProUGUI feedbackText;

		[Tooltip("The maximum number of players per room")]
		public byte maxPlayersPerRoom = 4;

		[Tooltip("The UI Loader Anime")]
		public LoaderAnime loaderAnime;

		public TMPro.TextMeshProUGUI noRoomsAvailable;

		public Transform holderOfRooms;
		
		public InputField	roomNameField;

		public InputField passwordCreationInputField;

		public InputField passwordJoiningInputField;
		
		public Toggle		customizeRoom;

		public Toggle penaltiesRoom;

		public Slider maxPlayersSlider;

		public Slider matchDurationSlider;
		/// <summary>
		/// In seconds. DoCreateRoom sets it from the slider's minutes, for example 5 on the slider
		/// gives 300, and CreateRoom stores it as the "duration" property.
		/// </summary>
		public 	int 		MatchDuration 							= 300;

		public	Dropdown	GameModeDropdown;

		public BoundTooltipTrigger GameModeDropdownToolTip;

		/// <summary>
		/// Set by ChangedGameMode. The customized dropdown entry also leaves it at Deathmatch.
		/// </summary>
		public 	GameMode 	currentGameMode							= GameMode.Deathmatch;

		public Dropdown		masterServerDropdown;

		public TMPro.TextMeshProUGUI masterConnectionFeedback;

		public TMPro.TextMeshProUGUI peerConnectionFeedback;

		private bool connectedToMaster;
		
		/// <summary>
		/// Check if it's possible that a stupid steam glitch is happening, happens sometimes
		/// </summary>
		private float lastTimeTriedJoinedLobby;

		public GameObject profileButtonGameObject;

		public GameObject levelEditorButtonGameObject;

		public GameObject workshopButtonGameObject;

		public bool haxpasswords;

		/// <summary>
		/// Copied into the static DevID in Awake.
		/// </summary>
		public 	ulong		devID;

		public 	ulong[]		specialRainbowIDs;

		public 	ulong[]		specialBlueIDs;

		public static ulong DevID;

		public static string[]	hexBlues;

		/// <summary>
		/// Inspector values that Awake copies into the static hexRainbow, so code without a
		/// launcher reference can read them.
		/// </summary>
		public 	string[]	HexRainbow;
		public static string[]	hexRainbow;

		/// <summary>
		/// Flags given as the mode of every custom map. IsMapForMode ANDs them with the current
		/// mode.
		/// </summary>
		[EnumFlags]
		public GameMode customMapGameModes;

		public static string DevNameThingie							= string.Empty;

		/// <summary>
		/// Region index 0–7, in the same order as serverToggles, getCloudRegion and
		/// ConnectMasterServerBasedDropdown. It is static, so a reloaded menu reselects and
		/// reconnects to the same region.
		/// </summary>
		public static int lastTriedConnectServer					= 0;

		public bool ShowDebugLogs 									= true;

		#region Steam Workshop API

		/// <summary>
		/// Passed to ConnectUsingSettings and stored as each created room's "version" property.
		/// Rooms carrying another version get no listing and are left out of the region counts.
		/// </summary>
		public static string _gameVersion							= "1.7.1cx";

		public static string SteamName								= string.Empty;
		
		public static ulong steamID									= 0;

		/// <summary>
		/// Mirrors ShowDebugLogs on each OnEnable.
		/// </summary>
		public static bool 	DoDebug									= true;

		/// <summary>
		/// One toggle per region. A toggle's index is the region index.
		/// </summary>
		public UnityEngine.UI.Toggle[] serverToggles;

		/// <summary>
		/// Makes the "no games" text be written once per stay in the lobby. It is cleared whenever
		/// the state text is shown instead.
		/// </summary>
		private bool noRoomsMessageWritten;

		/// <summary>
		/// Handles for Steam UGC queries. The matching completion callbacks release them.
		/// </summary>
		private Steamworks.UGCQueryHandle_t subscribedQueryHandle;
		private Steamworks.UGCQueryHandle_t publishedQueryHandle;
		private Steamworks.CallResult<Steamworks.CreateItemResult_t> 				OnCreateItemResult;
		private Steamworks.CallResult<Steamworks.CreateItemResult_t> 				OnCreateModeResult;
		private Steamworks.CallResult<Steamworks.SubmitItemUpdateResult_t> 			OnSubmitItemResult;
		private Steamworks.CallResult<Steamworks.SubmitItemUpdateResult_t> 			OnSubmitModeResult;
		private Steamworks.CallResult<Steamworks.SteamUGCQueryCompleted_t> 			OnSteamUGCQueryCompletedCallResult;
		private Steamworks.CallResult<Steamworks.SteamUGCQueryCompleted_t> 			OnSteamSubscribedQueryCompletedCallResult;
		private Steamworks.CallResult<Steamworks.RemoteStorageSubscribePublishedFileResult_t> OnRemoteStorageSubscribePublishedFileResultCallResult;

		#endregion

		/// <summary>
		/// Static guard for the one-time connection setup in Awake. It stays true for later loads
		/// of this scene, so those loads do not reconnect from scratch.
		/// </summary>
		public static bool initialized 								= false;

		protected Timing _timing;

		#region Methods

		/// <summary>
		/// Created lazily: it reuses a Timing already on this GameObject or adds one, then caches
		/// it, so callers of RunProcess need no setup.
		/// </summary>
		public Timing timing
		{
			get {
				if (_timing != null)
					return _timing;
				
				if (_timing == null)
				{
					_timing = this.gameObject.GetComponent<Timing>();
					if (_timing != null)
						return _timing;
				}
				
				if (_timing == null)
					_timing = this.gameObject.AddComponent<Timing>();
				
				return _timing;
			}
		}

		/// <summary>
		/// Runs on Timing. Each yielded value is an absolute Time.time to resume at, so the
		/// coroutine waits about 1.5 s after Awake's name-server request before asking for regions,
		/// then 0.1 s more before connecting to the saved region.
		/// </summary>
		private IEnumerator<float> WaitAndGetRegions() {
			PhotonNetwork.networkingPeer.AppId = PhotonNetwork.PhotonServerSettings.AppID;
			yield return Time.time + 1.5f;
			Debug.Log("Get Regions " + PhotonNetwork.networkingPeer.GetRegions());
			yield return Time.time + 0.1f;
			ConnectMasterServerBasedDropdown(lastTriedConnectServer);
			// Restarts the 14-second retry window in Update, so the connect just issued is not
			// repeated at once.
			lastTimeTriedJoinedLobby = Time.time;
		}
		
		/// <summary>
		/// Update calls this whenever connectionStateDetailed differs from lastState. On reaching
		/// the name server, it requests the master of the saved region; an index outside 0–7 falls
		/// back to us through getCloudRegion.
		/// </summary>
		public void StateChanged(ClientState cState) {
			switch (cState) {
				case ClientState.ConnectedToNameServer:
					bool c = PhotonNetwork.networkingPeer.ConnectToRegionMaster(getCloudRegion(lastTriedConnectServer));
					Debug.Log(c.ColorStringBool("Connected to region","Not connected to region"));
					break;
			}
		}


		/// <summary>
		/// Both call results must exist before GetSubscribedContentForUser calls Set on one. When
		/// Steam is not ready yet, one retry runs 1 s later through DelayedGetSubscribedItems.
		/// </summary>
		private void OnEnable() {
			DoDebug = ShowDebugLogs;
			if (SteamManager.Initialized) {
				OnSteamUGCQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
				OnSteamSubscribedQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSubscribedQueryCompleted);
				uint numUGCItemsSubscribed = Steamworks.SteamUGC.GetNumSubscribedItems();
				uint result = Steamworks.SteamUGC.GetSubscribedItems(new PublishedFileId_t[numUGCItemsSubscribed], numUGCItemsSubscribed);
				GetSubscribedContentForUser();
			} else {
				Invoke("DelayedGetSubscribedItems",1);
			}
			
		}

		/// <summary>
		/// Same sequence as OnEnable, but it gives up with a log line if Steam is still not
		/// initialized.
		/// </summary>
		public void DelayedGetSubscribedItems() {
			if (!SteamManager.Initialized) {
				Debug.Log(Get.ColorString("SteamManager not logged in :(", Color.red));
				return;
			}

			OnSteamUGCQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
			OnSteamSubscribedQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSubscribedQueryCompleted);
			uint numUGCItemsSubscribed = Steamworks.SteamUGC.GetNumSubscribedItems();
			uint result = Steamworks.SteamUGC.GetSubscribedItems(new PublishedFileId_t[numUGCItemsSubscribed], numUGCItemsSubscribed);
			GetSubscribedContentForUser();
		}

		/// <summary>
		/// Queries the current user's subscribed items, page 1, newest first. Steam later runs
		/// OnSubscribedQueryCompleted through the call result registered here.
		/// </summary>
		public void GetSubscribedContentForUser() {
			subscribedQueryHandle = Steamworks.SteamUGC.CreateQueryUserUGCRequest(Steamworks.SteamUser.GetSteamID().GetAccountID(), Steamworks.EUserUGCList.k_EUserUGCList_Subscribed, Steamworks.EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, Steamworks.EUserUGCListSortOrder.k_EUserUGCListSortOrder_CreationOrderDesc, Steamworks.AppId_t.Invalid, Steamworks.SteamUtils.GetAppID(), 1);
			OnSteamSubscribedQueryCompletedCallResult.Set(Steamworks.SteamUGC.SendQueryUGCRequest(subscribedQueryHandle));
		}

		/// <summary>
		/// Frees the query handle that GetSubscribedContentForUser allocated.
		/// </summary>
		private void OnSubscribedQueryCompleted(SteamUGCQueryCompleted_t pCallback, bool bIOFailure) {
			Steamworks.SteamUGC.ReleaseQueryUGCRequest(subscribedQueryHandle);
		}

		private void OnSteamUGCQueryCompleted(SteamUGCQueryCompleted_t pCallback, bool bIOFailure) {
			Steamworks.SteamUGC.ReleaseQueryUGCRequest(publishedQueryHandle);
		}

		#endregion

		/// <summary>
		/// Runs before Start. It fixes the static instance, the listing pool, the region toggles, a
		/// default room name and the static tables, then starts the first connection only once per
		/// program run.
		/// </summary>
		void Awake() {
			PhotonNetwork.networkingPeer.AppId = PhotonNetwork.PhotonServerSettings.AppID;
			instance = this;

			Cursor.visible = true;

			// The listing pool has to exist before Update spawns listings from it.
			ObjectPoolExtensions.CreatePool(serverListingPrefab);

			lastTimeConnected = Time.time;
			// The flag is off while isOn is set, so each toggle's change handler,
			// ConnectMasterServerBasedToggle, returns at once instead of reconnecting once per
			// toggle.
			connectWhenChangingServerToggles = false;
			int i;
			for (i = 0; i < serverToggles.Length; i++) {
				serverToggles[i].isOn = i == lastTriedConnectServer;
			}
			connectWhenChangingServerToggles = true;
			lastTimeTriedJoinedLobby = Time.time;

			// The integer Random.Range excludes its upper bound, so rng is 0–13 and every case
			// below can be picked. For example, rng 5 with a suffix of 42 gives "Falafel Room 42";
			// the suffix runs 0–899.
			int rng = Random.Range(0, 14);
			string randomName = "Awesome";
			switch (rng)
			{
				case 0:
					randomName = "Crazy";
					break;
				case 1:
					randomName = "Box";
					break;
				case 2:
					randomName = "Sick";
					break;
				case 3:
					randomName = "Cool";
					break;
				case 4:
					randomName = "Cardboard";
					break;
				case 5:
					randomName = "Falafel";
					break;
				case 6:
					randomName = "Dank";
					break;
				case 7:
					randomName = "Red";
					break;
				case 8:
					randomName = "Cake";
					break;
				case 9:
					randomName = "What";
					break;
				case 10:
					randomName = "Banana";
					break;
				case 11:
					randomName = "Delivery";
					break;
				case 12:
					randomName = "Meme";
					break;
				case 13:
					randomName = "Harambe";
					break;
			}
			roomNameField.text = randomName + " Room " + Random.Range(0, 900);
			DevNameThingie = Get.Colored("<",Color.white) + Get.Colored("DEV",Color.cyan) +  "> ";

			// The inspector rainbow array and the fixed blue list are published as statics for
			// code that has no launcher reference.
			hexRainbow = new string[HexRainbow.Length];
			hexBlues = new string[] { "#ddf6ff","#abe8ff","#6bd7ff","#3ccaff","#14c0ff","#3ccaff","#6bd7ff","#abe8ff","#ddf6ff" };
			for (int x = 0; x < hexRainbow.Length; x++) {
				hexRainbow[x] = HexRainbow[x];
			}
			DevID = devID;
			for (int x = 0; x < specialRainbowIDs.Length; x++) {
				RainbowIDs.Add(specialRainbowIDs[x]);
			}
			for (int x = 0; x < specialBlueIDs.Length; x++) {
				BlueIDs.Add(specialBlueIDs[x]);
			}
			

			// First load only: it opens the name-server connection and schedules
			// WaitAndGetRegions. ConnectUsingSettings runs only if the peer is still in
			// PeerCreated after that request.
			if (!initialized) {
				Debug.Log(Get.Colored("Connection state: ", Color.yellow) + PhotonNetwork.connectionStateDetailed);
				if (loaderAnime == null) {
					Debug.LogError(Get.Colored("<b>Missing</b>", Color.red) + " loaderAnime Reference.", this);
				}
				Debug.Log("Connect to name server " + PhotonNetwork.networkingPeer.ConnectToNameServer());
				timing.RunProcess(WaitAndGetRegions());
				PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;
				// autoJoinLobby puts the client in the lobby after the master connect, which
				// Update's GetRoomList depends on. automaticallySyncScene lets later room joiners
				// follow the LoadLevel call in OnJoinedRoom.
				PhotonNetwork.autoJoinLobby = true;
				PhotonNetwork.automaticallySyncScene = true;
				if (PhotonNetwork.connectionStateDetailed == ClientState.PeerCreated) {
					PhotonNetwork.ConnectUsingSettings(_gameVersion);
				}
			}
			initialized = true;

			// The fallback name runs from Guest1 to Guest9998, because the upper bound is
			// excluded.
			if (string.IsNullOrEmpty(PhotonNetwork.playerName)) {
				PhotonNetwork.playerName = "Guest" + UnityEngine.Random.Range(1,9999);
			}

			lastTimeUpdatedRooms = Time.time;

			UpdateRoomAmountsInServers();
			
		}

		/// <summary>
		/// Turns on every map toggle, including those hidden for the current mode. mapsString still
		/// skips disabled toggles.
		/// </summary>
		public void SelectAllMaps() {
			for (int i = 0; i < possibleMaps.Count; i++) {
				possibleMaps[i].toggle.isOn = true;
			}
		}

		public void DeselectAllMaps() {
			for (int i = 0; i < possibleMaps.Count; i++) {
				possibleMaps[i].toggle.isOn = false;
			}
		}

		private float lastTimeGotAllRegionsRoomAmount;

		/// <summary>
		/// The time is stamped before the request starts, so Update's 5-second check counts from
		/// the request and not from its reply.
		/// </summary>
		public void UpdateRoomAmountsInServers() {
			lastTimeGotAllRegionsRoomAmount = Time.time;
			StartCoroutine(UpdateRoomAmountRequest());
		}

		/// <summary>
		/// The reply is JSON with a ResultCode and a Data array of "REGION+version" strings. For
		/// example, "EU+1.7.1cx" splits into region "EU" and version "1.7.1cx" and adds one to _EU.
		/// Entries for another version or an unknown region are skipped.
		/// </summary>
		private IEnumerator UpdateRoomAmountRequest() {
			WWW www = new WWW("http://rooms.example/i");
			yield return www;
			JSONObject jsonServerInfo = new JSONObject(www.text);
			www.Dispose();
			int _US						= 0;
			int _USW					= 0;
			int _CAE					= 0;
			int _SA						= 0;
			int _ASIA					= 0;
			int _JP						= 0;
			int _AU						= 0;
			int _EU						= 0;

			// A reply without ResultCode leaves every count at 0, and all labels then show the
			// small zero.
			if (jsonServerInfo.HasField("ResultCode")) {
				long resultCode = jsonServerInfo["ResultCode"].i;
				// ResultCode 1 only adds a log line; Data is still read.
				if (resultCode == 1) {
					Debug.Log(Get.ColorString("NO ROOMS AVAILABLE ANYWHERE :(", Color.red));
				}

				if (jsonServerInfo.HasField("Data")) {
					JSONObject Data = jsonServerInfo["Data"];
					for (int i = 0; i < Data.Count; i++) {
						// First and Last of the '+' split give the region and the version. A
						// string with no '+' yields itself for both, so it counts only if it
						// equals the game version and also names a region.
						string version		= Data[i].str.Split('+').Last();
						string region		= Data[i].str.Split('+').First();
						if (version == _gameVersion && region != null) {
							switch (region)
							{
								case "US":
									_US++;
									break;
								case "USW":
									_USW++;
									break;
								case "CAE":
									_CAE++;
									break;
								case "SA":
									_SA++;
									break;
								case "ASIA":
									_ASIA++;
									break;
								case "JP":
									_JP++;
									break;
								case "AU":
									_AU++;
									break;
								case "EU":
									_EU++;
									break;
							}
						}
					}
				}
			}
			
			// A count of zero is shown as a smaller "0" through a rich-text size tag; other counts
			// show as plain numbers.
			RoomAmountUS.text		= _US != 0		? _US.ToString()		: "<size=-8>0</size>";
			RoomAmountUSW.text		= _USW != 0		? _USW.ToString()		: "<size=-8>0</size>";
			RoomAmountCAE.text		= _CAE != 0		? _CAE.ToString()		: "<size=-8>0</size>";
			RoomAmountSA.text		= _SA != 0		? _SA.ToString()		: "<size=-8>0</size>";
			RoomAmountASIA.text		= _ASIA != 0	? _ASIA.ToString()		: "<size=-8>0</size>";
			RoomAmountJP.text		= _JP != 0		? _JP.ToString()		: "<size=-8>0</size>";
			RoomAmountAU.text		= _AU != 0		? _AU.ToString()		: "<size=-8>0</size>";
			RoomAmountEU.text		= _EU != 0		? _EU.ToString()		: "<size=-8>0</size>";

		}
		
		/// <summary>
		/// The peer state as of the previous frame. Update uses it to notice the moment the client
		/// enters JoinedLobby.
		/// </summary>
		private ClientState lastClientState = ClientState.Disconnected;

		/// <summary>
		/// Built-in toggles must exist before ChangedGameMode reads each map's toggle. Custom maps
		/// are searched now and again in DelayedStart; because FindAllCustomMaps first removes all
		/// custom entries, the second pass replaces the first instead of doubling it.
		/// </summary>
		void Start() {
			UpdateToggleMapsNonCustom();

			if (SteamManager.Initialized) {
				SteamName	= Steamworks.SteamFriends.GetPersonaName();
				steamID		= Steamworks.SteamUser.GetSteamID().m_SteamID;
				if (GameSparks.Core.GS.Available) {
					profileButtonGameObject.gameObject.SetActive(true);
				}
				Debug.Log(SteamName + " / " + steamID);
				levelEditorButtonGameObject.gameObject.SetActive(true);
				FindAllCustomMaps();
			} else {
				Debug.Log("Steam not initialized");
				profileButtonGameObject.gameObject.SetActive(false);
				levelEditorButtonGameObject.gameObject.SetActive(false);
			}
			
			SoundManager.Init();
			MixerManager.doTransition("Menu",1);
			Screen.lockCursor = false;
			Cursor.visible = true;
			timing.RunProcess(UpdateServerConnectingText());
			ChangedGameMode();
			Invoke("DelayedStart",1f);
		}

		private void DelayedStart() {
			if (!SteamManager.Initialized) {
				Debug.Log(Get.ColorString("SteamManager not logged in :(", Color.red));
				return;
			}

			FindAllCustomMaps();
		}

		/// <summary>
		/// Only built-in maps that have no toggle yet get one, so repeated calls add nothing. Each
		/// preview sprite covers the whole texture, with a centred pivot and 100 pixels per unit.
		/// </summary>
		public void UpdateToggleMapsNonCustom() {
			for (int i = 0; i < possibleMaps.Count; i++) {
				if (!possibleMaps[i].custom && possibleMaps[i].toggle == null) {
					MapSelectionToggle x = mapSelectionTogglePrefab.Spawn(); //Must be spawned in faith
					x.transform.SetParent(mapSelectionToggleGrid);
					x.transform.localScale = Vector3.one;
					x.transform.SetZ(0);
					x.Label.text = possibleMaps[i].mLevel.mapName;
					x.transform.name = possibleMaps[i].mLevel.mapName;
					x.transform.localRotation = Quaternion.identity;
					Texture2D mMapPreview = possibleMaps[i].mLevel.mapPreview;
					Sprite sp = Sprite.Create(mMapPreview, new Rect(0, 0, mMapPreview.width, mMapPreview.height), new Vector2(0.5f, 0.5f), 100f);
					x.backgroundImage.sprite = sp;
					x.checkmarkImage.sprite = sp;
					possibleMaps[i].toggle = x.mToggle;
				}
			}
		}

		/// <summary>
		/// Walks backwards, so RemoveAt does not skip the entry that shifts into place. Custom
		/// toggles are recycled before their maps are dropped.
		/// </summary>
		public void FindAllCustomMaps() {
			for (int i = possibleMaps.Count-1; i >= 0; i--) {
				if (possibleMaps[i].custom) {
					if (possibleMaps[i].toggle) {
						possibleMaps[i].toggle.Recycle();
					}

					possibleMaps.RemoveAt(i);
				}
			}
			string path = LevelSerializer.GetPath();
			
			Debug.Log((Get.ColorString("Finding custom maps ", Color.white)) + path + " amount: " + Directory.GetFiles(path).Length);

			LevelSerializer.instance.FindWorkshopItems();
			
			//Local ones
			List<string> alreadyImportedFiles = new List<string>();
			// Only the immediate subfolders of the map path are scanned. A .json lying directly in
			// the path, or nested deeper, is not picked up.
			foreach (string mapFolder in Directory.GetDirectories(path)) {
				foreach (string file in Directory.GetFiles(mapFolder)) {
					if (file.EndsWith(".json")) {
						try {
							CreateCustomMapToggleFromJson(file);
							alreadyImportedFiles.Add(Path.GetFileName(file));
						}
						catch (Exception e) {
							// A failing file is logged and skipped, and the scan goes on with the
							// rest.
							Debug.Log("Couldn't find file");
							Debug.LogError(e);
						}
						Debug.Log(file);
					}
				}
			}

			//And workshop ones
			foreach (WorkshopLevelPath wPath in LevelSerializer.workshopLevelFiles) {
				// Duplicates are found by file name alone, so a local map with the same file name
				// as a workshop map keeps the workshop copy from being added.
				if (!string.IsNullOrEmpty(wPath.jsonFile) && !alreadyImportedFiles.Contains(Path.GetFileName(wPath.jsonFile))) {
					try {
						MapSelectionToggle m = CreateCustomMapToggleFromJson(wPath.jsonFile, wPath.mapPreview);
						// The workshop ID from the file listing replaces the one
						// CreateCustomMapToggleFromJson copied from the level data.
						m.workshopId = wPath.WorkshopFileId;
						m.UpdateWorkshopName();
						alreadyImportedFiles.Add(Path.GetFileName(wPath.jsonFile));
					}
					catch (Exception e) {
						Debug.Log("Couldn't find file");
						Debug.LogError(e);
					}
					Debug.Log((wPath.jsonFile.ColorString(Color.magenta)));
				}

			}
		}

		/// <summary>
		/// Any read or deserialization error propagates to FindAllCustomMaps, which catches it. The
		/// reader is closed before deserializing.
		/// </summary>
		private MapSelectionToggle CreateCustomMapToggleFromJson(string file, string directPicturePath = "") {
			StreamReader reader = new StreamReader(file);
			string levelAsJsonString = reader.ReadToEnd();
			reader.Close();
			Level levelFile = LevelSerializer.instance.DeserializeJson(levelAsJsonString);
					
			Map mMap = new Map();
			mMap.custom = true;
			mMap.mode = customMapGameModes;
			mMap.mLevel = levelFile;
			MapSelectionToggle toggleMap = mapSelectionTogglePrefab.Spawn(); //Must be spawned in faith
			toggleMap.workshopId = levelFile.WorkshopFileId;
			toggleMap.transform.SetParent(mapSelectionToggleGrid);
			toggleMap.transform.localScale = Vector3.one;
			toggleMap.transform.SetZ(0);
			toggleMap.Label.text = levelFile.mapName;
			// The name ends with mapFileExtension. mapsString takes this name, and OnJoinedRoom
			// checks that same ending to load the CustomLevel scene instead of a scene of that
			// name.
			toggleMap.transform.name = levelFile.mapName + LevelSerializer.mapFileExtension;
			toggleMap.transform.localRotation = Quaternion.identity;
			//Load preview, select as toggle image
			bool getManualPicture = false;
			string picPath = directPicturePath;

			// With no direct picture, the last .jpg in the json's folder is used, in the order
			// Directory.GetFiles returns them. With no .jpg there, the preview embedded in the
			// level is used. A workshop picture path is always loaded as given.
			if (string.IsNullOrEmpty(picPath)) {
				//Regular directory path given
				foreach (string f in Directory.GetFiles(Path.GetDirectoryName(file))) {
					if (f.EndsWith(".jpg")) {
						getManualPicture = true;
						picPath = f;
					}
				}
				
			} else {
				//Directly used workshop file given
				getManualPicture = true;
			}
			
			Sprite sp = null;
			if (getManualPicture) {
				Texture2D mMapPreview = Utils.LoadTextureFromFile(picPath);
				sp = Sprite.Create(mMapPreview, new Rect(0, 0, mMapPreview.width, mMapPreview.height), new Vector2(0.5f, 0.5f), 100f);
			} else {
				sp = Sprite.Create(levelFile.mapPreview, new Rect(0, 0, levelFile.mapPreview.width, levelFile.mapPreview.height), new Vector2(0.5f, 0.5f), 100f);
			}

			toggleMap.backgroundImage.sprite =  sp;
			toggleMap.checkmarkImage.sprite	 =  sp;
			mMap.toggle						 = toggleMap.mToggle;
			possibleMaps.Add(mMap);

			return toggleMap;
		}

		/// <summary>
		/// Setting isOn on the other toggles fires their change handlers, which come back here; the
		/// flag makes those calls return. Only the clicked toggle stays on, and its index picks the
		/// region, so the third toggle connects to cae.
		/// </summary>
		public void ConnectMasterServerBasedToggle(UnityEngine.UI.Toggle servertoggle) {
			if (!connectWhenChangingServerToggles) {
				return;
			}

			connectWhenChangingServerToggles = false;
			for (int i = 0; i < serverToggles.Length; i++) {
				serverToggles[i].isOn = serverToggles[i] == servertoggle;
				if (serverToggles[i].isOn) {
					ConnectMasterServerBasedDropdown(i);
				}
			}
			connectWhenChangingServerToggles = true;
		}

		private bool connectWhenChangingServerToggles = true;

		/// <summary>
		/// Drops the current connection and lobby, records the index for the retry in Update and
		/// for reloads, and requests that region's master. Listings are cleared because they belong
		/// to the old region. An index outside 0–7 connects nowhere and shows the failure text.
		/// </summary>
		public void ConnectMasterServerBasedDropdown(int x) {
			//Connect once should be fine
			PhotonNetwork.Disconnect();
			PhotonNetwork.LeaveLobby();

			lastTimeTriedJoinedLobby = Time.time;
			bool success = false;
			Debug.Log("Connecting to mastersever #" + x);
			lastTriedConnectServer = x;

			switch (x) {
				case 0:
					success = PhotonNetwork.networkingPeer.ConnectToRegionMaster(CloudRegionCode.us);
					break;
				case 1:
					success = PhotonNetwork.networkingPeer.ConnectToRegionMaster(CloudRegionCode.usw);
					break;
				case 2:
					success = PhotonNetwork.networkingPeer.ConnectToRegionMaster(CloudRegionCode.cae);
					break;
				case 3:
					success = PhotonNetwork.networkingPeer.ConnectToRegionMaster(CloudRegionCode.sa);
					break;
				case 4:
					success = PhotonNetwork.networkingPeer.ConnectToRegionMaster(CloudRegionCode.asia);
					break;
				case 5:
					success = PhotonNetwork.networkingPeer.ConnectToRegionMaster(CloudRegionCode.jp);
					break;
				case 6:
					success = PhotonNetwork.networkingPeer.ConnectToRegionMaster(CloudRegionCode.au);
					break;
				case 7:
					success = PhotonNetwork.networkingPeer.ConnectToRegionMaster(CloudRegionCode.eu);
					break;
			}
			for (int i = rooms.Count - 1; i >= 0; i--) {
				rooms[i].Recycle();
			}
			rooms.Clear();
			if (success) {
				
			} else {
				masterConnectionFeedback.text = "Failed to make new connection";
			}
		}
		
		/// <summary>
		/// Checks every 0.5 s and rewrites both labels only when the peer state or region has
		/// changed. The loop never ends, so it runs for as long as the Timing component does.
		/// </summary>
		private IEnumerator<float> UpdateServerConnectingText() {
			yield return 0;
			CloudRegionCode prevCode = PhotonNetwork.networkingPeer.CloudRegion;
			ClientState prevState = PhotonNetwork.networkingPeer.State;
			while (true) {
				if (prevState != PhotonNetwork.networkingPeer.State || prevCode != PhotonNetwork.networkingPeer.CloudRegion) {
					prevCode = PhotonNetwork.networkingPeer.CloudRegion;
					prevState = PhotonNetwork.networkingPeer.State;
					masterConnectionFeedback.text =		"Status: " + PhotonNetwork.networkingPeer.State.MakeSenseOfState() + " " + Get.ColorString(PhotonNetwork.networkingPeer.CloudRegion,Color.cyan);
					peerConnectionFeedback.text =		PhotonNetwork.connectionStateDetailed.ToString();
				}
				yield return  Time.time + 0.5f;
			}
		}

		/// <summary>
		/// Start the connection process. 
		/// - If already connected, we attempt joining a random room
		/// - if not yet connected, Connect this application instance to Photon Cloud Network
		/// </summary>
		/// 
		public void Connect() {
			if (CGameManager.Cheater) {
				return;
			}

			// The name check ignores case, so "GuestX" and "guestbox" both raise the Yes/No
			// dialog, as does an empty name field. Yes runs DoReallyConnect.
			if (PhotonNetwork.playerName.ToLower().StartsWith("guest") || PlayerNameInputField.instance._inputField.text.Trim().Length < 1) {
				DialogManager.PopUpDialog("Guest name", "Are you sure you want to proceed with guest as a nickname?" + Environment.NewLine + "You can fill in a name for yourself in the input panel near YOUR NAME", DialogManager.DialogType.YesNoDialog, DoReallyConnect);
			} else {
				ReallyConnect();
			}
		}

		/// <summary>
		/// The cheat flag is checked again because time can pass while the dialog is open.
		/// </summary>
		void DoReallyConnect() {
			if (CGameManager.Cheater) {
				return;
			}
			ReallyConnect();
		}

		/// <summary>
		/// With no room name, it joins a random room whose "password" property is the empty string
		/// and whose version matches. CreateRoom stores "" for rooms without a password, so
		/// password rooms are never picked. The 0 passed as max players applies no size filter.
		/// </summary>
		public void ReallyConnect(string _roomname = "") {
			// we check if we are connected or not, we join if we are , else we initiate the connection to the server.
			if (PlayerNameInputField.instance._inputField.text.Trim().Length < 1) {
				// This fallback name runs from Guest0 to Guest299.
				PhotonNetwork.playerName = "Guest" + Random.Range(0, 300);
			}
			feedbackText.text = string.Empty;
			isConnecting = true;
			controlPanel.SetActive(false);
			// keep track of the will to join a room, because when we come back from the game we will get a callback that we are connected, so we need to know what to do then
			joiningRoom = true;
			if (loaderAnime != null) {
				loaderAnime.StartLoaderAnimation();
			}
			if (CancelConnectionButton != null) {
				CancelConnectionButton.gameObject.SetActive(true);
			}
			if (PhotonNetwork.connected) {
				// #Critical we need at this point to attempt joining a Random Room. If it fails, we'll get notified in OnPhotonRandomJoinFailed() and we'll create one.
				LogFeedback("Joining Room...");
				if (string.IsNullOrEmpty(_roomname)) {
					Hashtable expectedCustomRoomProperties = new Hashtable {{"password",string.Empty},{ "version", _gameVersion }};
					PhotonNetwork.JoinRandomRoom(expectedCustomRoomProperties,0);
				} else {
					PhotonNetwork.JoinRoom(_roomname);
				}
			} else {
				LogFeedback("Connecting...");

				// #Critical, we must first and foremost connect to Photon Online Server.
				PhotonNetwork.ConnectUsingSettings(_gameVersion);
			}
			return;
		}

		/// <summary>
		/// Replaces the text rather than appending to it. Each message is shown on its own line
		/// below an empty first line.
		/// </summary>
		private void LogFeedback(string message) {
			if (feedbackText == null) {
				return;
			}
			// we do not assume there is a feedbackText defined.
			feedbackText.text = Environment.NewLine + message;
		}

		// below, we implement some callbacks of PUN
		// you can find PUN's callbacks in the class PunBehaviour or in enum PhotonNetworkingMessage

		public override void OnConnectedToMaster() {
			// isConnecting tells a user-started connect from the automatic ones (region switches
			// and the 14-second retry), which only go on to the lobby. The random join here passes
			// no version or password filter.
			Debug.Log("Region:" + PhotonNetwork.networkingPeer.CloudRegion);
			connectedToMaster = true;
			// we don't want to do anything if we are not attempting to join a room. 
			// this case where isConnecting is false is typically when you lost or quit the game, when this level is loaded, OnConnectedToMaster will be called, in that case
			// we don't want to do anything.
			if (isConnecting) {
				Debug.Log("DemoAnimator/Launcher: OnConnectedToMaster() was called by PUN. Now this client is connected and could join a room.\n Calling: PhotonNetwork.JoinRandomRoom(); Operation will fail if no room found");

				// #Critical: The first we try to do is to join a potential existing room. If there is, good, else, we'll be called back with OnPhotonRandomJoinFailed()
				PhotonNetwork.JoinRandomRoom();
			}
		}

		/// <summary>
		/// The new room is not customized, has penalties on and takes 10 players. Its mode,
		/// duration, maps and optional password come from the create-room menu's current state
		/// through CreateRoom.
		/// </summary>
		public override void OnPhotonRandomJoinFailed(object[] codeAndMsg) {
			LogFeedback(Get.Colored("No room found, creating new room", Color.red));
			Debug.Log("DemoAnimator/Launcher:OnPhotonRandomJoinFailed() was called by PUN. No random room available, so we create one.\nCalling: PhotonNetwork.CreateRoom(null, new RoomOptions() {maxPlayers = 4}, null);");

			// #Critical: we failed to join random room, maybe none exists or they are all full. No worries, we create a new room.
			CreateRoom(PhotonNetwork.playerName.Trim() + "'s room " + UnityEngine.Random.Range(0, 300), false, true, 10);
		}

		/// <summary>
		/// Gives the menu back: stops the loader, hides the cancel button and clears isConnecting.
		/// </summary>
		public override void OnDisconnectedFromPhoton() {
			loaderAnime.StopLoaderAnimation();
			if (CancelConnectionButton != null) {
				CancelConnectionButton.gameObject.SetActive(false);
			}
			isConnecting = false;
			controlPanel.SetActive(true);
		}

		/// <summary>
		/// cause holds the error code and message; the message at index 1 is shown in the dialog.
		/// </summary>
		public void OnPhotonJoinRoomFailed(object[] cause) {
			Debug.Log("OnPhotonJoinRoomFailed got called. This can happen if the room is not existing or full or closed.");
			DialogManager.PopUpDialog("Join room fail", "Error: Can't join room (full or unknown room name). " + cause[1], DialogManager.DialogType.OkDialog, null);
			loaderAnime.StopLoaderAnimation();
			if (CancelConnectionButton != null) {
				CancelConnectionButton.gameObject.SetActive(false);
			}
			isConnecting = false;
			controlPanel.SetActive(true);
		}
		
		private void ClearLogFeedback() {
		}

		/// <summary>
		/// Shows the status in the feedback line, in the log and in a dialog, then returns the menu
		/// to its idle state.
		/// </summary>
		public void OnFailedToConnectToPhoton(object parameters) {
			connectFailed = true;
			LogFeedback("OnFailedToConnectToPhoton.StatusCode: " + parameters);
			Debug.Log("OnFailedToConnectToPhoton. StatusCode: " + parameters + " ServerAddress: " + PhotonNetwork.ServerAddress);
			DialogManager.PopUpDialog("FailedtoConnect", "OnFailedToConnectToPhoton. StatusCode: " + parameters, DialogManager.DialogType.OkDialog, null);
			loaderAnime.StopLoaderAnimation();
			if (CancelConnectionButton != null) {
				CancelConnectionButton.gameObject.SetActive(false);
			}
			isConnecting = false;
			controlPanel.SetActive(true);
		}

		public override void OnJoinedLobby() {
		}

		/// <summary>
		/// A room joined without a user request is left at once. The first player draws a map at
		/// random from CGameManager.mapList; with 3 entries, Random.Range(0, 3) picks index 0–2.
		/// Names ending in the map extension load the CustomLevel scene, and any other name loads
		/// the scene of that name.
		/// </summary>
		public override void OnJoinedRoom() {
			if (isConnecting) {
				LogFeedback(Get.Colored("Entering room with ", Color.green) + PhotonNetwork.room.playerCount + " Player(s)");
				Debug.Log("DemoAnimator/Launcher: OnJoinedRoom() called by PUN. Now this client is in a room.\nFrom here on, your game would be running. For reference, all callbacks are listed in enum: PhotonNetworkingMessage");

				// #Critical: We only load if we are the first player, else we rely on `PhotonNetwork.automaticallySyncScene` to sync our instance scene.
				if (PhotonNetwork.room.playerCount == 1) {
					// #Critical
					// Load the Room Level. 
					Debug.Log("We load the 'Room for 1' ");
					// An empty map list gets "Factory", so the draw always has an entry.
					if (CGameManager.mapList.Count == 0) {
						CGameManager.mapList.Add("Factory");
					}
					ReloadManager.lastLevelLoaded = CGameManager.mapList[UnityEngine.Random.Range(0, CGameManager.mapList.Count)];
					PhotonNetwork.LoadLevel(ReloadManager.lastLevelLoaded.EndsWith(LevelSerializer.mapFileExtension) ? "CustomLevel" : ReloadManager.lastLevelLoaded);
				}
			} else {
				LogFeedback(string.Empty);
				PhotonNetwork.LeaveRoom();
			}
		}

		/// <summary>
		/// The slider gives minutes and is rounded up to whole seconds: 2.5 gives 150, and 2.51
		/// gives 151 because 150.6 rounds up. The max-players slider value is cast to byte, which
		/// drops any fraction.
		/// </summary>
		public void DoCreateRoom() {
			if (CGameManager.Cheater) {
				return;
			}

			creatingRoom = true;
			MatchDuration = Mathf.CeilToInt((matchDurationSlider.value * 60f));
			CreateRoom(roomNameField.text, customizedMode, penaltiesRoom.isOn, (byte) maxPlayersSlider.value);
		}

		/// <summary>
		/// Joins the names of toggles that are both enabled and on with '%', for example
		/// "Factory%Dock". With none chosen, every map whose mode flags match the current mode is
		/// used. The result is also passed to CustomPropertyHelper.SetCustomMapList, and it is
		/// empty only when no map fits the mode.
		/// </summary>
		public string mapsString() {
			string m = string.Empty;
			for (int i = 0; i < possibleMaps.Count; i++) {
				if (possibleMaps[i].toggle.enabled == true && possibleMaps[i].toggle.isOn) {
					if (!string.IsNullOrEmpty(m)) {m += "%";}
					m += possibleMaps[i].toggle.name;
				}
			}

			if (string.IsNullOrEmpty(m)) {//Fallback
				for (int i = 0; i < possibleMaps.Count; i++) {
					if (IsMapForMode(i,currentGameMode)) {
						if (!string.IsNullOrEmpty(m)) {m += "%";}
						m += possibleMaps[i].toggle.name;
					}
				}
			}

			CustomPropertyHelper.SetCustomMapList(m);
			return m;
		}

		/// <summary>
		/// "maps" is stored in the room but left out of the lobby properties, so listings see only
		/// mode, customized, duration, penalties, version and password.
		/// </summary>
		public void CreateRoom(string rname, bool custom, bool penalties, byte maxplayers = 10) {
			if (CGameManager.Cheater) {
				return;
			}
			#region Custom variables
			RoomOptions options											= new RoomOptions() { maxPlayers = maxplayers };
			Hashtable customvar = new Hashtable { 
				{ "gamemode", currentGameMode },
				{ "penalties", penalties },
				{ "duration", MatchDuration },
				{ "customized", custom },
				{ "maps", mapsString() },
				{ "version" , _gameVersion },
				{ "password", useCreatePassword.isOn && passwordCreationInputField.text.Length > 0 ? PasswordHash(passwordCreationInputField.text, null) : string.Empty },
			};
			options.CustomRoomProperties								= customvar; // we set custom room properties to the room that we've set up prior.
			options.customRoomPropertiesForLobby						= new[] { "gamemode","customized","duration","penalties","version","password" }; // we choose which variables from custom room properties should show up in the lobby; the password only as its salted hash.
			#endregion

			feedbackText.text											= string.Empty;
			isConnecting												= true;
			controlPanel.SetActive(false);

			if (loaderAnime != null) {
				loaderAnime.StartLoaderAnimation();
			}

			// A name already listed gets a suffix of 0–299; for example, "Box Room 5" can become
			// "Box Room 5123". The check covers only the listings shown for the current region.
			for (int i = 0; i < rooms.Count; i++) {
				if (rooms[i].roomInfo.name == rname) {
					rname = rname + UnityEngine.Random.Range(0, 300);
				}
			}
			try {
				PhotonNetwork.CreateRoom(rname, options, null);
				LogFeedback("Creating room...");
				Analytics.gua.sendEventHit("Created room with mode", custom ? "CUSTOM" : currentGameMode.ToString(), null);
			} catch (Exception e) {
				Debug.LogError(e.ToString());
				LogFeedback(e.ToString());
			}
			creatingRoom												= true;
			if (CancelConnectionButton != null) {
				CancelConnectionButton.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Runs every frame. The periodic tasks each keep their own timestamp: room counts every 5
		/// s, the lobby retry every 14 s and the room-list resync every 2 s.
		/// </summary>
		private void Update() {
			// Releasing W while holding left Shift opens the workshop browsing popup.
			if (Input.GetKeyUp(KeyCode.W) && Input.GetKey(KeyCode.LeftShift)) {
				uMyGUI_PopupManager.Instance.ShowPopup("steam_ugc_browse");
			}

			if (Get.IntervalElapsedSince(lastTimeGotAllRegionsRoomAmount, 5)) {
				lastTimeGotAllRegionsRoomAmount = Time.time;
				UpdateRoomAmountsInServers();
			}

			if (lastState != PhotonNetwork.connectionStateDetailed) {
				lastState = PhotonNetwork.connectionStateDetailed;
				StateChanged(PhotonNetwork.connectionStateDetailed);
			}

			//This is an unfixed stupid problem, retry
			if (Get.IntervalElapsedSince(lastTimeTriedJoinedLobby, 14)) {
				// Every 14 s, reconnects to the saved region if the client is not in the lobby and
				// no user-started connect is running.
				lastTimeTriedJoinedLobby = Time.time;
				if (PhotonNetwork.connectionStateDetailed != ClientState.JoinedLobby && !isConnecting) {
					ConnectMasterServerBasedDropdown(lastTriedConnectServer);
				}
			}
			
			// Both buttons are usable only while Photon is connected and ready. They are written
			// only on a change.
			if (createRoomButtonGameObject.interactable != PhotonNetwork.connectedAndReady) {
				createRoomButtonGameObject.interactable = PhotonNetwork.connectedAndReady;
			}

			if (quickPlayButtonGameObject.interactable != PhotonNetwork.connectedAndReady) {
				quickPlayButtonGameObject.interactable = PhotonNetwork.connectedAndReady;
			}
			
			if(Get.IntervalElapsedSince(lastTimeUpdatedRooms, 2)) {
				lastTimeUpdatedRooms = Time.time;
				// A client still in Authenticating at the 2-second check leaves the lobby and
				// connects again to the saved region.
				if (PhotonNetwork.connectionStateDetailed == ClientState.Authenticating) {
					PhotonNetwork.LeaveLobby();
					PhotonNetwork.ConnectToRegion(getCloudRegion(lastTriedConnectServer), _gameVersion);
				}

				Get.RemoveNullEntries(rooms);

				// An empty Photon list recycles every listing and shows the no-rooms text.
				if (PhotonNetwork.GetRoomList().Length == 0) {
					if (rooms.Count > 0) {
						for (int i = 0; i < rooms.Count; i++) {
							rooms[i].Recycle();
						}

						rooms.Clear();
					}

					if (!noRoomsAvailable.gameObject.activeInHierarchy) {
						noRoomsAvailable.gameObject.SetActive(true);
					}
				} else {
					if (noRoomsAvailable.gameObject.activeInHierarchy) {
						noRoomsAvailable.gameObject.SetActive(false);
					}
					// Mark and sweep: every listing is unmarked, then each Photon room updates the
					// listing with its name or spawns a new one, and listings still unmarked are
					// recycled and removed. For example, if A and B are shown and Photon lists B
					// and C, B is updated, C is added and A is removed.
					for (int i = 0; i < rooms.Count; i++) {
						rooms[i].listingupdated = false;
					}
					foreach (RoomInfo roomInfo in PhotonNetwork.GetRoomList()) {
						bool foundroom = false;
						for (int i = 0; i < rooms.Count; i++) {
							if (rooms[i] != null && roomInfo.name == rooms[i].name) {
								if (!roomInfo.removedFromList) {
									rooms[i].roomInfo = roomInfo;
									rooms[i].UpdateRoomInfo();
									rooms[i].name = roomInfo.name;
									rooms[i].listingupdated = true;
									foundroom = true;

									// A listing for another version is hidden. A password room is
									// shown while hideShowPasswordRooms is on and hidden while it
									// is off.
									if (rooms[i].version != _gameVersion) {
										if (rooms[i].gameObject.activeInHierarchy) {
											rooms[i].gameObject.SetActive(false);
										}
									} else
									if (rooms[i].hasPassword) {
										if (rooms[i].gameObject.activeInHierarchy && !hideShowPasswordRooms.isOn) {
											rooms[i].gameObject.SetActive(false);
										}
										if (!rooms[i].gameObject.activeInHierarchy && hideShowPasswordRooms.isOn ) {
											rooms[i].gameObject.SetActive(true);
										}
									}
								}
							}
						}
						// A room with no "version" property, or with another version, gets no
						// listing at all.
						if (!foundroom && !roomInfo.removedFromList) {
							string version = string.Empty;
							if (roomInfo.customProperties.ContainsKey("version")) {
								version = (string) roomInfo.customProperties["version"];
							}

							if (version == _gameVersion) {
								ServerListing spawnedListing											= serverListingPrefab.Spawn(holderOfRooms);
								spawnedListing.transform.localPosition									= Vector3.zero;
								spawnedListing.transform.localScale										= Vector3.one;
								spawnedListing.transform.localRotation									= Quaternion.identity;
								spawnedListing.roomInfo													= roomInfo;
								spawnedListing.UpdateRoomInfo();
								spawnedListing.name														= roomInfo.name;
								rooms.Add(spawnedListing);

								if (spawnedListing.hasPassword) {
									if (spawnedListing.gameObject.activeInHierarchy && !hideShowPasswordRooms.isOn) {
										spawnedListing.gameObject.SetActive(false);
									}
									if (!spawnedListing.gameObject.activeInHierarchy && hideShowPasswordRooms.isOn ) {
										spawnedListing.gameObject.SetActive(true);
									}
								}

								spawnedListing.listingupdated = true;
							}
						}
					}
					for (int i = 0; i < rooms.Count; i++) {
						if (!rooms[i].listingupdated) {
							rooms[i].Recycle();
						}
					}
					// Drops the listings the loop above recycled, so rooms keeps only the marked
					// ones.
					rooms.RemoveAll(r => !r.listingupdated);
				}
				Get.RemoveNullEntries(rooms);
				// If every listing is hidden by version or password, the no-rooms text comes back.
				// It is hidden only in the non-empty branch above.
				bool availabeRooms = false;
				for (int i = 0; i < rooms.Count; i++) {
					if (rooms[i] != null && rooms[i].gameObject != null && rooms[i].gameObject.activeInHierarchy) {
						availabeRooms = true;
					}
				}
				if (!availabeRooms && !noRoomsAvailable.gameObject.activeInHierarchy) {
					noRoomsAvailable.gameObject.SetActive(true);
				}
			}
			// On entering the lobby, it stamps lastTimeConnected and shows the retrieving text.
			// After 2 s in the lobby with the text still visible, the "no games" message replaces
			// it once.
			if (PhotonNetwork.networkingPeer.State == ClientState.JoinedLobby && lastClientState != ClientState.JoinedLobby) {
				lastTimeConnected = Time.time;
				noRoomsAvailable.text = LocalizationManager.DoTranslate("{retrieving_room_list}");
			}
			lastClientState = PhotonNetwork.networkingPeer.State;

			if (noRoomsAvailable.gameObject.activeInHierarchy) {
				if (PhotonNetwork.networkingPeer.State == ClientState.JoinedLobby) {
					if (!noRoomsMessageWritten && Get.IntervalElapsedSince(lastTimeConnected, 2)) {
						noRoomsMessageWritten = true;
						noRoomsAvailable.text = LocalizationManager.DoTranslate("{no_games_available}\n<size=25>{rooms_will_be_here}</size>");
					}
				} else if (noRoomsAvailable.text != PhotonNetwork.networkingPeer.State.ToString()) {
					noRoomsAvailable.text = Get.Sized(PhotonNetwork.networkingPeer.State.MakeSenseOfState(),50);
					noRoomsMessageWritten = false;
				}
			}
		}

		/// <summary>
		/// Each menu's CanvasGroup changes alpha, interactable and blocksRaycasts together, so the
		/// hidden menu cannot take clicks. The workshop names on all map toggles are refreshed on
		/// the way in.
		/// </summary>
		public void ShowCreateRoomMenu() {
			RoomListMenu.alpha = 0;
			RoomListMenu.interactable = false;
			RoomListMenu.blocksRaycasts = false;
			CreateRoomMenu.alpha = 1;
			CreateRoomMenu.interactable = true;
			CreateRoomMenu.blocksRaycasts = true;

			//Reload the fucking names pls
			for (int i = 0; i < MapSelectionToggle.mapSelectionToggles.Count; i++) {
				MapSelectionToggle.mapSelectionToggles[i].UpdateWorkshopName();
			}
		}

		public void ShowRoomListMenu() {
			RoomListMenu.alpha = 1;
			RoomListMenu.interactable = true;
			RoomListMenu.blocksRaycasts = true;
			CreateRoomMenu.alpha = 0;
			CreateRoomMenu.interactable = false;
			CreateRoomMenu.blocksRaycasts = false;
		}

		private bool customizedMode;

		/// <summary>
		/// Dropdown indexes 0–5 map to fixed modes, and any other index means a customized
		/// Deathmatch room. The tooltip keeps only its first line, and the check on cutoff being
		/// above 0 keeps text that starts with a newline from being cut to nothing. Only maps whose
		/// mode flags overlap the chosen mode stay enabled and visible; for example, a map flagged
		/// Deathmatch and TeamDeathMatch shows for TeamDeathMatch.
		/// </summary>
		public void ChangedGameMode() {
			customizedMode				= false;
			int val						= GameModeDropdown.value;
			switch (val) {
				case 0:
					currentGameMode						= GameMode.Deathmatch;
					GameModeDropdownToolTip.text		= LocalizationManager.DoTranslate("{game_mode_deathmatch_description}");
					break;
				case 1:
					currentGameMode						= GameMode.OneShot;
					GameModeDropdownToolTip.text		= LocalizationManager.DoTranslate("{game_mode_onebullet_description}");
					break;
				case 2:
					currentGameMode						= GameMode.SuperBox;
					GameModeDropdownToolTip.text		= LocalizationManager.DoTranslate("{game_mode_juggerbox_description}");
					break;
				case 3:
					currentGameMode						= GameMode.KingOfTheBoxes;
					GameModeDropdownToolTip.text		= LocalizationManager.DoTranslate("{game_mode_kingoftheboxes_description}");
					break;
				case 4:
					currentGameMode						= GameMode.TeamDeathMatch;
					GameModeDropdownToolTip.text		= LocalizationManager.DoTranslate("{game_mode_teamdeathmatch_description}");
					break;
				case 5:
					currentGameMode						= GameMode.CaptureTheFlag;
					GameModeDropdownToolTip.text		= LocalizationManager.DoTranslate("{game_mode_capturethetape_description}");
					break;
				default:
					currentGameMode						= GameMode.Deathmatch;
					GameModeDropdownToolTip.text = LocalizationManager.DoTranslate("{game_mode_customized_description}");
					customizedMode = true;
					break;
			}

			int cutoff = GameModeDropdownToolTip.text.IndexOf(Environment.NewLine);
			if (cutoff > 0) {
				GameModeDropdownToolTip.text = GameModeDropdownToolTip.text.Substring(0, cutoff);
			}

			for (int i = 0; i < possibleMaps.Count; i++) {
				possibleMaps[i].toggle.enabled			= IsMapForMode(i, currentGameMode);
				possibleMaps[i].toggle.gameObject.SetActive(IsMapForMode(i, currentGameMode));
			}
		}

		/// <summary>
		/// Any index outside 1–7 returns us, so a bad index still connects somewhere, while
		/// ConnectMasterServerBasedDropdown connects nowhere for indexes outside 0–7.
		/// </summary>
		public CloudRegionCode getCloudRegion(int x) {
			switch (x) {
				case 0:
				default:
					return CloudRegionCode.us;
				case 1:
					return CloudRegionCode.usw;
				case 2:
					return CloudRegionCode.cae;
				case 3:
					return CloudRegionCode.sa;
				case 4:
					return CloudRegionCode.asia;
				case 5:
					return CloudRegionCode.jp;
				case 6:
					return CloudRegionCode.au;
				case 7:
					return CloudRegionCode.eu;
			}
		}

		public void ChangeTogglePassword() {
			CreatePasswordGO.SetActive(useCreatePassword.isOn);
		}

		/// <summary>
		/// Keeps the room name on the instance. The Yes button then calls ConfirmedJoinCustom,
		/// which joins that room by name through ReallyConnect.
		/// </summary>
		public void ConfirmCustom(string roomName) {
			instance.storeDesiredJoinRoom = roomName;
			DialogManager.PopUpDialog("Customized room", "This room's game variables can be customized. This might result in weird gameplay variations. Are you sure you want to join?", DialogManager.DialogType.YesNoDialog, ConfirmedJoinCustom);
		}

		public void ConfirmedJoinCustom() {
			ReallyConnect(instance.storeDesiredJoinRoom);
		}

		/// <summary>
		/// The lobby's "salt:hash" value for the room being joined, checked by ValidatePassword.
		/// </summary>
		private string storeTestPassword = string.Empty;
		private string storeDesiredJoinRoom = string.Empty;

		/// <summary>
		/// A room's password reaches the lobby only as "salt:hash" in hex, the hash a PBKDF2 of the trimmed,
		/// lower-case text. saltOf is such a value whose salt is used again, or null for a new salt.
		/// </summary>
		public static string PasswordHash(string password, string saltOf) {
			// A 16-byte salt gives 32 hex digits and the 32-byte hash gives 64. Passing a stored
			// value reuses the salt before its ':', so the same text reproduces that exact string.
			// Because the text is trimmed and lower-cased first, "  Secret " and "secret" match.
			byte[] salt = saltOf == null ? RandomNumberGenerator.GetBytes(16) : Convert.FromHexString(saltOf.Split(':')[0]);
			return Convert.ToHexString(salt) + ":" + Convert.ToHexString(Rfc2898DeriveBytes.Pbkdf2(password.Trim().ToLower(), salt, 100000, HashAlgorithmName.SHA256, 32));
		}

		/// <summary>
		/// Only stores the room and its stored hash and shows the password panel. The join happens
		/// later, in ValidatePassword.
		/// </summary>
		public static void AskForPassword(string roomName, string password) {
			instance.storeDesiredJoinRoom = roomName;
			instance.storeTestPassword = password;

			instance.EnterPassword.alpha = 1;
			instance.EnterPassword.interactable = true;
			instance.EnterPassword.blocksRaycasts = true;
		}
		
		/// <summary>
		/// Leaves any room and returns the menu to idle, clearing both progress flags.
		/// </summary>
		public void CancelConnection() {
			PhotonNetwork.LeaveRoom();
			loaderAnime.StopLoaderAnimation();
			if (CancelConnectionButton != null) {
				CancelConnectionButton.gameObject.SetActive(false);
			}
			creatingRoom			= false;
			isConnecting			= false;
			ClearLogFeedback();
			controlPanel.SetActive(true);
		}

		/// <summary>
		/// Hashes the typed text with the room's salt and compares full strings. A match joins the
		/// room by name, or only starts the connection when offline. A mismatch closes the panel
		/// and shows an error.
		/// </summary>
		public void ValidatePassword() {
			if (PasswordHash(passwordJoiningInputField.text, storeTestPassword) == storeTestPassword) {
				DismissEnterPasswordWindow();

				// we check if we are connected or not, we join if we are , else we initiate the connection to the server.
				if (PlayerNameInputField.instance._inputField.text.Trim().Length < 1) {
					PhotonNetwork.playerName = "Guest" + Random.Range(0, 300);
				}
				feedbackText.text = string.Empty;
				isConnecting = true;
				controlPanel.SetActive(false);
				if (loaderAnime != null) {
					loaderAnime.StartLoaderAnimation();
				}
				if (PhotonNetwork.connected) {
					LogFeedback("Joining Room...");
					PhotonNetwork.JoinRoom(storeDesiredJoinRoom);
				} else {
					LogFeedback("Connecting...");

					// #Critical, we must first and foremost connect to Photon Online Server.
					PhotonNetwork.ConnectUsingSettings(_gameVersion);
				}
			} else {
				DismissEnterPasswordWindow();
				DialogManager.PopUpDialog("Incorrect", "Wrong password.", DialogManager.DialogType.OkDialog, null);
			}
		}

		public void DismissEnterPasswordWindow() {
			instance.EnterPassword.alpha = 0;
			instance.EnterPassword.interactable = false;
			instance.EnterPassword.blocksRaycasts = false;
		}

		/// <summary>
		/// True if any map whose toggle has this name has mode flags that overlap mode. An unknown
		/// name gives false.
		/// </summary>
		public bool IsMapForMode(string map, GameMode mode) {
			for (int i = 0; i < possibleMaps.Count; i++) {
				if (possibleMaps[i].toggle.name == map) {
					if ((possibleMaps[i].mode & mode) != 0) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The index must be valid for possibleMaps; List indexing throws otherwise.
		/// </summary>
		public bool IsMapForMode(int mapIndex, GameMode mode) {
			if ((possibleMaps[mapIndex].mode & mode) != 0) {
				return true;
			}
			return false;
		}

		#region HiddenVariables

		/// <summary>
		/// Set when the user starts a connect, create or join, and cleared on failure, disconnect
		/// or cancel. It gates OnConnectedToMaster, OnJoinedRoom and the 14-second retry.
		/// </summary>
		public bool isConnecting;

		private bool connectFailed;

		private bool joiningRoom;

		private bool creatingRoom;

		/// <summary>
		/// The connection state as of the last frame that called StateChanged.
		/// </summary>
		public ClientState lastState;

		/// <summary>
		/// When the client last entered the lobby, also set in Awake. It times the 2-second wait
		/// before the "no games" message.
		/// </summary>
		private float lastTimeConnected;

		#endregion
	}

}
