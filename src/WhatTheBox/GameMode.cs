using System;

namespace WhatTheBox
{
	/// <summary>
	/// The match modes. A map's mode holds every mode it can be played in, so the values are flags;
	/// the room property "gamemode" holds one of them as an int.
	/// </summary>
	[Flags]
	public enum GameMode
	{
		Deathmatch = 1,
		OneShot = 2,
		SuperBox = 4,
		KingOfTheBoxes = 8,
		TeamDeathMatch = 16,
		CaptureTheFlag = 32
	}

	/// <summary>
	/// The team numbers a player's Team holds, and the modes under the names the lobby shows.
	/// </summary>
	public static class CGameMode
	{
		public enum Teams : byte
		{
			NONE = 0,
			BLUE = 1,
			RED = 2
		}

		public enum Modes
		{
			Deathmatch = GameMode.Deathmatch,
			OneBullet = GameMode.OneShot,
			Juggerbox = GameMode.SuperBox,
			KOTB = GameMode.KingOfTheBoxes,
			TeamDeathmatch = GameMode.TeamDeathMatch,
			CaptureTheTape = GameMode.CaptureTheFlag
		}
	}

	/// <summary>
	/// A player's life: not yet spawned, playing, or dead and waiting to respawn. Sent with the
	/// player's other state through the photon stream.
	/// </summary>
	public enum PlayerState : byte
	{
		Unspawned,
		Live,
		Dead
	}

	/// <summary>
	/// The kind of costume a player wears; only the plain box exists.
	/// </summary>
	public enum CostumeType
	{
		Box
	}
}
