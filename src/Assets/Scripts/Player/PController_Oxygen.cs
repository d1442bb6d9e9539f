using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class PController_Oxygen : PController
{
  public float timeBetweenDamageTicks = 2;

  P_PlayerInvController inv;
  Health health;
  float drowningStartTime;

  void OnEnable()
  {
    inv = GetComponent<P_PlayerInvController>();
    health = GetComponent<Health>();
  }

  /// <summary>
  /// Oxygen and drowning damage are handled only on the server.
  /// </summary>
  public override bool ShouldRun() => IsServerStarted;

  public override void FixedPerform()
  {
    // Breathable air at the head needs no equipment
    if (SubBehaviour.AnyAirAt(mgr.headTransform.position))
    {
      // drowningStartTime 0 means not drowning, and any breathable air resets it.
      drowningStartTime = 0;
      return;
    }

    // Check head equipment first, then fall back to suit air supply.
    if (
      TryGetOxygenFromSlot(ItemDefinition.TAG_EQUIP_HEAD) ||
      TryGetOxygenFromSlot(ItemDefinition.TAG_EQUIP_SUIT)
    )
    {
      drowningStartTime = 0;
      return;
    }

    if (drowningStartTime == 0)
    {
      // The first airless tick only records the time. Damage of 1 comes after
      // timeBetweenDamageTicks (2 s by default) and repeats at that interval.
      drowningStartTime = Time.time;
      return;
    }

    // Damage ticks are handled on the server
    if (Time.time - drowningStartTime >= timeBetweenDamageTicks)
    {
      drowningStartTime = Time.time;
      health.TakeHit(1);
    }
  }

  /// <summary>
  /// Attempts to consume oxygen from the equipment slot containing an item with the required tag.
  /// Returns true if the slot had usable air, false if the slot is empty or depleted.
  /// </summary>
  public bool TryGetOxygenFromSlot(string requiredTag)
  {
    int slotIx = inv.EquipSlotIx(requiredTag);
    // The slot's first item, or null when the slot or its container is empty.
    Item equipment = inv.equipment[slotIx]?.container?[0];

    bool hasDurability = (equipment?.durability ?? 0) > 0;

    if (!hasDurability)
    {
      return false;
    }

    // 1 minute of air
    // note: there is an assumption the container holds a single item (otherwise we'd have to limit to the slot manually)
    equipment.durability = Mathf.Clamp01(equipment.durability - Time.fixedDeltaTime / 60);

    // At a durability of 1 an item lasts 60 s; a 0.02 s fixed step removes 1/3000 per tick.
    ContainerManager.SERVER_MarkDirty(inv.equipment[slotIx].containerId, 0);

    return true;
  }
}
