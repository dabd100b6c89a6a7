/*
 * A serializable UnityEvent whose listeners receive a CPlayerManager argument.
 */
using System;
using UnityEngine.Events;
using WhatTheBox;

[Serializable]
public class PlayerManagerEvent : UnityEvent<CPlayerManager> { }
