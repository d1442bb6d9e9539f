/*
 * Encodes the same game types into network messages as the exact counterpart of the readers: every
 * field written here is read back in the same position. InitializeOnce stores one write delegate
 * per type in GenericWriter<T>. The methods are also extension methods on Writer, so callers can
 * use either generic writing or call a writer method on the Writer directly. Each class writer
 * emits true for null and stops, or false followed by its fields, handing nested types to the
 * other writers here. Component types are written as network-behaviour references, enums as their
 * int value, and collections through the library's list, array, set and dictionary writers.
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
  public static class GeneratedWriters___Internal
  {
    /// <summary>
    /// Runs once at runtime load through Unity's attribute. Element types are registered alongside
    /// their collection types so that WriteList&lt;Item&gt; and similar calls can write each
    /// element.
    /// </summary>
    [UnityEngine.RuntimeInitializeOnLoadMethodAttribute]
    private static void InitializeOnce()
    {
      GenericWriter<PlayerCustomizationInfo>.SetWrite(new Action<Writer, PlayerCustomizationInfo>(Write_PlayerCustomizationInfo_FishNet_Serializing_Writer__PlayerCustomizationInfo_));
      GenericWriter<ContainerData>.SetWrite(new Action<Writer, ContainerData>(Write_ContainerData_FishNet_Serializing_Writer__ContainerData_));
      GenericWriter<ItemSlotRestriction>.SetWrite(new Action<Writer, ItemSlotRestriction>(Write_ItemSlotRestriction_FishNet_Serializing_Writer__ItemSlotRestriction_));
      GenericWriter<int[]>.SetWrite(new Action<Writer, int[]>(Write_int_is_FishNet_Serializing_Writer__int__));
      GenericWriter<string[]>.SetWrite(new Action<Writer, string[]>(Write_string_is_FishNet_Serializing_Writer__string__));
      GenericWriter<ItemSlotRestriction[]>.SetWrite(new Action<Writer, ItemSlotRestriction[]>(Write_ItemSlotRestriction_is_FishNet_Serializing_Writer__ItemSlotRestriction__));
      GenericWriter<Item>.SetWrite(new Action<Writer, Item>(Write_Item_FishNet_Serializing_Writer__Item_));
      GenericWriter<List<Item>>.SetWrite(new Action<Writer, List<Item>>(Write_List_1_Item__FishNet_Serializing_Writer__List_1_Item__));
      GenericWriter<ContainerManager.InvAction>.SetWrite(new Action<Writer, ContainerManager.InvAction>(Write_InvAction_FishNet_Serializing_Writer__ContainerManager_InvAction_));
      GenericWriter<FishNet.Component.Transforming.NetworkTransform>.SetWrite(new Action<Writer, FishNet.Component.Transforming.NetworkTransform>(Write_NetworkTransform_FishNet_Serializing_Writer__FishNet_Component_Transforming_NetworkTransform_));
      GenericWriter<SubBehaviour>.SetWrite(new Action<Writer, SubBehaviour>(Write_SubBehaviour_FishNet_Serializing_Writer__SubBehaviour_));
      GenericWriter<SessionInfo.PlayerInfo>.SetWrite(new Action<Writer, SessionInfo.PlayerInfo>(Write_PlayerInfo_FishNet_Serializing_Writer__SessionInfo_PlayerInfo_));
      GenericWriter<int?>.SetWrite(new Action<Writer, int?>(Write_Nullable_1_int__FishNet_Serializing_Writer__Nullable_1_int__));
      GenericWriter<NetTransformProxy>.SetWrite(new Action<Writer, NetTransformProxy>(Write_NetTransformProxy_FishNet_Serializing_Writer__NetTransformProxy_));
      GenericWriter<DragInteractable>.SetWrite(new Action<Writer, DragInteractable>(Write_DragInteractable_FishNet_Serializing_Writer__DragInteractable_));
      GenericWriter<RenderedSubTile.SubIndex>.SetWrite(new Action<Writer, RenderedSubTile.SubIndex>(Write_SubIndex_FishNet_Serializing_Writer__RenderedSubTile_SubIndex_));
      GenericWriter<Holeable>.SetWrite(new Action<Writer, Holeable>(Write_Holeable_FishNet_Serializing_Writer__Holeable_));
      GenericWriter<HoleBehavior>.SetWrite(new Action<Writer, HoleBehavior>(Write_HoleBehavior_FishNet_Serializing_Writer__HoleBehavior_));
      GenericWriter<HashSet<Vector3Int>>.SetWrite(new Action<Writer, HashSet<Vector3Int>>(Write_HashSet_1_Vector3Int__FishNet_Serializing_Writer__HashSet_1_Vector3Int__));
      GenericWriter<Dictionary<Vector3Int, int > >.SetWrite(new Action<Writer, Dictionary<Vector3Int, int > >(Write_Dictionary_2_Vector3Int__int__FishNet_Serializing_Writer__Dictionary_2_Vector3Int__int___));
      GenericWriter<WaterGrid.SegmentData>.SetWrite(new Action<Writer, WaterGrid.SegmentData>(Write_SegmentData_FishNet_Serializing_Writer__WaterGrid_SegmentData_));
      GenericWriter<List<WaterGrid.SegmentData>>.SetWrite(new Action<Writer, List<WaterGrid.SegmentData>>(Write_List_1_SegmentData__FishNet_Serializing_Writer__List_1_SegmentData__));
      GenericWriter<Dictionary<Vector3Int, byte > >.SetWrite(new Action<Writer, Dictionary<Vector3Int, byte > >(Write_Dictionary_2_Vector3Int__byte__FishNet_Serializing_Writer__Dictionary_2_Vector3Int__byte___));
      GenericWriter<SubTiler.TilerPiece>.SetWrite(new Action<Writer, SubTiler.TilerPiece>(Write_TilerPiece_FishNet_Serializing_Writer__SubTiler_TilerPiece_));
      GenericWriter<SubTiler.TilerPiece.TilePieceRotation>.SetWrite(new Action<Writer, SubTiler.TilerPiece.TilePieceRotation>(Write_TilePieceRotation_FishNet_Serializing_Writer__SubTiler_TilerPiece_TilePieceRotation_));
      GenericWriter<List<string>>.SetWrite(new Action<Writer, List<string>>(Write_List_1_string__FishNet_Serializing_Writer__List_1_string__));
      GenericWriter<SubTileData>.SetWrite(new Action<Writer, SubTileData>(Write_SubTileData_FishNet_Serializing_Writer__SubTileData_));
      GenericWriter<List<SubTileData>>.SetWrite(new Action<Writer, List<SubTileData>>(Write_List_1_SubTileData__FishNet_Serializing_Writer__List_1_SubTileData__));
    }

    /// <summary>
    /// Example: null writes only true. A present value writes false, then hairType, hairColor and
    /// the other five type/colour pairs, then skinColor: thirteen fields after the flag.
    /// </summary>
    public static void Write_PlayerCustomizationInfo_FishNet_Serializing_Writer__PlayerCustomizationInfo_(
      this Writer writer,
      PlayerCustomizationInfo value)
    {
      // The leading flag lets the reader return null without reading further, so it must be
      // written before any field.
      if (value == null)
      {
        writer.WriteBoolean(true);
      }
      else
      {
        writer.WriteBoolean(false);
        writer.WriteInt32(value.hairType);
        writer.WriteColor(value.hairColor);
        writer.WriteInt32(value.beardType);
        writer.WriteColor(value.beardColor);
        writer.WriteInt32(value.glassesType);
        writer.WriteColor(value.glassesColor);
        writer.WriteInt32(value.eyeType);
        writer.WriteColor(value.eyeColor);
        writer.WriteInt32(value.shirtType);
        writer.WriteColor(value.shirtColor);
        writer.WriteInt32(value.pantsType);
        writer.WriteColor(value.pantsColor);
        writer.WriteColor(value.skinColor);
      }
    }

    /// <summary>
    /// slotCount goes out as given and is not derived from the restriction array, so the two may
    /// differ on the wire.
    /// </summary>
    public static void Write_ContainerData_FishNet_Serializing_Writer__ContainerData_(
      this Writer writer,
      ContainerData value)
    {
      if (value == null)
      {
        writer.WriteBoolean(true);
      }
      else
      {
        writer.WriteBoolean(false);
        writer.WriteInt32(value.slotCount);
        // Called as a static method rather than with extension syntax; both forms reach the same
        // writer.
        Write_ItemSlotRestriction_is_FishNet_Serializing_Writer__ItemSlotRestriction__(writer, value.slotRestrictions);
      }
    }

    /// <summary>
    /// spriteName is written with WriteString and read back with ReadStringAllocated; then index
    /// and the three arrays follow in the order the reader expects.
    /// </summary>
    public static void Write_ItemSlotRestriction_FishNet_Serializing_Writer__ItemSlotRestriction_(
      this Writer writer,
      ItemSlotRestriction value)
    {
      if (value == null)
      {
        writer.WriteBoolean(true);
      }
      else
      {
        writer.WriteBoolean(false);
        writer.WriteString(value.spriteName);
        writer.WriteInt32(value.index);
        Write_int_is_FishNet_Serializing_Writer__int__(writer, value.allowedTypeIds);
        // allowedTags precedes disallowedTags; the reader relies on position alone to tell the two
        // string arrays apart.
        Write_string_is_FishNet_Serializing_Writer__string__(writer, value.allowedTags);
        Write_string_is_FishNet_Serializing_Writer__string__(writer, value.disallowedTags);
      }
    }

    /// <summary>
    /// Wrappers like this give the array type itself a registered writer in InitializeOnce, not
    /// only its element type.
    /// </summary>
    public static void Write_int_is_FishNet_Serializing_Writer__int__(
      this Writer writer,
      int[] value)
    {
      writer.WriteArray<int>(value);
    }

    public static void Write_string_is_FishNet_Serializing_Writer__string__(
      this Writer writer,
      string[] value)
    {
      writer.WriteArray<string>(value);
    }

    public static void Write_ItemSlotRestriction_is_FishNet_Serializing_Writer__ItemSlotRestriction__(
      this Writer writer,
      ItemSlotRestriction[] value)
    {
      writer.WriteArray<ItemSlotRestriction>(value);
    }

    /// <summary>
    /// Example: an Item with id 5, count 3, durability 0.5 and containerId 2 writes false, 5, 3,
    /// 0.5, 2. durability is the only float and is written with WriteSingle.
    /// </summary>
    public static void Write_Item_FishNet_Serializing_Writer__Item_(
      this Writer writer,
      Item value)
    {
      if (value == null)
      {
        writer.WriteBoolean(true);
      }
      else
      {
        writer.WriteBoolean(false);
        writer.WriteInt32(value.id);
        writer.WriteInt32(value.count);
        writer.WriteSingle(value.durability);
        writer.WriteInt32(value.containerId);
      }
    }

    public static void Write_List_1_Item__FishNet_Serializing_Writer__List_1_Item__(
      this Writer writer,
      List<Item> value)
    {
      writer.WriteList<Item>(value);
    }

    /// <summary>
    /// Writes, in order: the timestamp, the client action id, the source slot and item, the amount,
    /// the destination slot, the drop position and flag, the expected destination item, the
    /// stacking flag, and then ten back-destination ids. All ten ids are always written, since the
    /// reader takes a fixed count.
    /// </summary>
    public static void Write_InvAction_FishNet_Serializing_Writer__ContainerManager_InvAction_(
      this Writer writer,
      ContainerManager.InvAction value)
    {
      if (value == null)
      {
        writer.WriteBoolean(true);
      }
      else
      {
        writer.WriteBoolean(false);
        writer.WriteSingle(value.timePerformed);
        writer.WriteInt32(value.clientActionId);
        writer.WriteInt32(value.sourceContainerId);
        writer.WriteInt32(value.sourceIndex);
        // Nested Items write their own null flag, so a null sourceItem costs one bool and does not
        // shift the fields after it.
        Write_Item_FishNet_Serializing_Writer__Item_(writer, value.sourceItem);
        writer.WriteInt32(value.sourceAmt);
        writer.WriteInt32(value.destContainerId);
        writer.WriteInt32(value.destIndex);
        writer.WriteVector3(value.dropWp);
        writer.WriteBoolean(value.dropIfNoValidDest);
        Write_Item_FishNet_Serializing_Writer__Item_(writer, value.destExpectedItem);
        writer.WriteBoolean(value.neverCombineStacks);
        writer.WriteInt32(value.backDestContainerA);
        writer.WriteInt32(value.backDestContainerB);
        writer.WriteInt32(value.backDestContainerC);
        writer.WriteInt32(value.backDestContainerD);
        writer.WriteInt32(value.backDestContainerE);
        writer.WriteInt32(value.backDestContainerF);
        writer.WriteInt32(value.backDestContainerG);
        writer.WriteInt32(value.backDestContainerH);
        writer.WriteInt32(value.backDestContainerI);
        writer.WriteInt32(value.backDestContainerJ);
      }
    }

    /// <summary>
    /// Only a reference to the behaviour is written, not its state; the upcast to NetworkBehaviour
    /// selects the library's reference writer.
    /// </summary>
    public static void Write_NetworkTransform_FishNet_Serializing_Writer__FishNet_Component_Transforming_NetworkTransform_(
      this Writer writer,
      FishNet.Component.Transforming.NetworkTransform value)
    {
      writer.WriteNetworkBehaviour((NetworkBehaviour) value);
    }

    public static void Write_SubBehaviour_FishNet_Serializing_Writer__SubBehaviour_(
      this Writer writer,
      SubBehaviour value)
    {
      writer.WriteNetworkBehaviour((NetworkBehaviour) value);
    }

    /// <summary>
    /// Writes displayName, the connection reference, the nested customization info with its own
    /// null flag, steamId as a 64-bit unsigned value, then clientId and isHost, in that order.
    /// </summary>
    public static void Write_PlayerInfo_FishNet_Serializing_Writer__SessionInfo_PlayerInfo_(
      this Writer writer,
      SessionInfo.PlayerInfo value)
    {
      if (value == null)
      {
        writer.WriteBoolean(true);
      }
      else
      {
        writer.WriteBoolean(false);
        writer.WriteString(value.displayName);
        writer.WriteNetworkConnection(value.conn);
        Write_PlayerCustomizationInfo_FishNet_Serializing_Writer__PlayerCustomizationInfo_(writer, value.customizationInfo);
        writer.WriteUInt64(value.steamId);
        writer.WriteInt32(value.clientId);
        writer.WriteBoolean(value.isHost);
      }
    }

    /// <summary>
    /// Follows the class writers' convention: a missing value writes true alone, and 7 writes false
    /// followed by 7.
    /// </summary>
    public static void Write_Nullable_1_int__FishNet_Serializing_Writer__Nullable_1_int__(
      this Writer writer,
      int? value)
    {
      if (!value.HasValue)
      {
        writer.WriteBoolean(true);
      }
      else
      {
        writer.WriteBoolean(false);
        writer.WriteInt32(value.Value);
      }
    }

    public static void Write_NetTransformProxy_FishNet_Serializing_Writer__NetTransformProxy_(
      this Writer writer,
      NetTransformProxy value)
    {
      writer.WriteNetworkBehaviour((NetworkBehaviour) value);
    }

    public static void Write_DragInteractable_FishNet_Serializing_Writer__DragInteractable_(
      this Writer writer,
      DragInteractable value)
    {
      writer.WriteNetworkBehaviour((NetworkBehaviour) value);
    }

    /// <summary>
    /// i, j and k go out as three ints; a null index is a single true flag, not three zeros.
    /// </summary>
    public static void Write_SubIndex_FishNet_Serializing_Writer__RenderedSubTile_SubIndex_(
      this Writer writer,
      RenderedSubTile.SubIndex value)
    {
      if (value == null)
      {
        writer.WriteBoolean(true);
      }
      else
      {
        writer.WriteBoolean(false);
        writer.WriteInt32(value.i);
        writer.WriteInt32(value.j);
        writer.WriteInt32(value.k);
      }
    }

    public static void Write_Holeable_FishNet_Serializing_Writer__Holeable_(
      this Writer writer,
      Holeable value)
    {
      writer.WriteNetworkBehaviour((NetworkBehaviour) value);
    }

    public static void Write_HoleBehavior_FishNet_Serializing_Writer__HoleBehavior_(
      this Writer writer,
      HoleBehavior value)
    {
      writer.WriteNetworkBehaviour((NetworkBehaviour) value);
    }

    /// <summary>
    /// Set and dictionary contents are written by the library's own writers for Vector3Int, int and
    /// byte; only the container types need entries here.
    /// </summary>
    public static void Write_HashSet_1_Vector3Int__FishNet_Serializing_Writer__HashSet_1_Vector3Int__(
      this Writer writer,
      HashSet<Vector3Int> value)
    {
      writer.WriteHashSet<Vector3Int>(value);
    }

    public static void Write_Dictionary_2_Vector3Int__int__FishNet_Serializing_Writer__Dictionary_2_Vector3Int__int___(
      this Writer writer,
      Dictionary<Vector3Int, int > value)
    {
      writer.WriteDictionary<Vector3Int, int >(value);
    }

    /// <summary>
    /// The four ints and the waterDirty flag are written in the order the SegmentData reader
    /// consumes them.
    /// </summary>
    public static void Write_SegmentData_FishNet_Serializing_Writer__WaterGrid_SegmentData_(
      this Writer writer,
      WaterGrid.SegmentData value)
    {
      if (value == null)
      {
        writer.WriteBoolean(true);
      }
      else
      {
        writer.WriteBoolean(false);
        writer.WriteInt32(value.id);
        writer.WriteInt32(value.y);
        writer.WriteInt32(value.volume);
        writer.WriteInt32(value.water);
        writer.WriteBoolean(value.waterDirty);
      }
    }

    public static void Write_List_1_SegmentData__FishNet_Serializing_Writer__List_1_SegmentData__(
      this Writer writer,
      List<WaterGrid.SegmentData> value)
    {
      writer.WriteList<WaterGrid.SegmentData>(value);
    }

    public static void Write_Dictionary_2_Vector3Int__byte__FishNet_Serializing_Writer__Dictionary_2_Vector3Int__byte___(
      this Writer writer,
      Dictionary<Vector3Int, byte > value)
    {
      writer.WriteDictionary<Vector3Int, byte >(value);
    }

    /// <summary>
    /// Writes id, pos, the rotation as an int, the editorGroups and overrideData lists, then
    /// gridSize and gridId. Any change here needs the same change in the TilerPiece reader.
    /// </summary>
    public static void Write_TilerPiece_FishNet_Serializing_Writer__SubTiler_TilerPiece_(
      this Writer writer,
      SubTiler.TilerPiece value)
    {
      if (value == null)
      {
        writer.WriteBoolean(true);
      }
      else
      {
        writer.WriteBoolean(false);
        writer.WriteInt32(value.id);
        writer.WriteVector3Int(value.pos);
        Write_TilePieceRotation_FishNet_Serializing_Writer__SubTiler_TilerPiece_TilePieceRotation_(writer, value.rot);
        Write_List_1_string__FishNet_Serializing_Writer__List_1_string__(writer, value.editorGroups);
        Write_List_1_SubTileData__FishNet_Serializing_Writer__List_1_SubTileData__(writer, value.overrideData);
        writer.WriteVector3Int(value.gridSize);
        writer.WriteInt32(value.gridId);
      }
    }

    public static void Write_TilePieceRotation_FishNet_Serializing_Writer__SubTiler_TilerPiece_TilePieceRotation_(
      this Writer writer,
      SubTiler.TilerPiece.TilePieceRotation value)
    {
      // The enum goes out as its underlying int, so the numeric values of its members, not their
      // names, are what travel.
      writer.WriteInt32((int) value);
    }

    public static void Write_List_1_string__FishNet_Serializing_Writer__List_1_string__(
      this Writer writer,
      List<string> value)
    {
      writer.WriteList<string>(value);
    }

    /// <summary>
    /// Only the null flag is written and no SubTileData field goes out, so the receiver gets a
    /// default-constructed instance for every non-null value.
    /// </summary>
    public static void Write_SubTileData_FishNet_Serializing_Writer__SubTileData_(
      this Writer writer,
      SubTileData value)
    {
      if (value == null)
        writer.WriteBoolean(true);
      else
        writer.WriteBoolean(false);
    }

    /// <summary>
    /// Each list entry goes through the SubTileData writer above, costing one flag per element.
    /// </summary>
    public static void Write_List_1_SubTileData__FishNet_Serializing_Writer__List_1_SubTileData__(
      this Writer writer,
      List<SubTileData> value)
    {
      writer.WriteList<SubTileData>(value);
    }
  }
}
