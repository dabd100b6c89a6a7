/*
 * Runs the in-game chat panel. It keeps the shared chat and kill-feed text in static strings,
 * appends player, team and server lines, trims both to a fixed line count, and rate-limits what
 * the local player sends. Text starting with "/" (other than "/t ") is a console command. Start
 * finds methods marked with the Command attribute on the listed components by reflection, and
 * DoInput matches the typed name and argument count against them, parsing arguments before
 * invoking. The static methods work through the instance stored in Awake, so a CChat must have
 * awoken before they are called. Input is read from Rewired player 0 once Rewired is ready.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace WhatTheBox
{
	public class CChat : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake; every static Receive method dereferences it.
		/// </summary>
		public static CChat instance;
		public Text placeholderText;
		public InputField ChatInput;
		public TMPro.TextMeshProUGUI actualChat;
		public TMPro.TextMeshProUGUI actualKillMessages;
		/// <summary>
		/// Static, so chat history outlives a scene change and is put back on screen by the next
		/// panel's Awake.
		/// </summary>
		public static string messages = string.Empty;
		public static string killMessages = string.Empty;
		/// <summary>
		/// Static so other code can tell whether keystrokes are going to the chat box; cleared on
		/// every scene load.
		/// </summary>
		public static bool TypingChat = false;
		public bool ChatVisible;
		StringBuilder _textBuilder = new StringBuilder();
		StringBuilder _killTextBuilder = new StringBuilder();
		CanvasGroup mCanvasGroup;
		float lastTimeUpdatedChat;
		/// <summary>
		/// Filled by Start from commandsContainers; shared by all instances and cleared at the
		/// start of each Start.
		/// </summary>
		public static List<Command> commands = new List<Command>();
		public List<MonoBehaviour> commandsContainers = new List<MonoBehaviour>();
		Rewired.Player player;
		[NonSerialized]
		bool initialized;

		void Awake()
		{
			instance = this;
			mCanvasGroup = GetComponentInChildren<CanvasGroup>();
			lastTimeUpdatedChat = Time.time;
			actualKillMessages.text = string.Empty;
			killMessages = string.Empty;
			// Only restores history longer than 10 characters.
			if(messages.Length > 10)
				actualChat.text = messages;
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += LevelWasLoaded;

			lastTimeRemovedMessage = Time.time;
			// Backdated 20 seconds so the 5-second silence check in SendChatMessage passes from
			// the start.
			silencedTime = Time.time - 20;
		}

		void OnDisable()
		{
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= LevelWasLoaded;
		}

		void Start()
		{
			commands.Clear();
			foreach (MonoBehaviour script in commandsContainers)
			{
				// GetMethods with no binding flags returns only public methods, inherited ones
				// included, so command methods must be public.
				MethodInfo[] methodInfos = script.GetType().GetMethods();

				foreach (MethodInfo methodInfo in methodInfos)
				{
					bool commandFound = false;
					Command command = null;
					object[] attributes = methodInfo.GetCustomAttributes(true);

					foreach (object attribute in attributes)
					{
						// Uses an exact type comparison, so only the Command class itself is
						// picked up, not subclasses of it.
						if (attribute.GetType() == typeof(Command))
						{
							command = (Command)attribute;
							commandFound = true;
							break;
						}
					}
					if (commandFound)
					{
						
						// The parameters are stored on the attribute so DoInput can count and
						// parse arguments against them.
						ParameterInfo[] parameterInfos = methodInfo.GetParameters();
						foreach (ParameterInfo parameterInfo in parameterInfos)
						{
							command.Params.Add(parameterInfo);
						}
						command.method = methodInfo;
						command.script = script;

						if (string.IsNullOrEmpty(command.InputName))
						{
							commands.Add(command);
						}
						else
						{
							commands.Add(command);
						}
					}
				}
			}
		}

		void Initialize()
		{
			player = Rewired.ReInput.players.GetPlayer(0);
			// The player has been initialized.
			initialized = true;
		}

		void Update()
		{
			// Make sure Rewired has been initialized before attempting to get any player input.
			if (!Rewired.ReInput.isReady) return;

			// Initialize the player
			if (!initialized) Initialize();


			// Enter toggles the box; on closing, hideSendMessageScreen sends or runs whatever was
			// typed.
			if (player.GetButtonDown("Enter"))
			{
				if (ChatVisible)
					hideSendMessageScreen();
				else
					showSendMessageScreen();
			}
			// Keeps TypingChat in step with focus when the field is clicked into or out of without
			// pressing Enter.
			if(TypingChat && !ChatInput.isFocused)
				hideSendMessageScreen();
			if(!TypingChat && ChatInput.isFocused)
				showSendMessageScreen();

			// The count of recently sent messages drops by one per elapsed second until it reaches
			// zero.
			if (amountMessagesSentLastSeconds > 0)
			{
				if(Get.IntervalElapsedSince(lastTimeRemovedMessage, 1f))
				{
					amountMessagesSentLastSeconds -= 1;
					lastTimeRemovedMessage = Time.time;
				}
			}
		}

		void showSendMessageScreen()
		{
			ChatVisible = true;
			if (ChatInput)
			{
				ChatInput.Select();
				TypingChat = true;
				placeholderText.text = "Type your message";
				ChatInput.ActivateInputField();
			}
		}

		void hideSendMessageScreen()
		{
			if(ChatInput.text.Length > 0)
			{
				// "/t " text is sent as an ordinary chat message and marked as team chat when
				// received; any other leading "/" runs a command with the slash removed.
				if(ChatInput.text.StartsWith("/"))
				{
					if (ChatInput.text.StartsWith("/t "))
					{
						SendChatMessage();
					}
					else
					{
						DoInput(ChatInput.text.Substring(1));
					}
						
				}
				else
					SendChatMessage();
			}

			ChatVisible = false;
			
			if (ChatInput)
			{
				ChatInput.DeactivateInputField();
				placeholderText.text = "press <b>enter</b> to type here.";
				TypingChat = false;
			}
		}

		int amountMessagesSentLastSeconds;
		float lastTimeRemovedMessage;
		float silencedTime;
		public void SendChatMessage()
		{
			// Sending needs 5 seconds since the last silence and fewer than 4 recent messages.
			// E.g. four quick messages raise the count to 4, so a fifth is refused and starts a
			// 5-second silence; each refusal during that silence restarts it.
			if(Get.IntervalElapsedSince(silencedTime, 5f) && amountMessagesSentLastSeconds < 4)
			{
				CPlayerManager.myPlayer.SendChatMessage(ChatInput.text);
				amountMessagesSentLastSeconds++;
				// Resetting this on each send postpones the next one-per-second decrement.
				lastTimeRemovedMessage = Time.time;
			}
			else
			{
				ReceiveServerMessage(Get.Colored(LocalizationManager.DoTranslate("{spamming_chat}"), Color.red));
				silencedTime = Time.time;
			}
			// The input is cleared whether or not the message went out.
			if(ChatInput)
				ChatInput.text = string.Empty;
		}

		public void UpdateFilterOnMessages()
		{
			// Masks bad words in the stored history when filtering is on; actualChat is not
			// redrawn here.
			messages = (CGameManager.BadWordsFiltering) ? Crosstales.BadWord.BWFManager.ReplaceAll(messages, Crosstales.BadWord.ManagerMask.BadWord) : messages;
		}

		public static void ReceiveServerMessage(string message, Color color)
		{
			ReceiveServerMessage(Get.Colored(message, color));
		}

		public static void ReceiveServerMessage(string message)
		{
			// Builds the new history in _textBuilder. UpdateChatWindow then reads that same
			// builder, so these steps must run in this order with no other use of it in between.
			Get.Clear(instance._textBuilder, false);
			instance._textBuilder.Append(messages);
			instance._textBuilder.Append(Environment.NewLine);
			instance._textBuilder.Append(Get.ColorString("< ", Color.gray) + message + Get.ColorString(" >", Color.yellow));
			messages = instance._textBuilder.ToString();
			
			instance.actualChat.text = CChat.messages;
			instance.UpdateChatWindow();
			instance.lastTimeUpdatedChat = Time.time;
		}

		public static void ReceiveKillMessage(string message, Color color)
		{
			ReceiveKillMessage(Get.Colored(message, color));
		}

		public static void ReceiveKillMessage(string message)
		{
			Get.Clear(instance._killTextBuilder, false);
			instance._killTextBuilder.Append(killMessages);
			instance._killTextBuilder.Append(Environment.NewLine);
			instance._killTextBuilder.Append(message);
			killMessages = instance._killTextBuilder.ToString();
			
			string[] stringSeparators = new string[] { "\n" };
			string[] lines = killMessages.Split(stringSeparators, StringSplitOptions.None);
			if (lines.Length > 5)
			{
				instance._killTextBuilder.Length = 0;
				for (int i = 1; i < lines.Length; i++)
				{
					instance._killTextBuilder.Append(lines[i]);
					if (i != lines.Length - 1)
						instance._killTextBuilder.Append(Environment.NewLine);
				}
			}
			
			killMessages = instance._killTextBuilder.ToString();
			instance.actualKillMessages.text = CChat.killMessages;
			instance.lastTimeUpdatedChat = Time.time;
		}

		public static void ReceiveMessage(string message, int senderID)
		{
			CPlayerManager sender = Get.GetPlayer(senderID);

			// An unknown sender counts as team NONE, so their team messages only reach a local
			// player whose team is also NONE.
			byte senderTeam = sender != null ? (byte)sender.Team : (byte)CGameMode.Teams.NONE;
			byte myTeam     = (byte)CPlayerManager.myPlayer.Team;

			bool isTeamMessage = false;

			// Team messages are dropped for players on other teams; Replace strips every "/t " in
			// the text, not only the prefix.
			if (message.StartsWith("/t "))
			{
				isTeamMessage = true;
				if(senderTeam != myTeam)
					return;
				message = message.Replace("/t ", string.Empty);
			}

			// Sanitized after the team prefix is removed and before the line is assembled.
			message = Get.SanitizeString(message);
			Get.Clear(instance._textBuilder, false);
			instance._textBuilder.Append(messages);
			instance._textBuilder.Append(Environment.NewLine);
			
			if (isTeamMessage)
				instance._textBuilder.Append(
					Get.ColorString("[TEAM] ", ((myTeam == (byte)CGameMode.Teams.BLUE) ? 
					Color.cyan :
					Color.red)
				));
				
				
			// Falls back to the numeric sender ID when the player is not found.
			instance._textBuilder.Append(sender != null ? sender.coloredSpecialName : senderID.ToString());
			instance._textBuilder.Append(": ");
			instance._textBuilder.Append(message);
			messages = instance._textBuilder.ToString();
			
			
			
			instance.actualChat.text = CChat.messages;
			instance.UpdateChatWindow();
			instance.lastTimeUpdatedChat = Time.time;
		}

		void UpdateChatWindow()
		{
			// When history exceeds 10 lines, one leading line is cut. Otherwise _textBuilder still
			// holds the text the caller just built, and that text is what gets stored. Lines are
			// split on "\n" only.
			string[] stringSeparators = new string[] { "\n" };
			string[] lines = messages.Split(stringSeparators, StringSplitOptions.None);
			if (lines.Length > 10)
			{
				_textBuilder.Length = 0;
				for (int i = 1; i < lines.Length; i++)
				{
					_textBuilder.Append(lines[i]);
					if (i != lines.Length - 1)
						_textBuilder.Append(Environment.NewLine);
				}
			}
			messages = _textBuilder.ToString();
			actualChat.text = CChat.messages;
		}

		public static Color ColorFromUsername(string username)
		{
			if (string.IsNullOrEmpty(username))
				return Color.grey;
			// Seeds Unity's global random generator from the name's length plus its first and last
			// character codes, so equal names always get the same hue, but every other user of
			// UnityEngine.Random is reseeded too. E.g. "ab" gives 2 + 97 + 98 = 197.
			UnityEngine.Random.seed = username.Length + username[0] + username[username.Length - 1];
			Color col = HSVUtil.ConvertHsvToRgb(UnityEngine.Random.value * 360, 1, 2, 1f);
			return col;
		}

		void LevelWasLoaded(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
		{
			TypingChat = false;
		}

		void DoInput(string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return;
			}

			if (ChatInput)
				ChatInput.text = string.Empty;

			// Splitting on single spaces keeps empty tokens, so a double space counts as an extra,
			// empty argument.
			string[] splitInput = input.Split(' ');

			string commandName = splitInput[0];

			List<Command> matchingCommands = GetCommand(commandName);

			if (matchingCommands == null || matchingCommands.Count == 0)
			{
				ReceiveServerMessage(Get.Colored("Command <b>'" + splitInput[0] + "'</b> was not found! Type <b>'/help'</b> for more info", Color.red));
				return;
			}

			// Commands sharing a name are tried in registration order, and the first whose
			// parameter count equals the argument count runs. The count error is reported only
			// when the last candidate also mismatches. E.g. "/name x" skips a zero-parameter
			// "name" and runs a one-parameter one.
			for (int cc = 0; cc < matchingCommands.Count; cc++)
			{
				if (matchingCommands[cc].Params.Count == 0 && splitInput.Length - 1 == 0)
				{
					matchingCommands[cc].method.Invoke(matchingCommands[cc].script, new object[] { });
					break;
				}
				else if (splitInput.Length - 1 != matchingCommands[cc].Params.Count)
				{
					if(cc >= matchingCommands.Count - 1)
						ReceiveServerMessage(Get.Colored("Incorrect amount of parameters! Type <b>'/help'</b> for more info", Color.red));
					continue;
				}
				else
				{
					List<object> parameterObjects = new List<object>();
					for (int j = 0; j < matchingCommands[cc].Params.Count; j++)
					{
						Type t = matchingCommands[cc].Params[j].ParameterType;
						// A parameter type with a public Parse(string), such as int or float, is
						// converted through it; a failed parse is reported and nothing is invoked.
						MethodInfo parseMethod = t.GetMethod("Parse", new[] { typeof(string) });
						// string has no Parse(string), so string parameters come through this
						// branch.
						if (parseMethod == null)
						{
							//can't find a parse method, try casting it. otherwise there is no way to convert the string value into this type
							if (t == typeof(string))
								parameterObjects.Add(splitInput[j + 1]);
							else if (t == typeof(int))
								parameterObjects.Add(int.Parse(splitInput[j + 1]));
							else if (t == typeof(float))
								parameterObjects.Add(float.Parse(splitInput[j + 1]));
							else
							{
								ReceiveServerMessage(Get.Colored("No Parse Method Found for <b>'" + t.Name + "'</b>", Color.red));
								return;
							}
						}
						else
						{
							try
							{
								parameterObjects.Add(parseMethod.Invoke(null, new object[] { splitInput[j + 1] }));
							}
							catch (TargetInvocationException)
							{
								ReceiveServerMessage(Get.Colored("Could not read <b>'" + splitInput[j + 1] + "'</b> as <b>'" + t.Name + "'</b>", Color.red));
								return;
							}
						}
					}
					matchingCommands[cc].method.Invoke(matchingCommands[cc].script, parameterObjects.ToArray());
					break;
				}
			}
		}

		/// <summary>
		/// Matching ignores case; a null or empty name never matches.
		/// </summary>
		public static bool ContainsCommand(string commandName)
		{
			if (string.IsNullOrEmpty(commandName))
				return false;

			for (int i = 0; i < commands.Count; i++)
			{
				if (commandName.ToLower() == commands[i].InputName.ToLower())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null for an empty name and an empty list when nothing matches; DoInput treats
		/// both as not found.
		/// </summary>
		public static List<Command> GetCommand(string commandName)
		{
			if (string.IsNullOrEmpty(commandName))
				return null;

			List<Command> command = new List<Command>();

			for (int i = 0; i < commands.Count; i++)
			{
				if (commandName.ToLower() == commands[i].InputName.ToLower())
				{
					command.Add(commands[i]);
				}
			}
			return command;
		}

	}

	/// <summary>
	/// Marks a public method on a component in CChat.commandsContainers as a chat command.
	/// InputName is the word typed after the slash; Params, script and method are filled in by
	/// CChat.Start, not by the constructors.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class Command : Attribute
	{
		public string InputName;
		public string description;
		public List<ParameterInfo> Params = new List<ParameterInfo>();
		public MonoBehaviour script;
		public MethodInfo method;
		public bool hostOnly;

		public Command(string n, string desc, bool hOnly = false)
		{
			InputName = n;
			description = desc;
			hostOnly  = hOnly;
		}

		public Command()
		{
			InputName = string.Empty;
		}

		/// <summary>
		/// Counts parameters without default values; DoInput itself still requires the full
		/// parameter count.
		/// </summary>
		public int compulsoryParamCount
		{
			get
			{
				int amt = 0;
				for (int i = 0; i < Params.Count; i++)
				{
					if (!Params[i].IsOptional)
						amt++;
				}
				return amt;
			}
		}
	}
}
