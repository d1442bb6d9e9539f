/*
 * Decodes network payloads back into the game's container, item, player, hole, water-grid and
 * tiling types, matching the writers field for field. At load, InitializeOnce stores one read
 * delegate per type in GenericReader<T>, so FishNet can decode these types wherever they appear,
 * including as elements of lists, arrays, sets and dictionaries. Class readers first consume a
 * bool that is true for a null value, then read fields in a fixed order and call each other for
 * nested types. Component types are read as network-behaviour references instead of by value. Any
 * change to field order here must be made identically on the writing side, or every later field in
 * the message is misread.
 */
using GameKit.Dependencies.Utilities;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using FishNet;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing;
using FishNet.Serializing.Helping;
using FishNet.Transporting;
using FishNet.Utility;
using FishNet.Utility.Extension;
using UnityEngine;

namespace FishNet.Serializing.Generated
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public static class GeneratedReaders___Internal
  {
    /// <summary>
    /// Unity calls this once at runtime load. Element types are registered alongside the
    /// collections built from them, so that calls such as ReadList&lt;Item&gt; find a reader for
    /// Item.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethodAttribute]
    private static void InitializeOnce()
    {
      GenericReader<PlayerCustomizationInfo>.SetRead(new Func<Reader, PlayerCustomizationInfo>(Reader_PlayerCustomizationInfo_FishNet_Serializing_Reader__PlayerCustomizationInfo_));
      GenericReader<ContainerData>.SetRead(new Func<Reader, ContainerData>(Reader_ContainerData_FishNet_Serializing_Reader__ContainerData_));
      GenericReader<ItemSlotRestriction>.SetRead(new Func<Reader, ItemSlotRestriction>(Reader_ItemSlotRestriction_FishNet_Serializing_Reader__ItemSlotRestriction_));
      GenericReader<int[]>.SetRead(new Func<Reader, int[]>(Reader_int_is_FishNet_Serializing_Reader__int__));
      GenericReader<string[]>.SetRead(new Func<Reader, string[]>(Reader_string_is_FishNet_Serializing_Reader__string__));
      GenericReader<ItemSlotRestriction[]>.SetRead(new Func<Reader, ItemSlotRestriction[]>(Reader_ItemSlotRestriction_is_FishNet_Serializing_Reader__ItemSlotRestriction__));
      GenericReader<Item>.SetRead(new Func<Reader, Item>(Reader_Item_FishNet_Serializing_Reader__Item_));
      GenericReader<List<Item>>.SetRead(new Func<Reader, List<Item>>(Reader_List_1_Item__FishNet_Serializing_Reader__List_1_Item__));
      GenericReader<ContainerManager.InvAction>.SetRead(new Func<Reader, ContainerManager.InvAction>(Reader_InvAction_FishNet_Serializing_Reader__ContainerManager_InvAction_));
      GenericReader<FishNet.Component.Transforming.NetworkTransform>.SetRead(new Func<Reader, FishNet.Component.Transforming.NetworkTransform>(Reader_NetworkTransform_FishNet_Serializing_Reader__FishNet_Component_Transforming_NetworkTransform_));
      GenericReader<SubBehaviour>.SetRead(new Func<Reader, SubBehaviour>(Reader_SubBehaviour_FishNet_Serializing_Reader__SubBehaviour_));
      GenericReader<SessionInfo.PlayerInfo>.SetRead(new Func<Reader, SessionInfo.PlayerInfo>(Reader_PlayerInfo_FishNet_Serializing_Reader__SessionInfo_PlayerInfo_));
      GenericReader<int?>.SetRead(new Func<Reader, int?>(Reader_Nullable_1_int__FishNet_Serializing_Reader__Nullable_1_int__));
      GenericReader<NetTransformProxy>.SetRead(new Func<Reader, NetTransformProxy>(Reader_NetTransformProxy_FishNet_Serializing_Reader__NetTransformProxy_));
      GenericReader<DragInteractable>.SetRead(new Func<Reader, DragInteractable>(Reader_DragInteractable_FishNet_Serializing_Reader__DragInteractable_));
      GenericReader<RenderedSubTile.SubIndex>.SetRead(new Func<Reader, RenderedSubTile.SubIndex>(Reader_SubIndex_FishNet_Serializing_Reader__RenderedSubTile_SubIndex_));
      GenericReader<Holeable>.SetRead(new Func<Reader, Holeable>(Reader_Holeable_FishNet_Serializing_Reader__Holeable_));
      GenericReader<HoleBehavior>.SetRead(new Func<Reader, HoleBehavior>(Reader_HoleBehavior_FishNet_Serializing_Reader__HoleBehavior_));
      GenericReader<HashSet<Vector3Int>>.SetRead(new Func<Reader, HashSet<Vector3Int>>(Reader_HashSet_1_Vector3Int__FishNet_Serializing_Reader__HashSet_1_Vector3Int__));
      GenericReader<Dictionary<Vector3Int, int > >.SetRead(new Func<Reader, Dictionary<Vector3Int, int > >(Reader_Dictionary_2_Vector3Int__int__FishNet_Serializing_Reader__Dictionary_2_Vector3Int__int___));
      GenericReader<WaterGrid.SegmentData>.SetRead(new Func<Reader, WaterGrid.SegmentData>(Reader_SegmentData_FishNet_Serializing_Reader__WaterGrid_SegmentData_));
      GenericReader<List<WaterGrid.SegmentData>>.SetRead(new Func<Reader, List<WaterGrid.SegmentData>>(Reader_List_1_SegmentData__FishNet_Serializing_Reader__List_1_SegmentData__));
      GenericReader<Dictionary<Vector3Int, byte > >.SetRead(new Func<Reader, Dictionary<Vector3Int, byte > >(Reader_Dictionary_2_Vector3Int__byte__FishNet_Serializing_Reader__Dictionary_2_Vector3Int__byte___));
      GenericReader<SubTiler.TilerPiece>.SetRead(new Func<Reader, SubTiler.TilerPiece>(Reader_TilerPiece_FishNet_Serializing_Reader__SubTiler_TilerPiece_));
      GenericReader<SubTiler.TilerPiece.TilePieceRotation>.SetRead(new Func<Reader, SubTiler.TilerPiece.TilePieceRotation>(Reader_TilePieceRotation_FishNet_Serializing_Reader__SubTiler_TilerPiece_TilePieceRotation_));
      GenericReader<List<string>>.SetRead(new Func<Reader, List<string>>(Reader_List_1_string__FishNet_Serializing_Reader__List_1_string__));
      GenericReader<SubTileData>.SetRead(new Func<Reader, SubTileData>(Reader_SubTileData_FishNet_Serializing_Reader__SubTileData_));
      GenericReader<List<SubTileData>>.SetRead(new Func<Reader, List<SubTileData>>(Reader_List_1_SubTileData__FishNet_Serializing_Reader__List_1_SubTileData__));
    }

    /// <summary>
    /// Reads the null flag, then six int/Color pairs in hair, beard, glasses, eye, shirt, pants
    /// order, and finally a lone skin Color. A true flag returns null without consuming anything
    /// more.
    /// </summary>
    public static PlayerCustomizationInfo Reader_PlayerCustomizationInfo_FishNet_Serializing_Reader__PlayerCustomizationInfo_(
      Reader reader)
    {
      PlayerCustomizationInfo playerCustomizationInfo;
      if (reader.ReadBoolean())
        return (PlayerCustomizationInfo) null;
      playerCustomizationInfo = new PlayerCustomizationInfo();
      playerCustomizationInfo.hairType = reader.ReadInt32();
      playerCustomizationInfo.hairColor = reader.ReadColor();
      playerCustomizationInfo.beardType = reader.ReadInt32();
      playerCustomizationInfo.beardColor = reader.ReadColor();
      playerCustomizationInfo.glassesType = reader.ReadInt32();
      playerCustomizationInfo.glassesColor = reader.ReadColor();
      playerCustomizationInfo.eyeType = reader.ReadInt32();
      playerCustomizationInfo.eyeColor = reader.ReadColor();
      playerCustomizationInfo.shirtType = reader.ReadInt32();
      playerCustomizationInfo.shirtColor = reader.ReadColor();
      playerCustomizationInfo.pantsType = reader.ReadInt32();
      playerCustomizationInfo.pantsColor = reader.ReadColor();
      playerCustomizationInfo.skinColor = reader.ReadColor();
      return playerCustomizationInfo;
    }

    /// <summary>
    /// slotCount and the restriction array are read independently, so the array's length need not
    /// equal slotCount; nothing here compares them.
    /// </summary>
    public static ContainerData Reader_ContainerData_FishNet_Serializing_Reader__ContainerData_(
      Reader reader)
    {
      ContainerData containerData;
      if (reader.ReadBoolean())
        return (ContainerData) null;
      containerData = new ContainerData();
      containerData.slotCount = reader.ReadInt32();
      // The array reader reads each element as an ItemSlotRestriction through the registered
      // reader, so each element brings its own null flag.
      containerData.slotRestrictions = Reader_ItemSlotRestriction_is_FishNet_Serializing_Reader__ItemSlotRestriction__(reader);
      return containerData;
    }

    public static ItemSlotRestriction Reader_ItemSlotRestriction_FishNet_Serializing_Reader__ItemSlotRestriction_(
      Reader reader)
    {
      ItemSlotRestriction slotRestriction;
      if (reader.ReadBoolean())
        return (ItemSlotRestriction) null;
      slotRestriction = new ItemSlotRestriction();
      // The string and then the index come before the three arrays; this order matches the writer
      // and must stay in step with it.
      slotRestriction.spriteName = reader.ReadStringAllocated();
      slotRestriction.index = reader.ReadInt32();
      slotRestriction.allowedTypeIds = Reader_int_is_FishNet_Serializing_Reader__int__(reader);
      // allowedTags and disallowedTags share the same string-array reader, so only their position
      // in the stream tells them apart; swapping these two lines would silently swap the lists.
      slotRestriction.allowedTags = Reader_string_is_FishNet_Serializing_Reader__string__(reader);
      slotRestriction.disallowedTags = Reader_string_is_FishNet_Serializing_Reader__string__(reader);
      return slotRestriction;
    }

    /// <summary>
    /// Each call allocates a new array; nothing is reused between reads.
    /// </summary>
    public static int[] Reader_int_is_FishNet_Serializing_Reader__int__(Reader reader)
    {
      return reader.ReadArrayAllocated<int>();
    }

    public static string[] Reader_string_is_FishNet_Serializing_Reader__string__(
      Reader reader)
    {
      return reader.ReadArrayAllocated<string>();
    }

    public static ItemSlotRestriction[] Reader_ItemSlotRestriction_is_FishNet_Serializing_Reader__ItemSlotRestriction__(
      Reader reader)
    {
      return reader.ReadArrayAllocated<ItemSlotRestriction>();
    }

    /// <summary>
    /// Example: the stream false, 5, 3, 0.5, 2 yields an Item with id 5, count 3, durability 0.5
    /// and containerId 2, while a leading true yields null and leaves the other four values unread.
    /// </summary>
    public static Item Reader_Item_FishNet_Serializing_Reader__Item_(Reader reader)
    {
      Item item;
      if (reader.ReadBoolean())
        return (Item) null;
      item = new Item();
      item.id = reader.ReadInt32();
      item.count = reader.ReadInt32();
      item.durability = reader.ReadSingle();
      item.containerId = reader.ReadInt32();
      return item;
    }

    public static List<Item> Reader_List_1_Item__FishNet_Serializing_Reader__List_1_Item__(
      Reader reader)
    {
      // Elements are decoded through the Item reader registered above, so each list entry may
      // itself be null.
      return reader.ReadList<Item>();
    }

    /// <summary>
    /// Reads the longest record here: scalar fields interleaved with two nested Items, a drop
    /// position, two flags and ten back-destination container ids, A through J in that order.
    /// </summary>
    public static ContainerManager.InvAction Reader_InvAction_FishNet_Serializing_Reader__ContainerManager_InvAction_(
      Reader reader)
    {
      ContainerManager.InvAction invAction;
      if (reader.ReadBoolean())
        return (ContainerManager.InvAction) null;
      invAction = new ContainerManager.InvAction();
      invAction.timePerformed = reader.ReadSingle();
      invAction.clientActionId = reader.ReadInt32();
      invAction.sourceContainerId = reader.ReadInt32();
      invAction.sourceIndex = reader.ReadInt32();
      // sourceItem and destExpectedItem each carry their own null flag, so either may arrive as
      // null even when the action itself is non-null.
      invAction.sourceItem = Reader_Item_FishNet_Serializing_Reader__Item_(reader);
      invAction.sourceAmt = reader.ReadInt32();
      invAction.destContainerId = reader.ReadInt32();
      invAction.destIndex = reader.ReadInt32();
      invAction.dropWp = reader.ReadVector3();
      invAction.dropIfNoValidDest = reader.ReadBoolean();
      invAction.destExpectedItem = Reader_Item_FishNet_Serializing_Reader__Item_(reader);
      invAction.neverCombineStacks = reader.ReadBoolean();
      // The ten back-destination ids are plain ints with no count prefix; all ten are read
      // whenever the action is not null.
      invAction.backDestContainerA = reader.ReadInt32();
      invAction.backDestContainerB = reader.ReadInt32();
      invAction.backDestContainerC = reader.ReadInt32();
      invAction.backDestContainerD = reader.ReadInt32();
      invAction.backDestContainerE = reader.ReadInt32();
      invAction.backDestContainerF = reader.ReadInt32();
      invAction.backDestContainerG = reader.ReadInt32();
      invAction.backDestContainerH = reader.ReadInt32();
      invAction.backDestContainerI = reader.ReadInt32();
      invAction.backDestContainerJ = reader.ReadInt32();
      return invAction;
    }

    /// <summary>
    /// Component types are not sent by value. The stream holds a reference that
    /// ReadNetworkBehaviour resolves to a NetworkBehaviour, and the cast narrows it to the expected
    /// type. A null reference passes through the cast as null, but a behaviour of another type
    /// makes the explicit cast throw InvalidCastException.
    /// </summary>
    public static FishNet.Component.Transforming.NetworkTransform Reader_NetworkTransform_FishNet_Serializing_Reader__FishNet_Component_Transforming_NetworkTransform_(
      Reader reader)
    {
      return (FishNet.Component.Transforming.NetworkTransform) reader.ReadNetworkBehaviour();
    }

    public static SubBehaviour Reader_SubBehaviour_FishNet_Serializing_Reader__SubBehaviour_(
      Reader reader)
    {
      // Same reference-based reading as the NetworkTransform reader, narrowed to SubBehaviour.
      return (SubBehaviour) reader.ReadNetworkBehaviour();
    }

    /// <summary>
    /// The connection is read as a network-connection reference rather than by fields. The nested
    /// customization info brings its own null flag, so a non-null PlayerInfo can still hold a null
    /// customizationInfo.
    /// </summary>
    public static SessionInfo.PlayerInfo Reader_PlayerInfo_FishNet_Serializing_Reader__SessionInfo_PlayerInfo_(
      Reader reader)
    {
      SessionInfo.PlayerInfo playerInfo;
      if (reader.ReadBoolean())
        return (SessionInfo.PlayerInfo) null;
      playerInfo = new SessionInfo.PlayerInfo();
      playerInfo.displayName = reader.ReadStringAllocated();
      playerInfo.conn = reader.ReadNetworkConnection();
      playerInfo.customizationInfo = Reader_PlayerCustomizationInfo_FishNet_Serializing_Reader__PlayerCustomizationInfo_(reader);
      // steamId is read as a 64-bit unsigned value, so it keeps its full range; clientId and
      // isHost follow it.
      playerInfo.steamId = reader.ReadUInt64();
      playerInfo.clientId = reader.ReadInt32();
      playerInfo.isHost = reader.ReadBoolean();
      return playerInfo;
    }

    /// <summary>
    /// Uses the same flag convention as the class readers: true means no value. Example: true
    /// yields null with nothing else read; false followed by 7 yields 7.
    /// </summary>
    public static int? Reader_Nullable_1_int__FishNet_Serializing_Reader__Nullable_1_int__(
      Reader reader)
    {
      if (reader.ReadBoolean())
        return new int?();
      return new int?(reader.ReadInt32());
    }

    public static NetTransformProxy Reader_NetTransformProxy_FishNet_Serializing_Reader__NetTransformProxy_(
      Reader reader)
    {
      return (NetTransformProxy) reader.ReadNetworkBehaviour();
    }

    public static DragInteractable Reader_DragInteractable_FishNet_Serializing_Reader__DragInteractable_(
      Reader reader)
    {
      return (DragInteractable) reader.ReadNetworkBehaviour();
    }

    /// <summary>
    /// i, j and k are read in that order as three ints; a true flag returns null instead of a zero
    /// index.
    /// </summary>
    public static RenderedSubTile.SubIndex Reader_SubIndex_FishNet_Serializing_Reader__RenderedSubTile_SubIndex_(
      Reader reader)
    {
      RenderedSubTile.SubIndex subIndex;
      if (reader.ReadBoolean())
        return (RenderedSubTile.SubIndex) null;
      subIndex = new RenderedSubTile.SubIndex();
      subIndex.i = reader.ReadInt32();
      subIndex.j = reader.ReadInt32();
      subIndex.k = reader.ReadInt32();
      return subIndex;
    }

    public static Holeable Reader_Holeable_FishNet_Serializing_Reader__Holeable_(
      Reader reader)
    {
      // Read as a behaviour reference like the other component types, so the Holeable's state is
      // not part of the message.
      return (Holeable) reader.ReadNetworkBehaviour();
    }

    public static HoleBehavior Reader_HoleBehavior_FishNet_Serializing_Reader__HoleBehavior_(
      Reader reader)
    {
      return (HoleBehavior) reader.ReadNetworkBehaviour();
    }

    /// <summary>
    /// Only the set type is registered here; its Vector3Int elements, like the dictionaries'
    /// Vector3Int keys with int or byte values, are read by the library's own readers.
    /// </summary>
    public static HashSet<Vector3Int> Reader_HashSet_1_Vector3Int__FishNet_Serializing_Reader__HashSet_1_Vector3Int__(
      Reader reader)
    {
      return reader.ReadHashSet<Vector3Int>();
    }

    public static Dictionary<Vector3Int, int > Reader_Dictionary_2_Vector3Int__int__FishNet_Serializing_Reader__Dictionary_2_Vector3Int__int___(
      Reader reader)
    {
      return reader.ReadDictionary<Vector3Int, int >();
    }

    /// <summary>
    /// id, y, volume and water are four ints read in that order, followed by the waterDirty flag.
    /// Reordering any of them on either side would mix the values up without an error.
    /// </summary>
    public static WaterGrid.SegmentData Reader_SegmentData_FishNet_Serializing_Reader__WaterGrid_SegmentData_(
      Reader reader)
    {
      WaterGrid.SegmentData segmentData;
      if (reader.ReadBoolean())
        return (WaterGrid.SegmentData) null;
      segmentData = new WaterGrid.SegmentData();
      segmentData.id = reader.ReadInt32();
      segmentData.y = reader.ReadInt32();
      segmentData.volume = reader.ReadInt32();
      segmentData.water = reader.ReadInt32();
      segmentData.waterDirty = reader.ReadBoolean();
      return segmentData;
    }

    public static List<WaterGrid.SegmentData> Reader_List_1_SegmentData__FishNet_Serializing_Reader__List_1_SegmentData__(
      Reader reader)
    {
      return reader.ReadList<WaterGrid.SegmentData>();
    }

    public static Dictionary<Vector3Int, byte > Reader_Dictionary_2_Vector3Int__byte__FishNet_Serializing_Reader__Dictionary_2_Vector3Int__byte___(
      Reader reader)
    {
      return reader.ReadDictionary<Vector3Int, byte >();
    }

    /// <summary>
    /// Reads id and position, the rotation as an int, and two nested lists, then finally gridSize
    /// and gridId. The lists are decoded element by element through the string and SubTileData
    /// readers.
    /// </summary>
    public static SubTiler.TilerPiece Reader_TilerPiece_FishNet_Serializing_Reader__SubTiler_TilerPiece_(
      Reader reader)
    {
      SubTiler.TilerPiece tilerPiece;
      if (reader.ReadBoolean())
        return (SubTiler.TilerPiece) null;
      tilerPiece = new SubTiler.TilerPiece();
      tilerPiece.id = reader.ReadInt32();
      tilerPiece.pos = reader.ReadVector3Int();
      tilerPiece.rot = Reader_TilePieceRotation_FishNet_Serializing_Reader__SubTiler_TilerPiece_TilePieceRotation_(reader);
      tilerPiece.editorGroups = Reader_List_1_string__FishNet_Serializing_Reader__List_1_string__(reader);
      // overrideData elements carry nothing beyond their null flag, so every non-null entry
      // arrives as a freshly constructed SubTileData.
      tilerPiece.overrideData = Reader_List_1_SubTileData__FishNet_Serializing_Reader__List_1_SubTileData__(reader);
      tilerPiece.gridSize = reader.ReadVector3Int();
      tilerPiece.gridId = reader.ReadInt32();
      return tilerPiece;
    }

    public static SubTiler.TilerPiece.TilePieceRotation Reader_TilePieceRotation_FishNet_Serializing_Reader__SubTiler_TilerPiece_TilePieceRotation_(
      Reader reader)
    {
      // The int is cast straight to the enum without a range check, so a value with no named
      // member still becomes a TilePieceRotation holding that number.
      return (SubTiler.TilerPiece.TilePieceRotation) reader.ReadInt32();
    }

    public static List<string> Reader_List_1_string__FishNet_Serializing_Reader__List_1_string__(
      Reader reader)
    {
      return reader.ReadList<string>();
    }

    /// <summary>
    /// Only the null flag is read. A false flag returns a new SubTileData holding whatever its
    /// constructor sets, and no field values are taken from the stream.
    /// </summary>
    public static SubTileData Reader_SubTileData_FishNet_Serializing_Reader__SubTileData_(
      Reader reader)
    {
      SubTileData subTileData;
      if (reader.ReadBoolean())
        return (SubTileData) null;
      subTileData = new SubTileData();
      return subTileData;
    }

    public static List<SubTileData> Reader_List_1_SubTileData__FishNet_Serializing_Reader__List_1_SubTileData__(
      Reader reader)
    {
      return reader.ReadList<SubTileData>();
    }
  }
}
