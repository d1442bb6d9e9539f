/*
 * Shows the item in one container slot as a locally spawned model under this object, replacing it
 * whenever the slot's item id changes. For stackable items it also floats a count label above the
 * model while the camera is within about three units.
 */
using TMPro;
using UnityEngine;

public class Diegetic_ItemRenderer : MonoBehaviour
{
    public int index;
    private int renderedId;
    private GameObject renderedGo;
    public MonoBehaviour containerProvider;
    public Container_Provider container;

    public Item item
    {
        get
        {
            if (container.container == null)
                return null;
            return container.container[index];
        }
    }

    public Vector3 itemScale = Vector3.one;
    
    private TextMeshPro countText;
    private Transform cam;

    private void OnEnable()
    {
        var provider = containerProvider as Container_Provider;
        if (provider != null)
            container = provider;
        if (container == null)
            container = GetComponentInParent<ContainerSpawner>();
        
        if (countText == null)
        {
            var go = new GameObject("count text");
            go.transform.parent = transform;
            countText = go.AddComponent<TextMeshPro>();
            countText.font = Stuff.LitTMProFont;
        }
        cam = Camera.main!.transform;
    }

    private void Update()
    {
        if (container.container == null)
            return;
        var curItem = container.container[index];
        
        // renderedId starts at 0 and an empty slot maps to 0, so nothing is spawned until the slot
        // first holds an item.
        if (curItem?.id != renderedId)
        {
            renderedId = curItem?.id ?? 0; 
            if (renderedGo) Destroy(renderedGo);
            if (curItem?.def != null)
            {
                renderedGo = curItem.def.SpawnLocalNonPhysical();
                renderedGo.transform.parent = transform;
                renderedGo.transform.localPosition = Vector3.zero;
                renderedGo.transform.localEulerAngles = Vector3.zero;
                renderedGo.transform.localScale = itemScale;
            }
        }
        
        // Passing the current item every frame lets the RenderedItem see count or durability
        // changes that keep the same id.
        if (renderedGo && renderedGo.TryGetComponent(out RenderedItem ri))
            ri.item = curItem;
        
        // The label fades with distance: fully opaque up to 2 units, 0.5 at 2.5 units, hidden from
        // 3 units.
        var visible = 1 - Mathf.Clamp01((cam.position - transform.position).magnitude - 2);
        if (renderedGo && visible > 0 && curItem != null && curItem.count > 0 && curItem.def.maxStackSize > 1)
        {
            // Update position based on distance to camera
            countText.transform.position = transform.position + Vector3.up * 0.3f;
            countText.transform.localScale = Vector3.one * 0.015f;
            var camToCountOffset = Camera.main!.transform.position - transform.position;
            // Looking at the point mirrored behind the slot points the label's forward axis away
            // from the camera, the direction in which TextMeshPro text reads correctly.
            countText.transform.LookAt(transform.position - camToCountOffset);
            var perp = new Vector3(countText.transform.forward.x, 0, countText.transform.forward.z).normalized;
            // Shifts the label toward the camera by 0.1 plus up to 0.2 more with distance; at 1
            // unit away that is 0.1 + 0.5 × 0.2 = 0.2.
            countText.transform.position -= perp * (0.1f + Mathf.Clamp01(camToCountOffset.magnitude - 0.5f) * 0.2f);
            
            countText.text = $"x{curItem?.count ?? 0}";
            countText.alignment = TextAlignmentOptions.Center;
            countText.color = new Color(1, 1, 1, visible);
            countText.gameObject.SetActive(true);
        }
        else
        {
            countText.gameObject.SetActive(false);
        }
    }
}
