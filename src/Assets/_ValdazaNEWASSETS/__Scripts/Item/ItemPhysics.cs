using FishNet.Managing;
using FishNet.Object;
using UnityEngine;
using static Utilities.PhysicsUtils;

public enum SwingEasing
{
  Constant,
  EaseInOut,
  EaseOut,
}
