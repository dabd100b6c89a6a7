using UnityEngine;

namespace WhatTheBox
{
    /// <summary>
    /// Manages the cheat detected mechanism in the game.
    /// </summary>
    public class AntiCheatManager: MonoBehaviour
    {
        /// <summary>
        /// Event that gets called when a hacker based error is detected. this will show the cheating user 
        /// the appropriate message and kick him from the match.
        /// </summary>
        /// <param name="cheatType">Cheat type.
        /// CheatType = 1: Team cheat.
        /// CheatType = 2: Illegal room cheat.
        /// CheatType = 3: Host migration cheat.
        /// CheatType = 4: Player position update
        /// </param>
        public void DidCheat(int cheatType = 0)
        {
            // The code is forwarded unchanged; the default 0 is none of the documented values 1 to
            // 4.
            ResourcesManager.get.CheaterDetected(cheatType);
        }

    }
}
