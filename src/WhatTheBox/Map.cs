/*
 * Serializable entry linking a UI Toggle to a GameMode, custom flag and Level.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace WhatTheBox
{
    [Serializable]
    public class Map
    {
        public Toggle toggle;
        [EnumFlags]
        public GameMode mode;
        public bool custom;
        public Level mLevel;
    }
}
