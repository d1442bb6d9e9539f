/*
 * Interface that exposes one read-only ItemContainer, so any implementing type can hand out its
 * container.
 */
using FishNet.Connection;
using FishNet.CodeGenerating;
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;
using UnityEngine.SceneManagement;
public interface Container_Provider
{
  public ItemContainer container { get; }
}
