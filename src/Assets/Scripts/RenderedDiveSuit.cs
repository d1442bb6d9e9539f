/*
 * After each body update of the rendered item, turns off the underwater blur on the head camera
 * point of the item's pControllerManager.
 */
using UnityEngine;

public class RenderedDiveSuit : MonoBehaviour
{
    RenderedItem renderedItem;
    private void OnEnable()
    {
        renderedItem = GetComponent<RenderedItem>();
        renderedItem.afterBodyUpdate += () =>
        {
            renderedItem.pControllerManager.headCameraPoint.blurryUnderWater = false;
        };
    }
}
