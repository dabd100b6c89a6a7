/*
 * Runs one networked match round on each client. Start reads the room's custom properties (mode,
 * duration, customized flag), chooses or reads the map's box variants, shows the team or mode
 * panel and spawns the local player through Photon. Update then handles, each frame, panel
 * visibility, solo bots, falling boxes, music level, the King of the Boxes sphere, the match clock
 * with its restart, and fire selection in SuperBox. The clock is the room turn start compared with
 * Photon server time. A negative RemainingSeconds means Restarting, which pauses gameplay and
 * freezes the scoreboard. Scoreboard rebuilds also record the local player's placement and win
 * flag, which SendMatchOver reports to GameSparks.
 */
namespace WhatTheBox
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Text;
	
	using CodeStage.AntiCheat.ObscuredTypes;
	using DG.Tweening;
	using ExitGames.Client.Photon;
	using GameSparks.Api.Responses;
	using GameSparks.Core;
	using Rewired;
	using SRDebugger;
	using TMPro;

	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.SceneManagement;
	using UnityEngine.UI;

	using Random = UnityEngine.Random;

	public class CGameManager : Photon.MonoBehaviour
	{

		#region RUNTIME
		/// <summary>
		/// Set in Start. isInDialog, Restarting and UpdateScoreList return early or report false
		/// while it is null, but DoTransferFire reads it without a check.
		/// </summary>
		public static CGameManager Instance;

		/// <summary>
		/// Static, so it outlives this object. Start overwrites it with the room property
		/// "gamemode", cast from the stored int with a default of 1.
		/// </summary>
		public static GameMode gameMode = GameMode.Deathmatch;

		/// <summary>
		/// RemainingSeconds counts down from this value. Start first copies the inspector value
		/// into it, then replaces that with the room property "duration", which defaults to 300
		/// seconds.
		/// </summary>
		public static float MatchDuration = 300f;

		public static bool stickerPenalties = true;

		// If true, it will collapse text letters into a bad word to save data
		public static bool BadWordsFiltering = true;

		[Tooltip("The prefab to use for representing the player")]
		public CPlayerManager playerPrefab;

		/// <summary>
		/// Scene names that LoadRandomLevel draws from. If the list is empty, "Factory" is added
		/// before drawing.
		/// </summary>
		public static List<string> mapList = new List<string>();

		/// <summary>
		/// Every label in this array, and in ScoreListScores, gets the same built text.
		/// </summary>
		public TextMeshProUGUI[] ScoreListNames;
		public TextMeshProUGUI[] ScoreListScores;
		public TextMeshProUGUI ScoreListKills;
		public TextMeshProUGUI ScoreListDeaths;
		public TextMeshProUGUI ScoreListPings;
		public TextMeshProUGUI timerUI;
		public TextMeshProUGUI cheatingText;
		public TextMeshProUGUI debugText;
		public TextMeshProUGUI waitingForPlayersT;
		/// <summary>
		/// Inspector value. Start replaces it with the room's "duration" property. Update compares
		/// RemainingSeconds against it plus 5 s to detect a turn start that lies ahead of server
		/// time.
		/// </summary>
		public float matchDuration;
		public Canvas mCanvas;
		public CanvasGroup StatsPanel;
		public CanvasGroup ChatCG;
		public CanvasGroup ScoreListCG;
		public CanvasGroup ModeExplain;
		public CanvasGroup InGameMenu;
		public CanvasGroup PickTeamMenu;
		public CanvasGroup AimUICanvasGroup;
		public Image ScreenFadeBlack;
		public TextMeshProUGUI modeExplainTitle;
		public TextMeshProUGUI modeExplainDescription;
		public TextMeshProUGUI modeExplainTitleInStats;
		public TextMeshProUGUI modeExplainDescriptionInStats;
		public TextMeshProUGUI clickToSpawnText;
		public Toggle pickNewTeamNextRoundToggle;

		/// <summary>
		/// Copied into the static HighestMapPoint in Start.
		/// </summary>
		public float highestMapPoint = 20f;

		public Renderer wholeMap;

		public LayerMask envMask;
		public LayerMask groundMask;
		/// <summary>
		/// Static copy of groundMask made in Start, so code that holds no instance can read it.
		/// </summary>
		public static LayerMask GroundMask;

		public Vector3[] ValidGroundPositions = new Vector3[30];

		/// <summary>
		/// Split on '\n' into boxPuns in Start. boxPuns is only filled when this asset is assigned.
		/// </summary>
		public TextAsset boxPunsFile;

		public EnvFallingBox fallingBoxPrefab;
		public KingOfTheBoxSphere kingOfBoxSphere;

		public LevelSlider statsLevelSlider;

		// For sending the kill notification 
		private float lastTimeSentKillGameSparks;

		public Image kingOfBoxVisual;
		public Image chatImage;
		private string[] boxPuns;

		public bool TeamMode = false; // Splits players participating in the match into red or blue teams
		public bool UseTeamSpawns = false; // Does not allow picking team while alive, and win per team instead of per player
		public bool FriendlyFire = false;
		public bool AloneMinigame = true; // Allows current player to spawn alone and kill as many Box Bots as he wants
		public float TimeRespawn = 5f;
		public BoxBot boxBotPrefab;

		private float matchStarted = 0f;

		/// <summary>
		/// SuperBox fire selection waits 10 s from this timestamp. Start and every DoTransferFire
		/// call reset it.
		/// </summary>
		[HideInInspector]
		public float lastTimeSetOnFire = 0;

		public static float lastTimeLockedCursor = 0f;

		/// <summary>
		/// The index of each button matches a weapon index. Only the button whose index equals the
		/// local player's CurrentWeapon stays interactable.
		/// </summary>
		public Button[] weaponButtons;

		#region CUSTOM LEVEL STUFF
		public bool CustomLevel = false;
		public PlayerNameInputField pInputField;
		#endregion CUSTOM LEVEL STUFF

		/// <summary>
		/// The master spawns a falling box when 15 s have passed from this timestamp under
		/// IntervalElapsedSince.
		/// </summary>
		private float lastTimeSpawnedRandomFallingBox;

		/// <summary>
		/// Rewired player 0, assigned in Initialize. Update returns before reading it until ReInput
		/// is ready.
		/// </summary>
		private Player player;

		private GameObject instance;

		private int _boxBotsKilled = 0;
		private int _diedToBoxBots = 0;
		/// <summary>
		/// Both setters rewrite the waiting text at once, so each kill or death against a bot shows
		/// without waiting for a refresh.
		/// </summary>
		public int BoxBotsKilled { get { return _boxBotsKilled; } set { _boxBotsKilled = value; UpdateWaitingMinigameScore(); } }
		public int DiedToBoxBots { get {  return _diedToBoxBots; } set { _diedToBoxBots = value; UpdateWaitingMinigameScore(); } }

		/// <summary>
		/// Gates the half-second timer and UI tick in Update.
		/// </summary>
		private float lastUpdatedTimer = 0;
		/// <summary>
		/// Non-master clients re-read the box variants from the room every 3 s from this timestamp.
		/// </summary>
		private float lastTimeCheckedRandomBoxChange = 0;
		/// <summary>
		/// Shared by both solo spawners (5 s for pooled bots, 1.5 s for AI players). Destroying AI
		/// players also stamps it, which delays the next spawn.
		/// </summary>
		private float lastTimeSpawnedBoxBot = 0;
		/// <summary>
		/// The master relocates the King of the Boxes sphere 60 s after this timestamp.
		/// </summary>
		private float lastTimeChangedKingdom = 0;

		/// <summary>
		/// Static, so gameplay code can stamp it. The music section uses calm music once 10 s have
		/// passed from this mark under IntervalElapsedSince.
		/// </summary>
		public static float lastTimeFoundAction;
		private float lastTimeGameOver;

		private RectTransform canvasRectTransform;
		/// <summary>
		/// The chat icon's size before any tween. The pulse tween scales from it and the restore
		/// tween returns to it.
		/// </summary>
		private Vector2 chatImageSizeDelta;

		/// <summary>
		/// The five builders are reused on every scoreboard rebuild. Each is emptied with Get.Clear
		/// before it is written.
		/// </summary>
		private StringBuilder scorePingsBuilder = new StringBuilder();
		private StringBuilder scoreNamesBuilder = new StringBuilder();
		private StringBuilder scoreScoresBuilder = new StringBuilder();
		private StringBuilder scoreKillsBuilder = new StringBuilder();
		private StringBuilder scoreDeathsBuilder = new StringBuilder();

		private Bounds totalBounds = default(Bounds);

		/// <summary>
		/// Written by the scoreboard builders and read by SendMatchOver. Both are held as obscured
		/// values.
		/// </summary>
		private ObscuredBool playerWinning = false;
		private ObscuredInt playerPlacement = 0;

		public Vector3 lastPlaceDidKill = new Vector3(0f, 0f, 0f);

		/// <summary>
		/// When true, the master restarts the turn on every timer tick, so the clock stays near the
		/// full duration.
		/// </summary>
		public static bool freezeTime = false;
		/// <summary>
		/// Current music level. Update clamps it to 1 through 4 while action is recent and resets
		/// it to 0 when music returns to calm.
		/// </summary>
		public static int lastActionAmount = 0;

		/// <summary>
		/// True while the mode panel's alpha is at least 0.01, which includes the whole of its
		/// fade-out.
		/// </summary>
		public static bool isInDialog
		{
			get
			{
				if (Instance == null)
				{
					return false;
				}

				if (Instance.ModeExplain.alpha < 0.01f)
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Linear scan of playersList. It returns false when the list is empty.
		/// </summary>
		public static bool isAnyPlayerOnFire
		{
			get
			{
				for (int i = 0; i < CPlayerManager.playersList.Count; i++)
				{
					if (CPlayerManager.playersList[i].IsOnFire)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Start uses this count to choose a spawn: a random point when nobody is live, otherwise
		/// an isolated one.
		/// </summary>
		public static int LivePlayers
		{
			get
			{
				int toReturn = 0;
				for (int i = 0; i < CPlayerManager.playersList.Count; i++)
				{
					// Only players in the Live state are counted.
					if (CPlayerManager.playersList[i].state == PlayerState.Live)
					{
						toReturn++;
					}
				}
				return toReturn;
			}
		}
		#endregion

		/// <summary>
		/// Merges the bounds of every renderer on every EditableObject. The result is then written
		/// to the MapMinMax markers, to HighestPoint and to the wholeMap transform. UpdateMapOnce
		/// later reads wholeMap.bounds for pathfinding. With no renderers, the bounds stay default,
		/// a zero-size box at the origin.
		/// </summary>
		public void TryBounds()
		{
			// Bounds start again from the first renderer, so neither the origin nor objects
			// gone since an earlier call stay inside the total.
			totalBounds = default(Bounds);
			bool started = false;
			for (int k = 0; k < EditableObject.editableObjects.Count; k++)
			{
				for (int v = 0; v < EditableObject.editableObjects[k].mRenderers.Length; v++)
				{
					// The first renderer seeds the box. Encapsulating its own min and max adds
					// nothing, and every later renderer grows it.
					if (!started)
					{
						totalBounds = EditableObject.editableObjects[k].mRenderers[v].bounds;
						started = true;
					}
					totalBounds.Encapsulate(EditableObject.editableObjects[k].mRenderers[v].bounds.min);
					totalBounds.Encapsulate(EditableObject.editableObjects[k].mRenderers[v].bounds.max);
				}
			}

			MapMinMax.max.position = totalBounds.max;
			MapMinMax.min.position = totalBounds.min;
			
			if (HighestPoint.instance != null)
			{
				HighestPoint.instance.transform.SetWorldY(totalBounds.max.y);

                HighestPoint.highest = totalBounds.max.y;
				HighestPoint.lowest = totalBounds.min.y;
			}

			if (wholeMap != null)
			{
				wholeMap.transform.position = totalBounds.center;
				wholeMap.transform.localScale = totalBounds.size;
			}
		}

		/// <summary>
		/// Sets up the round, and the order matters. Instance is assigned partway down, so the
		/// custom-level load runs before static readers can see this object. Pools are created
		/// before Update can spawn or recycle. Customized is read before ChangeModeExplain uses it,
		/// and SetGameModeInfo sets TeamMode before the team menu check. If Photon is not
		/// connected, the method leaves for the menu after the pools are made and before any room
		/// data is read.
		/// </summary>
		private void Start()
		{
			lastTimeSentKillGameSparks = Time.time;
			// Photon send rates in messages per second: 30 for general sends and 15 for
			// serialization.
			PhotonNetwork.sendRate = 30;
			PhotonNetwork.sendRateOnSerialize = 15;
			hasGameOver = false;
			// The static Cheater flag ends the connection, so the connected check further down
			// sends the client to the menu.
			if (Cheater)
			{
				PhotonNetwork.Disconnect();
			}

			// In the editor, Update clears all bots and AI players each frame, because
			// AloneMinigame is false.
			if (UnityEngine.Application.isEditor)
			{
				AloneMinigame = false;
			}

			Canvas canvas = GetComponentInChildren<Canvas>();
			if (canvas != null)
			{
				canvasRectTransform = canvas.GetComponent<RectTransform>();
			}


			// In case user exited game while he was a bot the last time
			SaveManager.Save();

			// Only the master loads the saved level file named by ReloadManager.lastLevelLoaded.
			// Bounds are measured 0.1 s later.
			if (CustomLevel && PhotonNetwork.isMasterClient)
			{
				LevelSerializer.instance.FindAndLoad(ReloadManager.lastLevelLoaded);
				this.Invoke("TryBounds", 0.1f);
			}

			chatImageSizeDelta = chatImage.rectTransform.sizeDelta;
			GroundMask = groundMask;
			HighestMapPoint = highestMapPoint;
			// Puts the last action 15 s in the past, so the music check sees the 10 s interval as
			// passed and starts calm.
			lastTimeFoundAction = Time.time - 15f;
			lastCheckedKoBSize = Time.time;
			lastTimeCheckedRandomBoxChange = Time.time;
			StatsPanel.alpha = 0f;
			matchStarted = Time.time;
			Instance = this;
			MatchDuration = matchDuration;
			lastTimeSetOnFire = Time.time;
			ObjectPoolExtensions.CreatePool(boxBotPrefab);
			lastTimeSpawnedRandomFallingBox = Time.time;
			ObjectPoolExtensions.CreatePool(fallingBoxPrefab);

			// Leaves for the menu scene. Nothing below runs: no mode is read, no panels are set
			// and no player is spawned.
			if (!PhotonNetwork.connected)
			{
				SceneManager.LoadScene("Loader"); // Load our menu scene
				return;
			}

			if (boxPunsFile != null)
			{
				boxPuns = boxPunsFile.text.Split('\n');

				Debug.Log(GetBoxPun());
			}

			if (MixerManager.instance)
			{
				MixerManager.doTransition("0_10", 1f);
			}

			#region BOX RANDOMIZER
			// The master picks the variants and publishes them. Other clients read them 0.1 s
			// later, and again every 3 s from Update.
			if (PhotonNetwork.isMasterClient)
			{
				SetRandomBoxNumbers();
			}
			else
			{
				this.Invoke("DelayGetBoxNumbers", 0.1f);
			}
			#endregion BOX RANDOMIZER

			Customized = CustomPropertyHelper.GetCustomProperty("customized", false);
			gameMode = (GameMode)CustomPropertyHelper.GetCustomProperty("gamemode", 1);
			Debug.Log("Game mode is " + gameMode);

			ChangeModeExplain();
			SetGameModeInfo();

			// && binds tighter than ||. The team menu shows in team modes when the local player
			// has no manager yet or has team 0. Otherwise the mode panel shows.
			if (TeamMode && (CPlayerManager.myPlayer != null && CPlayerManager.myPlayer.Team == 0 || CPlayerManager.myPlayer == null))
			{
				PickTeamMenu.alpha = 1f;
				PickTeamMenu.interactable = true;
				PickTeamMenu.blocksRaycasts = true;
			}
			else
			{
				ModeExplain.blocksRaycasts = true;
				ModeExplain.interactable = true;
				ModeExplain.alpha = 1f;
			}

			matchDuration = CustomPropertyHelper.GetCustomProperty("duration", 5 * 60);
			MatchDuration = matchDuration;

			// Level spawning and player instantiation

			if (playerPrefab == null)
			{
				Debug.LogError("<Color=Red><b>Missing</b></Color> playerPrefab Reference. Please set it up in GameObject 'Game Manager'", this);
			}
			else
			{
				// A new local player is made only when none exists. The spawn point is raised 2.5
				// units by GetGroundPosition.
				if (CPlayerManager.LocalPlayerInstance == null)
				{
					Debug.Log("We are Instantiating LocalPlayer from " + SceneManagerHelper.ActiveSceneName);
					// we're in a room. spawn a character for the local player. it gets synced by using PhotonNetwork.Instantiate

					SpawnPoint.RepickRandomPoints();



					PhotonNetwork.Instantiate(this.playerPrefab.name, LivePlayers < 1 ? SpawnPoint.points[UnityEngine.Random.Range(0, SpawnPoint.points.Count)].GetGroundPosition(2.5f) : SpawnPoint.GetIsolatedSpawnPoint().GetGroundPosition(2.5f), Quaternion.identity, 0); // Networked
				}
				else
				{
					Debug.Log("Ignoring scene load for " + SceneManagerHelper.ActiveSceneName);
				}
			}

			// The master restarts the turn, which sets RemainingSeconds back to the full duration
			// for every client.
			if (PhotonNetwork.isMasterClient)
			{
				PhotonNetwork.room.SetTurn(0, true);
			}

			// Outside Capture the Flag, flag bases and flags are deactivated. The loops run
			// backward over the shared lists.
			if (gameMode != GameMode.CaptureTheFlag)
			{
				for (int i = FlagBase.bases.Count - 1; i >= 0; i--)
				{
					FlagBase.bases[i].gameObject.SetActive(false);
				}

				for (int i = FlagScript.flags.Count - 1; i >= 0; i--)
				{
					FlagScript.flags[i].gameObject.SetActive(false);
				}
			}

			// Rebuilds the scoreboard one second after start.
			this.Invoke("RegetNames", 1f);
		}

		void RegetNames()
		{
			UpdateScoreList();
		}

		/// <summary>
		/// Set once DoGameOver passes its scoreboard check, so the end-of-match report is attempted
		/// only once per round.
		/// </summary>
		bool hasGameOver = false;
		/// <summary>
		/// Set by UpdateScoreList after its first build. DoGameOver waits for it, so placement and
		/// win flags exist before they are sent.
		/// </summary>
		bool initializedScoreboard = false;
		/// <summary>
		/// Called from the timer tick while time is up. Without a built scoreboard it returns
		/// without setting hasGameOver, so the next tick tries again.
		/// </summary>
		void DoGameOver()
		{
			if (!initializedScoreboard)
			{
				return;
			}

			hasGameOver = true;

			// The report goes out only when the room's "password" property is empty, more than one
			// player is present, and GameSparks is authenticated and available.
			if (!String.IsNullOrEmpty(CustomPropertyHelper.GetCustomProperty("password", String.Empty)) == false && CPlayerManager.playersList.Count > 1 && GS.Authenticated && GS.Available)
			{
				SendMatchOver();
			}
		}

		#region SENDING STIFF TO GAMESPARKS
		/// <summary>
		/// Reports a kill event to GameSparks. It is skipped when another non-AI player shares the
		/// local playerSteamID (except in the editor). It is also skipped within 0.4 s of the last
		/// sent request and under the same room conditions as the match report. A successful send
		/// refreshes account details, and receiveGameSparksKilledStatus then handles the change.
		/// </summary>
		public void DidKill()
		{
			#region ERROR DETECTION AND PREVENTION
			bool isRealPlayer = true;

			for (int i = 0; i < CPlayerManager.playersList.Count; i++)
			{
				if (CPlayerManager.playersList[i] != CPlayerManager.myPlayer)
				{
					if (CPlayerManager.playersList[i].playerSteamID == CPlayerManager.myPlayer.playerSteamID && !CPlayerManager.playersList[i].isEnemyAI)
					{
						isRealPlayer = false;
					}
				}
			}

			if (!isRealPlayer && !UnityEngine.Application.isEditor) { return; }
			#endregion ERROR DETECTION AND PREVENTION

			if (!Get.IntervalElapsedSince(lastTimeSentKillGameSparks, 0.4f)) { return; }

			if (!String.IsNullOrEmpty(CustomPropertyHelper.GetCustomProperty("password", String.Empty)) == false && CPlayerManager.playersList.Count > 1 && GS.Authenticated && GS.Available)
			{
				// The timestamp advances only when a request is actually sent, so skipped calls do
				// not extend the throttle.
				lastTimeSentKillGameSparks = Time.time;

				new GameSparks.Api.Requests.LogEventRequest().SetEventKey("killed")
				.Send(delegate (LogEventResponse response)
				{
					if (!response.HasErrors)
					{
						ExpManager.UpdateAccountDetails(receiveGameSparksKilledStatus);
					}
				});
			}
		}

		/// <summary>
		/// In the editor it only logs. Elsewhere it shows an alert when the gift box count went up.
		/// </summary>
		public void receiveGameSparksKilledStatus(ChangeInValues changedValues)
		{
			if (UnityEngine.Application.isEditor)
			{
				Debug.Log("Didn't get the gift box".Colored(Color.red));
			}
			else
			{
				if (changedValues.changedGiftBox > 0)
				{
					AlertManager.Alert("<sprite=3> obtained", Color.white, AlertType.Bottom, 2f);
				}
			}

		}
		#endregion SENDIN STUFF TO GAMESPARKS

		/// <summary>
		/// Builds and sends the end-of-match event. The level slider is updated before the
		/// duplicate-ID check, so it refreshes even when sending is skipped. Unlike DidKill, this
		/// check does not exclude enemy AI.
		/// </summary>
		void SendMatchOver()
		{

			bool isRealPlayer = true;

			for (int i = 0; i < CPlayerManager.playersList.Count; i++)
			{
				if (CPlayerManager.playersList[i] != CPlayerManager.myPlayer)
				{
					if (CPlayerManager.playersList[i].playerSteamID == CPlayerManager.myPlayer.playerSteamID)
					{
						isRealPlayer = false;
					}
				}
			}

			statsLevelSlider.UpdateSlider(ExpManager.currentExp);

			if (!isRealPlayer && !UnityEngine.Application.isEditor) { return; }

			Debug.Log("Calling SendMatchOver ... ");

			// Identify score
			int score = 0;

			// SuperBox and King of the Boxes report the player's own score. Capture the Flag
			// reports the team total, blue for team 1 and red otherwise. Every other mode reports
			// 0.
			switch (gameMode)
			{
				case GameMode.SuperBox:
					score = CPlayerManager.myPlayer.Score;
					break;
				case GameMode.KingOfTheBoxes:
					score = CPlayerManager.myPlayer.Score;
					break;
				case GameMode.CaptureTheFlag:
					score = CPlayerManager.myPlayer.Team == 1 ? CPlayerManager.BlueTeamScore : CPlayerManager.RedTeamScore;
					break;
			}

			// playerPlacement is the zero-based index from the last scoreboard build. In team
			// modes it is the index across all players, not within the team.
			new GameSparks.Api.Requests.LogEventRequest().SetEventKey("EndMatch")
				.SetEventAttribute("kills", (int)CPlayerManager.myPlayer.Kills)
				.SetEventAttribute("deaths", (int)CPlayerManager.myPlayer.Deaths)
				.SetEventAttribute("placement", (int)playerPlacement)
				.SetEventAttribute("score", score)
				.SetEventAttribute("win", playerWinning ? 1 : 0)
				.Send(delegate (LogEventResponse response)
				{
					if (!response.HasErrors)
					{
						Debug.Log("Match Over Sent...");
						// On success the account is re-read, and UpdatedProfileValues shows the
						// gains.
						ExpManager.UpdateAccountDetails(UpdatedProfileValues);
					}
					else
					{
						Debug.LogError("Error Sending Match Over...");
					}
				});
		}


		/// <summary>
		/// Animates the slider from the experience before the match to the current value. For
		/// example, a gain of 50 with a current value of 1250 animates from 1200 to 1250. Only
		/// positive changes are listed, so with no gains the text is just "Gained ".
		/// </summary>
		public void UpdatedProfileValues(ChangeInValues changed)
		{
			statsLevelSlider.UpdateVisualLerpingSlider(ExpManager.currentExp - changed.changedExp, ExpManager.currentExp);

			string textToWrite = "Gained ";

			if (changed.changedExp > 0)
			{
				textToWrite += Get.ColorString(changed.changedExp, Color.green) + Get.Colored(" exp", Color.cyan);
			}

			if (changed.changedCurrency > 0)
			{
				textToWrite += "+ <sprite=4>" + Get.ColorString(changed.changedCurrency, Color.green) + " ";
			}

			if (changed.changedGiftBox > 0)
			{
				textToWrite += "+ <sprite=3>" + Get.ColorString(changed.changedGiftBox, Color.green) + " ";
				AlertManager.Alert("<sprite=3> obtained", Color.white, AlertType.Top, 2f);
			}

			if (changed.changedBoxCutter > 0)
			{
				textToWrite += "+ <sprite=2>" + Get.ColorString(changed.changedBoxCutter, Color.green) + " ";
				AlertManager.Alert("<sprite=2> obtained", Color.white, AlertType.Top, 2f);
			}

			modeExplainDescriptionInStats.text = textToWrite;
		}

		/// <summary>
		/// The int overload of Random.Range excludes the upper bound, so any line can be picked.
		/// This includes an empty last line if the file ends in a newline.
		/// </summary>
		public string GetBoxPun()
		{
			return boxPuns[Random.Range(0, boxPuns.Length)];
		}

		/// <summary>
		/// Only the two team modes change flags here. Every other mode keeps the inspector's
		/// TeamMode and UseTeamSpawns.
		/// </summary>
		public void SetGameModeInfo()
		{
			switch (gameMode)
			{
				case GameMode.Deathmatch:
					break;
				case GameMode.OneShot:
					break;
				case GameMode.SuperBox:
					break;
				case GameMode.KingOfTheBoxes:
					break;
				case GameMode.TeamDeathMatch:
					TeamMode = true;
					UseTeamSpawns = false;
					break;
				case GameMode.CaptureTheFlag:
					TeamMode = true;
					UseTeamSpawns = true;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Wrapper so Invoke can call GetRandomBoxNumbers by name after a delay.
		/// </summary>
		public void DelayGetBoxNumbers()
		{
			GetRandomBoxNumbers();
		}

		/// <summary>
		/// Master only. For each randomizer it picks an option index in [0, Options.Length),
		/// applies it locally and stores it under "box" plus the randomizer ID. All choices go to
		/// the room in a single SetCustomProperties call.
		/// </summary>
		public void SetRandomBoxNumbers()
		{
			ExitGames.Client.Photon.Hashtable propsToSet = new ExitGames.Client.Photon.Hashtable();

			for (int i = 0; i < BoxRandomizer.randomizers.Count; i++)
			{
				int option = Random.Range(0, BoxRandomizer.randomizers[i].Options.Length);

				propsToSet["box" + BoxRandomizer.randomizers[i].ID] = option;

				BoxRandomizer.randomizers[i].SetOption(option);
			}

			PhotonNetwork.room.SetCustomProperties(propsToSet);

			// Combined meshes are split before the variant change is shown and rebuilt 0.5 s later
			// by DelayedCombineMeshes.
			if (RuntimeMeshBatcherController.instance != null && RuntimeMeshBatcherController.instance.initCombined)
			{
				RuntimeMeshBatcherController.instance.UncombineMeshes();
			}
			this.Invoke("DelayedCombineMeshes", 0.5f);
		}

		/// <summary>
		/// Applies the variants the master stored in the room. Each stored value is unboxed
		/// straight to int. Meshes are split and recombined after 0.025 s only when SetOptionByID
		/// reports success for at least one randomizer.
		/// </summary>
		public void GetRandomBoxNumbers()
		{
			bool changedObjectsInMap = false;

			if (PhotonNetwork.room == null || PhotonNetwork.room.customProperties == null)
			{
				return;
			}

			for (int i = 0; i < BoxRandomizer.randomizers.Count; i++)
			{
				if (PhotonNetwork.room.customProperties.ContainsKey("box" + BoxRandomizer.randomizers[i].ID))
				{
					object retrievedIndex = PhotonNetwork.room.customProperties["box" + BoxRandomizer.randomizers[i].ID];
					int index = (int)retrievedIndex;
					bool success = BoxRandomizer.SetOptionByID(BoxRandomizer.randomizers[i].ID, index);

					if (success)
					{
						changedObjectsInMap = true;
					}
				}
			}

			if (changedObjectsInMap)
			{
				if (RuntimeMeshBatcherController.instance != null && RuntimeMeshBatcherController.instance.initCombined)
				{
					RuntimeMeshBatcherController.instance.UncombineMeshes();
				}
				this.Invoke("DelayedCombineMeshes", 0.025f);
			}
		}

		/// <summary>
		/// Rebuilds combined meshes and then refreshes pathfinding over the wholeMap bounds. It
		/// does nothing without a batcher.
		/// </summary>
		public void DelayedCombineMeshes()
		{
			if (RuntimeMeshBatcherController.instance == null) { return; }
			RuntimeMeshBatcherController.instance.CombineMeshes();

			if (Pathfinder.Instance != null)
			{
				this.UpdateMapOnce();
			}
		}

		/// <summary>
		/// Runs once from Update after ReInput is ready, because the Rewired player cannot be
		/// fetched before then.
		/// </summary>
		void Initialize()
		{
			player = ReInput.players.GetPlayer(0);

			initialized = true;
		}

		[System.NonSerialized]
		bool initialized = false;

		private bool Customized = false;

		#region UPDATE
		/// <summary>
		/// Per-frame driver. Nothing here runs, not even the match timer, until Rewired reports
		/// ready.
		/// </summary>
		private void Update()
		{
			if (!ReInput.isReady)
			{
				return;
			}
			if (!initialized)
			{
				Initialize();
			}

			if (mCanvas.enabled != showingCanvases)
			{
				mCanvas.enabled = showingCanvases;
			}

			// The thresholds make the alpha snap only when it is on the wrong side, so it is not
			// written every frame.
			if (showingChat && ChatCG.alpha < 0.9f)
			{
				ChatCG.alpha = 1f;
			}

			if (!showingChat && ChatCG.alpha > 0.1f)
			{
				ChatCG.alpha = 0f;
			}

			if (showingScoreList && ScoreListCG.alpha < 0.9f)
			{
				ScoreListCG.alpha = 1f;
			}

			if (!showingScoreList && ScoreListCG.alpha > 0.1f)
			{
				ScoreListCG.alpha = 0f;
			}

			// While the debug panel is open, the cursor is unlocked and shown so the panel can be
			// used.
			if (SRDebug.Instance.IsDebugPanelVisible)
			{
				if (Screen.lockCursor || !Cursor.visible)
				{
					Screen.lockCursor = false;
					Cursor.visible = true;
				}
			}
			// Editor-only shortcut. The master spawns one AI player at a random isolated floor
			// position.
			if (PhotonNetwork.isMasterClient && Input.GetKeyUp(KeyCode.B) && UnityEngine.Application.isEditor)
			{
				PhotonNetwork.InstantiateSceneObject("BoxPlayerAI", SpawnPoint.GetRealRandomIsolatedFloorPos().Above(1f), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 355.5f), 0f), 0, null);
			}

			// raycastTarget doubles as the "typing" state. Tweens start only when the state
			// changes, not every frame. SetLoops(-1, Yoyo) pulses the icon between full size and
			// 90% without end.
			if (CChat.TypingChat && !chatImage.raycastTarget)
			{
				chatImage.raycastTarget = true;

				chatImage.DOKill();
				chatImage.DOFade(1f, 0.35f);

				chatImage.rectTransform.DOKill();
				chatImage.rectTransform.DOSizeDelta(chatImageSizeDelta * 0.9f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
			}

			// Leaving chat kills the pulse and returns the icon to its stored size and zero alpha.
			if (!CChat.TypingChat && chatImage.raycastTarget)
			{
				chatImage.raycastTarget = false;

				chatImage.DOKill();
				chatImage.rectTransform.DOKill();

				chatImage.DOFade(0f, 0.2f);
				chatImage.rectTransform.DOSizeDelta(chatImageSizeDelta, 0.2f);
			}

			#region DYNAMIC BOX BOT SPAWNING
			// With the solo minigame off, every pooled bot is recycled each frame and null entries
			// are pruned.
			if (!AloneMinigame)
			{
				if (BoxBot.bots.Count > 0)
				{
					for (int i = BoxBot.bots.Count - 1; i >= 0; i--)
					{
						
						ObjectPoolExtensions.Recycle(BoxBot.bots[i]);
					}

					BoxBot.bots.RemoveNullEntries();
				}
			}

			// On the master, every AI player is destroyed through Photon. The loop runs backward
			// because destroying can remove entries from the list.
			if (!AloneMinigame)
			{
				if (EnemyAI.enemyAIList.Count > 0 && PhotonNetwork.isMasterClient)
				{
					for (int i = EnemyAI.enemyAIList.Count - 1; i >= 0; i--)
					{
						lastTimeSpawnedBoxBot = Time.time;
						PhotonNetwork.Destroy(EnemyAI.enemyAIList[i].gameObject);
						Debug.Log("Destroying Player AI / PlayerList count " + CPlayerManager.playersList.Count + " Real player list count " + CPlayerManager.realPlayersList + " Enemy list count " + EnemyAI.enemyAIList.Count);
					}
				}
			}
			#endregion DYNAMIC BOX BOT SPAWNING

			// The stats panel shows while Tab is held or after time is up. The fade-in starts only
			// from near zero, so it begins once, and the scoreboard is rebuilt as it opens.
			if (player.GetButton("Tab") || RemainingSeconds < 0)
			{
				if (StatsPanel.alpha < 0.005f)
				{
					StatsPanel.DOKill();
					StatsPanel.DOFade(1f, 0.35f);

					UpdateScoreList();
				}

				// At the end of a team round, the panel accepts input so the "pick new team"
				// toggle can be used.
				if (TeamMode && RemainingSeconds < 0)
				{
					if (!StatsPanel.interactable)
					{
						StatsPanel.interactable = true;
					}

					if (!StatsPanel.blocksRaycasts)
					{
						StatsPanel.blocksRaycasts = true;
					}

					if (!pickNewTeamNextRoundToggle.gameObject.activeInHierarchy)
					{
						pickNewTeamNextRoundToggle.gameObject.SetActive(true);
					}
				}

			}
			else
			{
				// Fades out only once fully shown. If Tab is released mid-fade, the fade completes
				// and the panel hides on a later frame.
				if (StatsPanel.alpha > 0.999f)
				{
					StatsPanel.DOKill();
					StatsPanel.DOFade(0f, 0.35f);

					if (StatsPanel.interactable)
					{
						StatsPanel.interactable = false;
					}

					if (StatsPanel.blocksRaycasts)
					{
						StatsPanel.blocksRaycasts = false;
					}
				}
			}

			if (player.GetButtonDown("Enter") && this.InGameMenu.interactable)
			{
				this.CloseInGameMenu();
			}

			// InGameMenu.interactable serves as the open flag, so Esc toggles the menu.
			if (player.GetButtonDown("Esc"))
			{
				if (InGameMenu.interactable)
				{
					CloseInGameMenu();
				}
				else
				{
					OpenInGameMenu();
				}
			}

			// Any of the listed inputs dismisses the fully shown mode panel. Raycasts stop at
			// once, while alpha fades over 0.5 s.
			if (ModeExplain.alpha > 0.99)
			{
				if (Input.GetMouseButtonDown(0) || player.GetButtonDown("Jump") || player.GetButtonDown("Enter")
				|| player.GetButtonDown("Esc") || player.GetButtonDown("Reload") || player.GetButtonDown("Fire")
				|| player.GetButtonDown("Tab") || player.GetButtonDown("ZoomSwitch") || player.GetButtonDown("Reload") || player.GetButtonDown("ChangeWeapons"))
				{
					ModeExplain.DOKill();
					ModeExplain.DOFade(0f, 0.5f);

					ModeExplain.blocksRaycasts = false;

					if (ModeExplain.interactable)
					{
						ModeExplain.interactable = false;
					}
				}
			}

			if (Get.IntervalElapsedSince(lastTimeCheckedRandomBoxChange, 3f) && !PhotonNetwork.isMasterClient)
			{
				GetRandomBoxNumbers();

				lastTimeCheckedRandomBoxChange = Time.time;
			}

			// With more than one player, pooled bots are recycled every frame, whatever
			// AloneMinigame is set to.
			if (BoxBot.bots.Count > 0 && CPlayerManager.playersList.Count > 1)
			{
				for (int i = BoxBot.bots.Count - 1; i >= 0; i--)
				{
					ObjectPoolExtensions.Recycle(BoxBot.bots[i]);
				}
			}

			// Once more than one real player is present, the master removes AI players and stamps
			// the bot timer.
			if (EnemyAI.enemyAIList.Count > 0 && CPlayerManager.realPlayersList.Count > 1)
			{
				if (PhotonNetwork.isMasterClient)
				{
					for (int i = EnemyAI.enemyAIList.Count - 1; i >= 0; i--)
					{
						PhotonNetwork.Destroy(EnemyAI.enemyAIList[i].gameObject);
						Debug.Log("Destroying Player AI / PlayerList count " + CPlayerManager.playersList.Count + " Real player list count " + CPlayerManager.realPlayersList.Count + " Enemy list count " + EnemyAI.enemyAIList.Count);
						lastTimeSpawnedBoxBot = Time.time;
					}
				}
			}

			UpdateKingOfTheBox();

			// Gameplay-time work. Once Restarting, the else branch stops players and shows the
			// scoreboard state instead.
			if (!Restarting)
			{
				#region DYNAMIC ENVBOX SPAWNING
				// Master only, every 15 s, with more than one player and fewer than 30 dynamic
				// boxes. A box drops with a random yaw in [0, 355.5).
				if (PhotonNetwork.isMasterClient && Get.IntervalElapsedSince(lastTimeSpawnedRandomFallingBox, 15f) && CPlayerManager.playersList.Count > 1 && EnvFallingBox.dynBoxes.Count < 30)
				{
					PhotonNetwork.InstantiateSceneObject(fallingBoxPrefab.name, SpawnPoint.GetRealRandomIsolatedFloorPos().Above(1f), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 355.5f), 0f), 0, null);

					lastTimeSpawnedRandomFallingBox = Time.time;
				}
				#endregion DYNAMIC ENVBOX SPAWNING

				#region DYNAMIC MUSIC CHANGING
				// The music level comes from lastActionAmount, clamped to 1 through 4. For
				// example, a value of 6 becomes 4 and selects "40_50". Each transition fires only
				// when it differs from the last one. After 10 s without action, music returns to
				// "0_10" and the level resets to 0.
				if (Get.IntervalElapsedSince(lastTimeFoundAction, 10f))
				{
					if (MixerManager.lastTransitionedTo != "0_10")
					{
						MixerManager.doTransition("0_10", 0.25f);

						lastActionAmount = 0;
					}
				}
				else
				{
					if (lastActionAmount == 0)
					{
						lastActionAmount = 1;
					}

					if (lastActionAmount > 4)
					{
						lastActionAmount = 4;
					}

					switch (lastActionAmount)
					{
						case 1:
							if (MixerManager.lastTransitionedTo != "10_20")
							{
								MixerManager.doTransition("10_20", 0f);
							}
							break;
						case 2:
							if (MixerManager.lastTransitionedTo != "20_30")
							{
								MixerManager.doTransition("20_30", 0f);
							}
							break;
						case 3:
							if (MixerManager.lastTransitionedTo != "30_40")
							{
								MixerManager.doTransition("30_40", 0f);
							}
							break;
						case 4:
							if (MixerManager.lastTransitionedTo != "40_50")
							{
								MixerManager.doTransition("40_50", 0f);
							}
							break;
						default:
							break;
					}
				}
				#endregion DYNAMIC MUSIC CHANGING

				#region BOX BOT SPAWNING

				// Solo play needs exactly one player, AloneMinigame on, fewer than 20 bots and an
				// existing pathfinder. A pooled bot spawns every 5 s at an isolated spawn point.
				if (CPlayerManager.playersList.Count == 1 && Get.IntervalElapsedSince(lastTimeSpawnedBoxBot, 5f) && AloneMinigame && BoxBot.bots.Count < 20 && Pathfinder.Instance != null)
				{
					ObjectPoolExtensions.Spawn(boxBotPrefab, SpawnPoint.GetIsolatedSpawnPoint().GetGroundPosition(2.5f));

					lastTimeSpawnedBoxBot = Time.time;
				}

				// When solo and no AI players exist, three networked AI players are spawned
				// together, at most once per 1.5 s.
				if (CPlayerManager.playersList.Count == 1 && AloneMinigame && EnemyAI.enemyAIList.Count == 0 && Get.IntervalElapsedSince(lastTimeSpawnedBoxBot, 1.5f))
				{
					lastTimeSpawnedBoxBot = Time.time;

					for (int i = 0; i < 3; i++)
					{
						PhotonNetwork.InstantiateSceneObject("BoxPlayerAI", SpawnPoint.GetRealRandomIsolatedFloorPos().Above(1f), Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 355.5f), 0f), 0, null);

						Debug.Log("Instantiating Player AI");
					}
				}
				#endregion BOX BOT SPAWNING

				if (CPlayerManager.myPlayer != null)
				{
					// Writes only when the state differs, keeping just the current weapon's button
					// interactable.
					for (int i = 0; i < weaponButtons.Length; i++)
					{
						if (weaponButtons[i].interactable != (i == CPlayerManager.myPlayer.CurrentWeapon))
						{
							weaponButtons[i].interactable = (i == CPlayerManager.myPlayer.CurrentWeapon);
						}
					}
				}

				// stuff while playing
				if (pickNewTeamNextRoundToggle.gameObject.activeInHierarchy)
				{
					// Hides the next-round team toggle while the round is running.
					pickNewTeamNextRoundToggle.gameObject.SetActive(false);
				}
			}
			else
			{
				MixerManager.doTransition("Scoreboard", 1f);

				// stuff while not playing
				for (int i = 0; i < CPlayerManager.playersList.Count; i++)
				{
					// Clears firing and moving flags on every player while the round is over.
					if (CPlayerManager.playersList[i].IsFiring)
					{
						CPlayerManager.playersList[i].IsFiring = false;
					}

					if (CPlayerManager.playersList[i].isMoving)
					{
						CPlayerManager.playersList[i].isMoving = false;
					}
				}

				if (kingOfBoxSphere.gameObject.activeInHierarchy)
				{
					kingOfBoxSphere.gameObject.SetActive(false);
				}

				// In team modes the cursor is freed so the toggle can be clicked. Its value is
				// copied to pickTeamNextRound every frame.
				if (TeamMode)
				{
					Screen.lockCursor = false;
					Cursor.visible = true;

					if (CPlayerManager.myPlayer != null)
					{
						CPlayerManager.myPlayer.pickTeamNextRound = pickNewTeamNextRoundToggle.isOn;
					}

					if (pickNewTeamNextRoundToggle.gameObject.activeInHierarchy)
					{
						pickNewTeamNextRoundToggle.gameObject.SetActive(true);
					}
				}
			}

			// Half-second tick for the clock, the waiting state and the cheat display.
			if (Get.IntervalElapsedSince(lastUpdatedTimer, 0.5f))
			{
				if (RemainingSeconds <= 0)
				{
					// Time is up. RemainingSeconds counts below zero through a 15 s grace period.
					// For example, at -4 the text shows 11 s to restart. Past -15 the master loads
					// the "Reload" scene.
					float restartInADelay = 15f;

					if (RemainingSeconds < -1f * restartInADelay)
					{
						timerUI.text = "Restarting!";

						if (PhotonNetwork.isMasterClient)
						{
							PhotonNetwork.LoadLevel("Reload");
						}
					}
					else
					{
						if (!statsLevelSlider.gameObject.activeInHierarchy && GS.Authenticated && GS.Available)
						{
							statsLevelSlider.gameObject.SetActive(true);
						}

						// DoGameOver sets hasGameOver only after it proceeds, so this retries each
						// tick until the scoreboard exists.
						if (!hasGameOver)
						{
							this.DoGameOver();
						}

						timerUI.text = "Time's up! Restarting in " + Get.timerToString(restartInADelay - Mathf.Abs(RemainingSeconds));

						// The "Game" prefix check keeps the pun from being redrawn every tick once
						// "Game over!" is set.
						if (!modeExplainTitleInStats.text.StartsWith("Game"))
						{
							modeExplainTitleInStats.text = "Game over!";
							modeExplainDescriptionInStats.text = GetBoxPun();
						}
					}
				}
				else
				{
					timerUI.text = Get.timerToString(RemainingSeconds);

					if (statsLevelSlider.gameObject.activeInHierarchy)
					{
						statsLevelSlider.gameObject.SetActive(false);
					}

					// Re-enabling the description and rewriting the texts restores the mode
					// explanation after a game-over screen.
					if (!modeExplainDescriptionInStats.gameObject.activeInHierarchy)
					{
						modeExplainDescriptionInStats.gameObject.SetActive(true);
						this.ChangeModeExplain();
					}
				}

				// True when elapsed turn time is below -5 s, meaning the turn start is ahead of
				// server time. For example, 8 s ahead gives 300 + 8 = 308 > 305, and the master
				// restarts the turn.
				if (RemainingSeconds > matchDuration + 5f)
				{
					if (PhotonNetwork.isMasterClient)
					{
						PhotonNetwork.room.SetTurn(0, true);
					}
				}

				// Refreshes the cheat readout whenever the master player's changedVariables is
				// set.
				if (CPlayerManager.masterPlayer != null && CPlayerManager.masterPlayer.changedVariables)
				{
					UpdateCheatingFeedback();
				}

				// With two or more players the timer shows. Alone, this client restarts the turn
				// on every tick, so the clock stays near full, and the waiting text shows instead.
				if (CPlayerManager.playersList.Count > 1)
				{
					if (waitingForPlayersT.gameObject.activeInHierarchy)
					{
						waitingForPlayersT.gameObject.SetActive(false);
					}

					if (!timerUI.enabled)
					{
						timerUI.enabled = true;
					}
				}
				else
				{
					if (PhotonNetwork.room != null)
					{
						PhotonNetwork.room.SetTurn(0, true);
					}
					if (!waitingForPlayersT.gameObject.activeInHierarchy)
					{
						waitingForPlayersT.gameObject.SetActive(true);
					}
					if (timerUI.enabled)
					{
						timerUI.enabled = false;
					}
				}

				// freezeTime pins the clock the same way, by restarting the turn on every timer
				// tick, on the master that set it.
				if (freezeTime && PhotonNetwork.isMasterClient && PhotonNetwork.room != null)
				{
					PhotonNetwork.room.SetTurn(0, true);
				}


				// Stamped after all tick work, so the next tick comes about 0.5 s later.
				lastUpdatedTimer = Time.time;
			}
			if (PhotonNetwork.isMasterClient && gameMode == GameMode.SuperBox)
			{
				if (!CGameManager.isAnyPlayerOnFire && Get.IntervalElapsedSince(lastTimeSetOnFire, 10f))
				{
					// Collects players in the Live state. Only they can be chosen to go on fire.
					List<CPlayerManager> livePlayers = new List<CPlayerManager>();

					for (int i = 0; i < CPlayerManager.playersList.Count; i++)
					{
						if (CPlayerManager.playersList[i].state == PlayerState.Live)
						{
							livePlayers.Add(CPlayerManager.playersList[i]);
						}
					}

					// A random live player is chosen, and the fire transfer is sent through the
					// local player's manager. This only runs on the master in SuperBox when no one
					// is on fire and 10 seconds have passed, and waits while no player is live.
					if (livePlayers.Count > 0)
					{
						CPlayerManager.myPlayer.TransferFire(livePlayers[UnityEngine.Random.Range(0, livePlayers.Count)].photonView.ownerId, false);
						lastTimeSetOnFire = Time.time;
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Sphere scale x at the previous 0.1 s check. It is compared after rounding up to detect
		/// growth or shrinkage.
		/// </summary>
		float lastKoBSize = 0f;
		/// <summary>
		/// Time of the last size check. After a sound plays it is pushed 10 s into the future,
		/// which delays further checks while the scale tween runs.
		/// </summary>
		float lastCheckedKoBSize = 0f;
		/// <summary>
		/// Runs only in King of the Boxes, outside Restarting and with more than one player.
		/// Otherwise the sphere is hidden.
		/// </summary>
		private void UpdateKingOfTheBox()
		{
			if (gameMode == GameMode.KingOfTheBoxes && !Restarting && CPlayerManager.playersList.Count > 1)
			{
				if (Get.IntervalElapsedSince(lastCheckedKoBSize, 0.1f))
				{
					lastCheckedKoBSize = Time.time;

					// For example, shrinking from 15 with the last scale at 14.2 (rounds up to 15)
					// and the current scale at 13.1 (rounds up to 14) plays the despawn sound
					// once. Growing does the reverse.
					if (Mathf.CeilToInt(lastKoBSize) > Mathf.CeilToInt(kingOfBoxSphere.transform.localScale.x))
					{
						SoundManagerExtensionMethods.PlaySound("KOBShieldDespawn", kingOfBoxSphere.transform.position);

						lastCheckedKoBSize = Time.time + 10f;
					}
					else if (Mathf.CeilToInt(lastKoBSize) < Mathf.CeilToInt(kingOfBoxSphere.transform.localScale.x))
					{
						SoundManagerExtensionMethods.PlaySound("KOBShieldSpawn", kingOfBoxSphere.transform.position);

						lastCheckedKoBSize = Time.time + 10f;
					}

					lastKoBSize = kingOfBoxSphere.transform.localScale.x;
				}

				// On first activation, the master places the sphere at a random possible point and
				// starts the 60 s timer. Other clients only activate it here.
				if (!kingOfBoxSphere.gameObject.activeInHierarchy)
				{
					kingOfBoxSphere.gameObject.SetActive(true);

					if (PhotonNetwork.isMasterClient)
					{
						kingOfBoxSphere.transform.position = KingOfBoxPossiblePoint.points[UnityEngine.Random.Range(0, KingOfBoxPossiblePoint.points.Count)].transform.position;

						lastTimeChangedKingdom = Time.time;
					}
				}

				// Every 60 s the master shrinks the sphere to zero over 1 s, then
				// KingOfBoxChangePos moves it.
				if (Get.IntervalElapsedSince(lastTimeChangedKingdom, 60f) && PhotonNetwork.isMasterClient)
				{
					kingOfBoxSphere.transform.DOKill();
					kingOfBoxSphere.transform.DOScale(Vector3.zero, 1f).SetEase(Ease.InOutBack).OnComplete(KingOfBoxChangePos);

					lastTimeChangedKingdom = Time.time;
				}
			}
			else
			{
				if (kingOfBoxSphere.gameObject.activeInHierarchy)
				{
					kingOfBoxSphere.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Moves the sphere to a random point and grows it back to scale 15 over 1 s.
		/// </summary>
		void KingOfBoxChangePos()
		{
			kingOfBoxSphere.transform.position = KingOfBoxPossiblePoint.points[UnityEngine.Random.Range(0, KingOfBoxPossiblePoint.points.Count)].transform.position;
			kingOfBoxSphere.transform.DOKill();
			kingOfBoxSphere.transform.DOScale(Vector3.one * 15f, 1f).SetEase(Ease.InOutBack);
		}

		/// <summary>
		/// Fills the mode panel from localization keys for the current mode. The customized flag
		/// overrides any mode. The result is copied into the stats panel's title and description.
		/// </summary>
		public void ChangeModeExplain()
		{
			switch (gameMode)
			{
				case GameMode.Deathmatch:
					modeExplainTitle.text = LocalizationManager.DoTranslate("{game_mode_deathmatch}");
					modeExplainDescription.text = LocalizationManager.DoTranslate("{game_mode_deathmatch_description}");
					break;
				case GameMode.OneShot:
					modeExplainTitle.text = LocalizationManager.DoTranslate("{game_mode_onebullet}");
					modeExplainDescription.text = LocalizationManager.DoTranslate("{game_mode_onebullet_description}");
					break;
				case GameMode.SuperBox:
					modeExplainTitle.text = LocalizationManager.DoTranslate("{game_mode_juggerbox}");
					modeExplainDescription.text = LocalizationManager.DoTranslate("{game_mode_juggerbox_description}");
					break;
				case GameMode.KingOfTheBoxes:
					modeExplainTitle.text = LocalizationManager.DoTranslate("{game_mode_kingoftheboxes}");
					modeExplainDescription.text = LocalizationManager.DoTranslate("{game_mode_kingoftheboxes_description}");
					break;
				case GameMode.TeamDeathMatch:
					modeExplainTitle.text = LocalizationManager.DoTranslate("{game_mode_teamdeathmatch}");
					modeExplainDescription.text = LocalizationManager.DoTranslate("{game_mode_teamdeathmatch_description}");
					break;
				case GameMode.CaptureTheFlag:
					modeExplainTitle.text = LocalizationManager.DoTranslate("{game_mode_capturethetape}");
					modeExplainDescription.text = LocalizationManager.DoTranslate("{game_mode_capturethetape_description}");
					break;
				default:
					modeExplainTitle.text = "Mode under construction";
					modeExplainDescription.text = "Will fill in description later";
					break;
			}

			if (Customized)
			{
				modeExplainTitle.text = LocalizationManager.DoTranslate("{game_mode_customized}");
				modeExplainDescription.text = LocalizationManager.DoTranslate("{game_mode_customized_description}");
			}

			modeExplainTitleInStats.text = modeExplainTitle.text;
			modeExplainDescriptionInStats.text = modeExplainDescription.text;
		}

		/// <summary>
		/// Shows the master player's configured values in one line, joined by " - ".
		/// </summary>
		public void UpdateCheatingFeedback()
		{
			cheatingText.text = "MaxHealth ".Colored(Color.cyan) + ": " + CPlayerManager.masterPlayer.MasterMaxHealth + " - " +
				"MaxAmmo ".Colored(Color.cyan) + ": " + CPlayerManager.masterPlayer.MasterMaxAmmo + " - " +
				"PlayerSpeed ".Colored(Color.cyan) + ": " + CPlayerManager.masterPlayer.MasterPlayerSpeed + " - " +
				"ReloadTime ".Colored(Color.cyan) + ": " + CPlayerManager.masterPlayer.MasterReloadTime + " - " +
				"JumpForce ".Colored(Color.cyan) + ": " + CPlayerManager.masterPlayer.MasterJumpForce + " - " +
				"Gravity ".Colored(Color.cyan) + ": " + CPlayerManager.masterPlayer.MasterGravity + " - " +
				"ShootCooldown ".Colored(Color.cyan) + ": " + CPlayerManager.masterPlayer.MasterShootCooldown + " - " +
				"BulletSpeed ".Colored(Color.cyan) + ": " + CPlayerManager.masterPlayer.MasterBulletSpeed;
		}

		/// <summary>
		/// Called when a remote player entered the room. This PhotonPlayer is already added to the playerlist at this time.
		/// </summary>
		/// <param name="other">Other.</param>
		public void OnPhotonPlayerConnected(PhotonPlayer other)
		{
			Debug.Log("OnPhotonPlayerConnected() " + other.name); // not seen if you're the player connecting

			// Rebuilds the scoreboard so the new player appears, then posts a join notice to chat.
			UpdateScoreList();

			if (PhotonNetwork.isMasterClient)
			{
				Debug.Log("OnPhotonPlayerConnected isMasterClient " + PhotonNetwork.isMasterClient); // called before OnPhotonPlayerDisconnected
			}

			CChat.ReceiveServerMessage(other.name + " joined the game".ColorString(Color.yellow));
		}

		public void OnPhotonPlayerDisconnected(PhotonPlayer other)
		{
			Debug.Log("OnPhotonPlayerDisconnected() " + other.name); // seen when other disconnects
			// Rebuilds the scoreboard without the departed player and posts a leave notice to
			// chat.
			UpdateScoreList();
			if (PhotonNetwork.isMasterClient)
			{
				Debug.Log("OnPhotonPlayerConnected isMasterClient " + PhotonNetwork.isMasterClient); // called before OnPhotonPlayerDisconnected
			}

			CChat.ReceiveServerMessage(other.name + " left the game".ColorString(Color.yellow));
		}

		/*
		 * Called when the local player left the room. We need to load the launcher scene.
		 */
		public virtual void OnLeftRoom()
		{
			SceneManager.LoadScene("Loader");
		}

		#region PUBLIC METHODS

		/// <summary>
		/// Photon then raises OnLeftRoom, which loads the menu scene. The chat log is cleared for
		/// the next room.
		/// </summary>
		public void LeaveRoom()
		{
			PhotonNetwork.LeaveRoom();
			CChat.messages = String.Empty;
		}

		public void QuitApplication()
		{
			UnityEngine.Application.Quit();
		}
		#endregion


		#region PRIVATE METHODS

		/// <summary>
		/// Rebuilds the scoreboard text. Once time is up and a board was built, it returns early,
		/// which freezes the final standings and the placement sent at game over. The first build
		/// sets initializedScoreboard, which DoGameOver waits for.
		/// </summary>
		public static void UpdateScoreList()
		{
			if (Instance == null)
			{
				return;
			}

			if (Restarting && Instance != null && Instance.initializedScoreboard)
			{
				return;
			}

			if (Instance != null && Instance.ScoreListNames != null)
			{
				Instance.initializedScoreboard = true;

				if (Instance.TeamMode)
				{
					ScoreListTeamMode();
				}
				else
				{
					ScoreListFreeForAll();
				}
			}
			else
			{
				Debug.Log("Scorelists is null".Colored(Color.red));
			}
		}

		/// <summary>
		/// Lays out five columns. Each team gets a header row (team total) followed by its players'
		/// rows, with the winning team first. The pings column has no headers, so blank lines take
		/// the header rows' place and the rows line up.
		/// </summary>
		private static void ScoreListTeamMode()
		{
			var copyPlayersList = new List<CPlayerManager>(CPlayerManager.playersList);

			// Sorts a copy of playersList, leaving the shared list untouched. Negating the
			// comparison sorts by score from high to low.
			copyPlayersList.Sort((s1, s2) => -1 * Convert.ToInt32(s1.Score).CompareTo(Convert.ToInt32(s2.Score)));

			// Team 1 is blue and team 2 is red. Red leads only when blue's total is strictly
			// lower, so a tie puts blue first.
			byte winningTeam = CPlayerManager.BlueTeamScore < CPlayerManager.RedTeamScore ? (byte)2 : (byte)1;
			byte losingTeam = CPlayerManager.BlueTeamScore < CPlayerManager.RedTeamScore ? (byte)1 : (byte)2;

			// Implement flag logic in scoreboard
			var isCTFMode = gameMode == GameMode.CaptureTheFlag;

			// In Capture the Flag, a team's header gets a flag sprite while its flag is in base.
			var isWinningFlagOnBase = false;
			var isLosingFlagOnBase = false;

			if (isCTFMode && FlagScript.flags.Count > 0)
			{
				isWinningFlagOnBase = FlagScript.GetFlag(winningTeam).IsInBase;
				isLosingFlagOnBase = FlagScript.GetFlag(losingTeam).IsInBase;
			}

			Get.Clear(Instance.scorePingsBuilder);
			// Leading blank line, standing in for the winning team's header row.
			Instance.scorePingsBuilder.Append(Environment.NewLine);

			bool startedLineBreak = false;

			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (copyPlayersList[i].Team == winningTeam)
				{
					if (startedLineBreak)
					{
						Instance.scorePingsBuilder.Append(Environment.NewLine);
					}

					// The local player's placement is its index in the whole sorted list. A player
					// on neither team leaves the previous win flag and placement in place.
					if (copyPlayersList[i] == CPlayerManager.myPlayer)
					{
						Instance.playerWinning = true;
						Instance.playerPlacement = i;
					}

					startedLineBreak = true;

					string pingText = copyPlayersList[i].ping.ToString();
					// Ping colors: below 120 green, below 220 yellow, otherwise red. For example,
					// 150 shows yellow.
					pingText = pingText.Colored(copyPlayersList[i].ping < 120 ? Color.green : copyPlayersList[i].ping < 220 ? Color.yellow : Color.red);

					Instance.scorePingsBuilder.Append(pingText);
				}
			}

			Get.Clear(Instance.scoreNamesBuilder);
			Instance.scoreNamesBuilder.Append(("[ TEAM " + (winningTeam == 1 ? "BLUE ]" : "RED ]")).Colored(winningTeam == 1 ? Color.cyan : Color.red) + (!isWinningFlagOnBase ? string.Empty : "<sprite=" + (winningTeam == 1 ? 1 : 0) + ">") + Environment.NewLine);

			startedLineBreak = false;

			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (copyPlayersList[i].Team == winningTeam)
				{
					if (startedLineBreak)
					{
						Instance.scoreNamesBuilder.Append(Environment.NewLine);
					}

					startedLineBreak = true;

					// A flag sprite follows the name while the player held a flag within the last
					// 0.05 s.
					Instance.scoreNamesBuilder.Append(copyPlayersList[i].coloredSpecialName.Sized(16) + (!Get.IntervalElapsedSince(copyPlayersList[i].lastTimeHeldFlag, 0.05f) ? "<sprite=" + (winningTeam == 1 ? 0 : 1) + ">" : string.Empty)).Sized(16);
				}
			}

			Get.Clear(Instance.scoreScoresBuilder);
			Instance.scoreScoresBuilder.Append((winningTeam == 1 ? CPlayerManager.BlueTeamScore : CPlayerManager.RedTeamScore).ToString().Colored(winningTeam == 1 ? Color.cyan : Color.red) + Environment.NewLine);

			startedLineBreak = false;

			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (copyPlayersList[i].Team == winningTeam)
				{
					if (startedLineBreak)
					{
						Instance.scoreScoresBuilder.Append(Environment.NewLine);
					}

					startedLineBreak = true;

					Instance.scoreScoresBuilder.Append(copyPlayersList[i].Score.ToString().Sized(16));
				}
			}

			Get.Clear(Instance.scoreKillsBuilder);
			Instance.scoreKillsBuilder.Append((winningTeam == 1 ? CPlayerManager.BlueTeamKills : CPlayerManager.RedTeamKills).ToString().Colored(winningTeam == 1 ? Color.cyan : Color.red) + Environment.NewLine);

			startedLineBreak = false;

			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (copyPlayersList[i].Team == winningTeam)
				{
					if (startedLineBreak)
					{
						Instance.scoreKillsBuilder.Append(Environment.NewLine);
					}

					startedLineBreak = true;

					Instance.scoreKillsBuilder.Append(copyPlayersList[i].Kills.ToString().Sized(16));
				}
			}

			Get.Clear(Instance.scoreDeathsBuilder);
			Instance.scoreDeathsBuilder.Append((winningTeam == 1 ? CPlayerManager.BlueTeamDeaths : CPlayerManager.RedTeamDeaths).ToString().Colored(winningTeam == 1 ? Color.cyan : Color.red) + Environment.NewLine);

			startedLineBreak = false;

			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (copyPlayersList[i].Team == winningTeam)
				{
					if (startedLineBreak)
					{
						Instance.scoreDeathsBuilder.Append(Environment.NewLine);
					}

					startedLineBreak = true;

					Instance.scoreDeathsBuilder.Append(copyPlayersList[i].Deaths.ToString().Sized(16));
				}
			}

			// Divider

			Instance.scorePingsBuilder.Append(Environment.NewLine);
			Instance.scorePingsBuilder.Append(Environment.NewLine);
			// Divider Ends

			startedLineBreak = false;

			// After the two newlines above, a blank line stands in for the losing team's header
			// row, which the other columns write next.
			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (copyPlayersList[i].Team == losingTeam)
				{
					if (startedLineBreak)
					{
						Instance.scorePingsBuilder.Append(Environment.NewLine);
					}

					if (copyPlayersList[i] == CPlayerManager.myPlayer)
					{
						Instance.playerWinning = false;
						Instance.playerPlacement = i;
					}

					startedLineBreak = true;

					string pingText = copyPlayersList[i].ping.ToString();
					pingText = pingText.Colored(copyPlayersList[i].ping < 120 ? Color.green : copyPlayersList[i].ping < 220 ? Color.yellow : Color.red);

					Instance.scorePingsBuilder.Append(pingText);
				}
			}

			// The leading newline ends the last winning row, so the losing header starts on its
			// own line.
			Instance.scoreNamesBuilder.Append(Environment.NewLine + ("[ TEAM " + (losingTeam == 1 ? "BLUE ]" : "RED ]")).Colored(losingTeam == 1 ? Color.cyan : Color.red) + (!isLosingFlagOnBase ? string.Empty : "<sprite=" + (losingTeam == 1 ? 1 : 0) + ">") + Environment.NewLine);

			startedLineBreak = false;

			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (copyPlayersList[i].Team == losingTeam)
				{
					if (startedLineBreak)
					{
						Instance.scoreNamesBuilder.Append(Environment.NewLine);
					}

					startedLineBreak = true;

					Instance.scoreNamesBuilder.Append(copyPlayersList[i].coloredSpecialName.Sized(16) + (!Get.IntervalElapsedSince(copyPlayersList[i].lastTimeHeldFlag, 0.05f) ? "<sprite=" + (losingTeam == 1 ? 0 : 1) + ">" : string.Empty)).Sized(16);
				}
			}

			Instance.scoreScoresBuilder.Append(Environment.NewLine + (losingTeam == 1 ? CPlayerManager.BlueTeamScore : CPlayerManager.RedTeamScore).ToString().Colored(losingTeam == 1 ? Color.cyan : Color.red) + Environment.NewLine);

			startedLineBreak = false;

			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (copyPlayersList[i].Team == losingTeam)
				{
					if (startedLineBreak)
					{
						Instance.scoreScoresBuilder.Append(Environment.NewLine);
					}

					startedLineBreak = true;

					Instance.scoreScoresBuilder.Append(copyPlayersList[i].Score.ToString().Sized(16));
				}
			}

			Instance.scoreKillsBuilder.Append(Environment.NewLine + (losingTeam == 1 ? CPlayerManager.BlueTeamKills : CPlayerManager.RedTeamKills).ToString().Colored(losingTeam == 1 ? Color.cyan : Color.red) + Environment.NewLine);

			startedLineBreak = false;

			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (copyPlayersList[i].Team == losingTeam)
				{
					if (startedLineBreak)
					{
						Instance.scoreKillsBuilder.Append(Environment.NewLine);
					}

					startedLineBreak = true;

					Instance.scoreKillsBuilder.Append(copyPlayersList[i].Kills.ToString().Sized(16));
				}
			}

			Instance.scoreDeathsBuilder.Append(Environment.NewLine + (losingTeam == 1 ? CPlayerManager.BlueTeamDeaths : CPlayerManager.RedTeamDeaths).ToString().Colored(losingTeam == 1 ? Color.cyan : Color.red) + Environment.NewLine);

			startedLineBreak = false;

			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (copyPlayersList[i].Team == losingTeam)
				{
					if (startedLineBreak)
					{
						Instance.scoreDeathsBuilder.Append(Environment.NewLine);
					}

					startedLineBreak = true;

					Instance.scoreDeathsBuilder.Append(copyPlayersList[i].Deaths.ToString().Sized(16));
				}
			}

			// Every label in each array receives the same text.
			for (int i = 0; i < Instance.ScoreListNames.Length; i++)
			{
				Instance.ScoreListNames[i].text = Instance.scoreNamesBuilder.ToString();
			}
			for (int i = 0; i < Instance.ScoreListScores.Length; i++)
			{
				Instance.ScoreListScores[i].text = Instance.scoreScoresBuilder.ToString();
			}

			Instance.ScoreListKills.text = Instance.scoreKillsBuilder.ToString();
			Instance.ScoreListDeaths.text = Instance.scoreDeathsBuilder.ToString();
			Instance.ScoreListPings.text = Instance.scorePingsBuilder.ToString();
		}

		/// <summary>
		/// One row per player, sorted by score from high to low, with no headers. Only index 0
		/// counts as winning, so with tied top scores just one of them is marked the winner.
		/// </summary>
		private static void ScoreListFreeForAll()
		{

			var copyPlayersList = new List<CPlayerManager>(CPlayerManager.playersList);

			copyPlayersList.Sort((s1, s2) => -1 * Convert.ToInt32(s1.Score).CompareTo(Convert.ToInt32(s2.Score)));

			
			Get.Clear(Instance.scorePingsBuilder);
			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if(i > 0)
				{
					Instance.scorePingsBuilder.Append(Environment.NewLine);
				}

				// Placement is the zero-based row index. For example, the third row gives 2.
				if (copyPlayersList[i] == CPlayerManager.myPlayer)
				{
					// The placement is the index in the sorted list; the top player wins.
					Instance.playerWinning = i == 0;
					Instance.playerPlacement = i;
				}

				string pingText = copyPlayersList[i].ping.ToString();
				pingText = pingText.Colored(copyPlayersList[i].ping < 120 ? Color.green : copyPlayersList[i].ping < 220 ? Color.yellow : Color.red);

				Instance.scorePingsBuilder.Append(pingText);
			}

			Get.Clear(Instance.scoreNamesBuilder);
			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (i > 0)
				{
					Instance.scoreNamesBuilder.Append(Environment.NewLine);
				}

				Instance.scoreNamesBuilder.Append(copyPlayersList[i].coloredSpecialName);
			}

			Get.Clear(Instance.scoreScoresBuilder);
			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (i > 0)
				{
					Instance.scoreScoresBuilder.Append(Environment.NewLine);
				}

				Instance.scoreScoresBuilder.Append(copyPlayersList[i].Score.ToString());
			}

			Get.Clear(Instance.scoreKillsBuilder);
			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (i > 0)
				{
					Instance.scoreKillsBuilder.Append(Environment.NewLine);
				}

				Instance.scoreKillsBuilder.Append(copyPlayersList[i].Kills.ToString());
			}

			Get.Clear(Instance.scoreDeathsBuilder);
			for (int i = 0; i < copyPlayersList.Count; i++)
			{
				if (i > 0)
				{
					Instance.scoreDeathsBuilder.Append(Environment.NewLine);
				}

				Instance.scoreDeathsBuilder.Append(copyPlayersList[i].Deaths.ToString());
			}

			for (int i = 0; i < Instance.ScoreListNames.Length; i++)
			{
				Instance.ScoreListNames[i].text = Instance.scoreNamesBuilder.ToString();
			}
			for (int i = 0; i < Instance.ScoreListScores.Length; i++)
			{
				Instance.ScoreListScores[i].text = Instance.scoreScoresBuilder.ToString();
			}

			Instance.ScoreListKills.text = Instance.scoreKillsBuilder.ToString();
			Instance.ScoreListDeaths.text = Instance.scoreDeathsBuilder.ToString();
			Instance.ScoreListPings.text = Instance.scorePingsBuilder.ToString();
		}

		/// <summary>
		/// Puts fire on every player whose view owner ID matches and takes it off all others. An
		/// unmatched ID leaves nobody on fire, so the master picks again after 10 s. The owning
		/// client optionally gains a point and gets an alert and a sound. Others see an alert with
		/// the new holder's name.
		/// </summary>
		public static void DoTransferFire(int setOnFireID, bool addscore)
		{
			Instance.lastTimeSetOnFire = Time.time;

			for (int i = 0; i < CPlayerManager.playersList.Count; i++)
			{
				if (CPlayerManager.playersList[i].photonView.ownerId == setOnFireID)
				{
					CPlayerManager.playersList[i].IsOnFire = true;

					if (CPlayerManager.playersList[i].photonView.isMine)
					{
						if (addscore)
						{
							CPlayerManager.playersList[i].Score++;
						}

						AlertManager.Alert("You're the Juggerbox!", Color.red, AlertType.Top);
						SoundManagerExtensionMethods.PlaySound("BecomeJuggerBox");
					}
					else
					{
						AlertManager.Alert(CPlayerManager.playersList[i].coloredSpecialName + " is now the Juggerbox!", Color.red, AlertType.Top);
					}
				}
				else
				{
					CPlayerManager.playersList[i].IsOnFire = false;
				}
			}
		}

		/// <summary>
		/// Server time minus the turn start, both in milliseconds, in seconds. For example, 123456
		/// - 93456 gives 30. It needs a joined room.
		/// </summary>
		public static float ElapsedTimeInTurn
		{
			get
			{
				return (PhotonNetwork.ServerTimestamp - PhotonNetwork.room.GetTurnStart()) / 1000f;
			}
		}

		/// <summary>
		/// For example, 300 - 30 = 270. It goes negative once time is up, and Update runs the
		/// restart grace period on that.
		/// </summary>
		public static float RemainingSeconds
		{
			get
			{
				return MatchDuration - ElapsedTimeInTurn;
			}
		}

		/// <summary>
		/// Read by Update to show or hide the canvas and snap the chat and scoreboard alpha.
		/// </summary>
		public static bool showingCanvases = true;
		public static bool showingChat = true;
		public static bool showingAlerts = true;
		public static bool showingScoreList = true;

		public static bool ShowDebug = false;

		/// <summary>
		/// Checked in Start, where it ends the Photon connection.
		/// </summary>
		public static bool Cheater = false;

		/// <summary>
		/// True once RemainingSeconds is below zero. Update and the King of the Boxes logic use it
		/// to stop gameplay. Without an instance it reports false.
		/// </summary>
		public static bool Restarting
		{
			get
			{
				if (Instance == null)
				{
					return false;
				}

				return RemainingSeconds < 0f;
			}
		}

		/// <summary>
		/// Writes the current Photon name into the name field, with updateWithChange cleared during
		/// the write and set again after. The menu then fades in and takes input.
		/// </summary>
		void OpenInGameMenu()
		{
			if (pInputField)
			{
				pInputField.updateWithChange = false;
				pInputField._inputField.text = PhotonNetwork.playerName;
				pInputField.updateWithChange = true;
			}

			InGameMenu.DOKill();
			InGameMenu.DOFade(1f, 0.5f);
			InGameMenu.interactable = true;
			InGameMenu.blocksRaycasts = true;
		}

		/// <summary>
		/// Clearing interactable also marks the menu closed for the Esc toggle.
		/// </summary>
		public void CloseInGameMenu()
		{
			InGameMenu.DOKill();
			InGameMenu.DOFade(0f, 0.5f);
			InGameMenu.interactable = false;
			InGameMenu.blocksRaycasts = false;
		}

		/// <summary>
		/// Passes the wholeMap bounds to the pathfinder for a raycast update. For custom levels,
		/// TryBounds has fitted wholeMap to the level.
		/// </summary>
		void UpdateMapOnce()
		{
			var mapBounds = wholeMap.bounds;
			Pathfinder.Instance.DynamicRaycastUpdate(mapBounds);
		}

		/// <summary>
		/// Each team is capped at half the room size, rounded up. For example, 7 slots allow 4 per
		/// team. A full team shows a dialog and leaves the menu open. Otherwise the team is set,
		/// team-spawn modes move the player to that team's spawn, and the mode panel replaces the
		/// menu.
		/// </summary>
		public void SelectTeam(int team)
		{
			if (team == 1 && CPlayerManager.BluePlayers >= Mathf.CeilToInt(PhotonNetwork.room.maxPlayers * 0.5f))
			{
				DialogManager.PopUpDialog("Team full", "The selected team is full", DialogManager.DialogType.OkDialog);
				return;
			}

			if (team == 2 && CPlayerManager.RedPlayers >= Mathf.CeilToInt(PhotonNetwork.room.maxPlayers * 0.5f))
			{
				DialogManager.PopUpDialog("Team full", "The selected team is full", DialogManager.DialogType.OkDialog);
				return;
			}

			if (CPlayerManager.myPlayer != null)
			{
				CPlayerManager.myPlayer.Team = (byte)team;

				if (this.UseTeamSpawns)
				{
					CPlayerManager.myPlayer.transform.position = SpawnPoint.GetRandomSpawnPoint(team).GetGroundPosition(2.5f);
					HealthUI.SetHealthText(CPlayerManager.myPlayer.Health, true);
				}
			}

			PickTeamMenu.alpha = 0f;
			PickTeamMenu.interactable = false;
			PickTeamMenu.blocksRaycasts = false;

			ChangeModeExplain();
			SetGameModeInfo();

			ModeExplain.blocksRaycasts = true;
			ModeExplain.interactable = true;
			ModeExplain.alpha = 1f;

			UpdateScoreList();
		}

		/// <summary>
		/// The waiting text includes the solo minigame's kill and death counts. The count setters
		/// call this method.
		/// </summary>
		private void UpdateWaitingMinigameScore()
		{
			waitingForPlayersT.text = "Waiting for other players..." + Environment.NewLine +
				"<size=25>But that doesn't mean you're all alone, so watch out!!</size>" + Environment.NewLine +
				"<size=20>" + "Killed: ".Colored(Color.green) + BoxBotsKilled.ColorString(Color.cyan) + " Died: ".Colored(Color.yellow) + DiedToBoxBots.ColorString(Color.red) + "</size>";
		}

		/// <summary>
		/// Refreshing on focus change brings the board up to date after time away.
		/// </summary>
		void OnApplicationFocus(bool focusStatus)
		{
			UpdateScoreList();
		}

		/// <summary>
		/// Logs an error when not master but still goes on to load.
		/// </summary>
		void LoadArena()
		{
			if (!PhotonNetwork.isMasterClient)
			{
				Debug.LogError("PhotonNetwork : Trying to Load a level but we are not the master Client");
			}
			Debug.Log("PhotonNetwork : Loading Level : " + PhotonNetwork.room.playerCount);

			LoadRandomLevel();
		}

		/// <summary>
		/// Static copy of highestMapPoint, set in Start.
		/// </summary>
		public static float HighestMapPoint = 20f;

		/// <summary>
		/// Draws a map and redraws up to three times while it equals the last one loaded. With two
		/// maps, a repeat needs four matching draws, a 1 in 16 chance. With one map it always
		/// repeats. Names ending in the map file extension load the "CustomLevel" scene, whose
		/// Start then loads the file named in lastLevelLoaded.
		/// </summary>
		public static void LoadRandomLevel()
		{
			if (mapList.Count == 0)
			{
				mapList.Add("Factory");
			}

			string sceneNameToLoad = mapList[UnityEngine.Random.Range(0, mapList.Count)];

			if (sceneNameToLoad == ReloadManager.lastLevelLoaded)
			{
				sceneNameToLoad = mapList[UnityEngine.Random.Range(0, mapList.Count)];
			}
			if (sceneNameToLoad == ReloadManager.lastLevelLoaded)
			{
				sceneNameToLoad = mapList[UnityEngine.Random.Range(0, mapList.Count)];
			}
			if (sceneNameToLoad == ReloadManager.lastLevelLoaded)
			{
				sceneNameToLoad = mapList[UnityEngine.Random.Range(0, mapList.Count)];
			}

			ReloadManager.lastLevelLoaded = sceneNameToLoad;

			PhotonNetwork.LoadLevel(!ReloadManager.lastLevelLoaded.EndsWith(LevelSerializer.mapFileExtension) ? ReloadManager.lastLevelLoaded : "CustomLevel");
		}

		/// <summary>
		/// Asks for confirmation. Answering yes runs LeaveRoom.
		/// </summary>
		public void AreYouSureQuit()
		{
			DialogManager.PopUpDialog("Quit to menu", "Are you sure you want to quit this match?", DialogManager.DialogType.YesNoDialog, LeaveRoom);
		}

		#endregion
	}
}
