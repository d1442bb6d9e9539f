/*
 * Empty NetworkBehaviour with no members of its own beyond FishNet's base behaviour.
 */
using FishNet.CodeGenerating;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Prediction;
using FishNet.Serializing;
using FishNet.Broadcast;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class PlayerConnectionDummy : NetworkBehaviour
{
}
