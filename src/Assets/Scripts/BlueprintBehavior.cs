/*
 * Shows the icon and name of the item definition whose id comes from the rendered item's
 * durability value. It fades them out between 8 and 10 units from the main camera and clears them
 * beyond 11. The definition lookup and the sprite and text assignment only rerun when the id or
 * the near/far band changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BlueprintBehavior : MonoBehaviour
{
    public Image itemSprite;
    public TMP_Text itemName;
    RenderedItem ri;
    int lastId;
    bool lastFar;
    Camera cam;
    bool lastWrongDir;
    private void OnEnable()
    {
        ri = GetComponent<RenderedItem>();
        cam = Camera.main;
    }
    
    private void Update()
    {
        var diff = cam.transform.position - transform.position;
        bool isFar = diff.sqrMagnitude > 11 * 11; 
        var curDur = Mathf.FloorToInt(ri.item?.durability ?? 0);
        if (!isFar)
        {
            // Alpha is 1 at 8 units and falls to 0 at 10, e.g. 9 units gives 1 - 1 * 0.5 = 0.5.
            var a = Mathf.Clamp01(1 - (diff.magnitude - 8) * 0.5f);
            // The name hides unless the blueprint's forward points roughly back toward the camera
            // (dot of -0.2 or less).
            bool wrongDir = Vector3.Dot(transform.forward, cam.transform.forward) > -0.2f;
            if (wrongDir != lastWrongDir)
            {
                lastWrongDir = wrongDir;
                itemName.gameObject.SetActive(!wrongDir);
            }
            itemSprite.color = itemName.color = new Color(1, 1, 1, a);
        }
        // A missing item gives id 0. When far, idef stays null, so the sprite and text are
        // cleared.
        if (curDur == lastId && lastFar == isFar)
        {
            return;
        }
        lastFar = isFar;
        lastId = curDur;
        ItemDefinition idef = null;
        if (!isFar)
        {
            ItemDefinition.TryGet(curDur, out idef);
        }
        
        itemSprite.sprite = idef?.sprite;
        itemName.text = idef?.displayName ?? "";
    }
}
