/*
 * Chat commands written as public methods, each tagged with a Command attribute giving its chat
 * name, a description and a boolean flag. Two overloads can share a name, as the two help methods
 * do, and CChat.GetCommand returns every match as a list. Commands that change room-wide state
 * check PhotonNetwork.isMasterClient themselves. Every result is reported back to the local chat
 * through CChat.ReceiveServerMessage.
 */
using UnityEngine;
using System.Reflection;
using System.Collections.Generic;

namespace WhatTheBox
{
	public class ChatCommands : MonoBehaviour
	{
		/// <summary>
		/// Lists every command in CChat.commands, skipping hostOnly ones unless this client is
		/// master, and renders each parameter by its CLR type name: a float parameter named amount
		/// prints as &lt;i&gt;&lt;Single&gt;&lt;/i&gt; amount.
		/// </summary>
		[Command("help", "Shows all the commands you can do",false)]
		public void help()
		{
			CChat.ReceiveServerMessage("<b>These are the commands you can call:</b>");
			foreach (Command command in CChat.commands)
			{
				if (command.hostOnly && !PhotonNetwork.isMasterClient)
					continue;
				
				string ParamValues = string.Empty;

				foreach (ParameterInfo pi in command.Params)
				{
					ParamValues = ParamValues + "<i><" + pi.ParameterType.Name + ">" + "</i> " + pi.Name + " ";
				}
				CChat.ReceiveServerMessage(command.InputName + " " + ParamValues);
			}
		}

		/// <summary>
		/// Prints every overload matching the name with its description; an empty match list gives
		/// a red not-found hint instead, and this variant omits the italics around type names.
		/// </summary>
		[Command("help", "Specific detail about a command", false)]
		public void help(string commandName)
		{
			List<Command> command = CChat.GetCommand(commandName);

			if (command.Count == 0)
			{
				CChat.ReceiveServerMessage("Command <b>'" + commandName + "'</b> was not found! Use <b>'/help'</b> for more info", Color.red);
				return;
			}

			for (int i = 0; i < command.Count; i++)
			{
				string ParamValues = string.Empty;
				foreach (ParameterInfo pi in command[i].Params)
				{
					ParamValues = ParamValues + "<" + pi.ParameterType.Name + ">" + pi.Name + " ";
				}
				CChat.ReceiveServerMessage(command[i].InputName + " " + ParamValues + "\n<i>" + command[i].description + "</i>");
			}

		}

		/// <summary>
		/// Master client only; it takes effect only when CPlayerManager.customizeRoom is set, and
		/// then calls EnableCheat on the local player.
		/// </summary>
		[Command("customize", "enable customization if the room supports it.",true)]
		public void customize()
		{
			if (!PhotonNetwork.isMasterClient)
			{
				CChat.ReceiveServerMessage("Only the room owner can turn on customization".Colored(Color.red));
				return;
			}

			if (CPlayerManager.customizeRoom)
			{
				CPlayerManager.myPlayer.EnableCheat();
				CChat.ReceiveServerMessage("Customization on!".Colored(Color.green) + " You can now see variable names to the right of the chat.");
				CChat.ReceiveServerMessage("To change variables use " + ("/set " ).Colored(Color.yellow) + (" variablename ").Colored(Color.cyan) + "newamount".ColorString(Color.green));
			}
			else
			{
				CChat.ReceiveServerMessage("This room doesn't support customization".Colored(Color.red));
			}
		}

		[Command("rotatemap", "change to another map.", true)]
		public void rotatemap()
		{
			if (!PhotonNetwork.isMasterClient)
			{
				CChat.ReceiveServerMessage("Only the room owner can rotate the map".Colored(Color.red));
				return;
			}

			// Recorded before LoadRandomLevel runs, while the active scene is still the current
			// map.
			ReloadManager.lastLevelLoaded = SceneManagerHelper.ActiveSceneName;
			CGameManager.LoadRandomLevel();
		}
			
