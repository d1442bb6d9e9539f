/*
 * Scales the chosen axes of the scale captured at enable by the parent RenderedItem's item
 * durability, clamped to 0..1. Durability 0.25 on Y gives a quarter height, and a missing item
 * keeps full size.
 */
using UnityEngine;

public class ScaleByDurability : MonoBehaviour
{
    private Vector3 initialScale;
    public RenderedItem ri;
    public bool scaleX;
    public bool scaleY;
    public bool scaleZ;

    private void OnEnable()
    {
        initialScale = transform.localScale;
        ri = GetComponentInParent<RenderedItem>();
    }

    private void Update()
    {
        var interp = Mathf.Clamp01(ri?.item?.durability ?? 1);
        transform.localScale = new Vector3(
            initialScale.x * (scaleX?interp:1),
            initialScale.y * (scaleY?interp:1),
            initialScale.z * (scaleZ?interp:1)
        );
    }
}
