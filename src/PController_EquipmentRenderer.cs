/*
 * Mirrors the equipment slots onto the character. For each slot it spawns the item's equipped
 * prefab under this object and shows the clothing renderer the item names. renderedIds and
 * wornObjects are parallel per-slot lists holding the last rendered item id (0 for empty) and its
 * spawned object, so Perform rebuilds only the slots whose id changed. charRenderers are switched
 * on exactly when their name is in namesToShow. LatePerform runs each spawned item's
 * afterBodyUpdate callback.
 */
using UnityEngine;
using System.Collections.Generic;

public class PController_EquipmentRenderer : PController
{
    public List<GameObject> charRenderers = new List<GameObject>();
    public GameObject character;

    private P_PlayerInvController playerInv;
    private List<int> renderedIds = new List<int>();
    private HashSet<string> namesToShow = new HashSet<string>();
    private List<GameObject> wornObjects = new List<GameObject>();

    private void OnEnable()
    {
        playerInv = GetComponent<P_PlayerInvController>();

        List<Renderer> rendererList = new List<Renderer>();
        character.GetComponentsInChildren(true, rendererList);

        charRenderers.Clear();
        foreach (Renderer ren in rendererList)
            charRenderers.Add(ren.gameObject);

        // Drops renderers that are active and not named in namesToShow, so parts shown at enable
        // time are never toggled later, while inactive clothing objects stay switchable.
        for (int i = charRenderers.Count - 1; i >= 0; i--)
            if (charRenderers[i].gameObject.activeSelf && !namesToShow.Contains(charRenderers[i].name))
                charRenderers.RemoveAt(i);
    }

    private void OnDisable()
    {
        for (int i = 0; i < wornObjects.Count; i++)
        {
            if (wornObjects[i])
            {
                Destroy(wornObjects[i]);
                wornObjects[i] = null;
                // Resetting the id makes the next Perform after re-enabling spawn the object
                // again.
                renderedIds[i] = 0;
            }
        }
    }

    public override bool ShouldRun() => true;

    public override void Perform()
    {
        if (playerInv?.equipment?.container == null) return;
        
        // The lists only grow, to match the container's slot count.
        while (renderedIds.Count < playerInv.equipment.container.Count)
        {
            renderedIds.Add(0);
            wornObjects.Add(null);
        }

        bool needsRefresh = false;
        for (int i = 0; i < renderedIds.Count; i++)
        {
            Item item = playerInv.equipment[i];
            int id = item != null ? item.id : 0;

            if (renderedIds[i] == id)
            {
                // With the same id, the spawned object is kept but receives the current item
                // instance.
                if (wornObjects[i] && wornObjects[i].TryGetComponent(out RenderedItem current))
                    current.item = item;
            }
            else
            {
                // The outgoing item gives up its clothing name before the incoming item adds its
                // own.
                if (ItemDefinition.TryGet(renderedIds[i], out ItemDefinition prevDef))
                {
                    string n = prevDef?.Get<EquipData>()?.characterClothingObjectName;
                    if (n != "")
                    {
                        needsRefresh = true;
                        namesToShow.Remove(n);
                    }
                }

                EquipData data = item?.def?.Get<EquipData>();
                if ((data?.characterClothingObjectName ?? "") != "")
                {
                    needsRefresh = true;
                    namesToShow.Add(data?.characterClothingObjectName ?? "");
                }

                if (wornObjects[i])
                {
                    Destroy(wornObjects[i]);
                    wornObjects[i] = null;
                }

                if (data?.equippedPrefab)
                {
                    GameObject newItem = Instantiate(data.equippedPrefab);
                    // Placed at this object's origin as its child, with no rotation.
                    newItem.transform.parent = transform;
                    newItem.transform.localPosition = Vector3.zero;
                    newItem.transform.localRotation = Quaternion.identity;

                    if (newItem.TryGetComponent(out RenderedItem r))
                        r.item = item;

                    wornObjects[i] = newItem;
                }

                renderedIds[i] = id;
            }
        }

        // Renderers are toggled only on frames when a clothing name was added or removed.
        if (needsRefresh)
        {
            foreach (GameObject ren in charRenderers)
                ren.gameObject.SetActive(namesToShow.Contains(ren.name));
        }
    }

    public override void LatePerform()
    {
        mgr.headCameraPoint.blurryUnderWater = true;

        foreach (GameObject worn in wornObjects)
        {
            if (worn && worn.TryGetComponent(out RenderedItem r))
            {
                if (r.afterBodyUpdate != null)
                {
                    // The manager is assigned before each callback runs.
                    r.pControllerManager = mgr;
                    r.afterBodyUpdate();
                }
            }
        }
    }
}