		[Command("set", "Set a variable if customize is active for the room",true)]
		public void set(string variable, float amount)
		{
			if (!PhotonNetwork.isMasterClient)
			{
				CChat.ReceiveServerMessage("Only the room owner can set variables".Colored(Color.red));
				return;
			}

			if (CPlayerManager.customizeRoom)
			{
				// Normalizes input, so " MaxHealth " matches "maxhealth"; only these eight names
				// are accepted.
				variable = variable.ToLower().Trim();
				if (variable == "maxhealth" || variable == "maxammo" || variable == "playerspeed" || variable == "reloadtime" || variable == "jumpforce" || variable == "gravity" || variable == "shootcooldown" || variable == "bulletspeed")
				{
					// Out-of-range amounts are clamped before the request goes out, so 2500
					// becomes 1000 and -3 becomes 0, and the chat confirms the clamped value.
					amount = Mathf.Clamp(amount, 0, 1000);
					CChat.ReceiveServerMessage("Set " .Colored(Color.cyan) + variable.Colored(Color.yellow) + ": " + amount.ColorString(Color.green));
					CPlayerManager.myPlayer.VariableChangeRequest(variable, amount);
				}
				else
				{
					CChat.ReceiveServerMessage("Could not find variable " + variable, Color.red);
				}

			}
			else
			{
				CChat.ReceiveServerMessage("This room doesn't support customization".Colored(Color.red));
			}
		}

		[Command("sensitivity", "Set the mouse sensitivity",false)]
		public void sensitivity(float amount)
		{
			// Accepts any float with no range check, and saves it under the "Sensitivity" key
			// right away so it persists.
			CameraManager.sensitivity = amount;
			CChat.ReceiveServerMessage("Set " .Colored(Color.cyan) +  "Sensitivity".Colored(Color.yellow) + " to: " + amount.ColorString(Color.green));
			SaveManager.SetFloat("Sensitivity", amount);
			SaveManager.Save();
		}

		[Command("nick", "Set a new nickname", false)]
		public void nick(string newname)
		{
			// Accepts 1 to 16 characters, so a 17-character name is rejected, and saves the name
			// under PlayerNameInputField.playerNamePrefKey.
			if (newname.Length < 17 && newname.Length >= 1)
			{
				PhotonNetwork.playerName = newname;
				CChat.ReceiveServerMessage("Set " .Colored(Color.cyan) +  "Nickname".Colored(Color.yellow) + " to: " + newname.ColorString(Color.green));
				SaveManager.SetString(PlayerNameInputField.playerNamePrefKey, newname);
				SaveManager.Save();
			}
			else
			{
				CChat.ReceiveServerMessage("Nicknames need to have between 1 and 16 characters".Colored(Color.red));
			}

		}

		[Command("toggletimer", "Toggle the timer on/off (Room master only)",false)]
		public void toggletimer()
		{
			// A non-master caller gets no message; the call simply does nothing.
			if (PhotonNetwork.isMasterClient)
			{
				CGameManager.freezeTime = !CGameManager.freezeTime;
			}
		}



		[Command("quit", "Quit back to the main menu", false)]
		public void quit()
		{
			PhotonNetwork.LeaveRoom();
			// Makes the cursor visible again when leaving the room.
			Cursor.visible = true;
		}

		[Command("spectate", "Watch the match", false)]
		public void spectate()
		{
			// Toggles spectating, and both branches reset the player to Unspawned; canvases are
			// hidden while spectating and shown again when leaving it.
			if (!CPlayerManager.myPlayer.Spectating)
			{
				CPlayerManager.myPlayer.Spectating = true;
				CPlayerManager.myPlayer.state = PlayerState.Unspawned;
				CGameManager.showingCanvases = false;
			}
			else
			{
				CPlayerManager.myPlayer.Spectating = false;
				CPlayerManager.myPlayer.state = PlayerState.Unspawned;
				CGameManager.showingCanvases = true;
			}
		}


		[Command("debug", "Show/hide debug info",false)]
		public void debug()
		{
			// Flips the shared debug flag for the local client.
			CPlayerManager.debugStuff = !CPlayerManager.debugStuff;
		}
	}
}
