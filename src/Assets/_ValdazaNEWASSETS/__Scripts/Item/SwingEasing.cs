/*
 * Defines three named easing modes for a swing: Constant, EaseInOut and EaseOut.
 */
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;

public enum SwingEasing
{
  Constant,
  EaseInOut,
  EaseOut,
}
