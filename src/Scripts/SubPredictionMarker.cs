/*
 * Places this marker ahead of the sub model once the sub's rigidbody exists. It is offset by the
 * position read from the sub's velSync value, scaled by dist and by the radar's zoom.
 */
using UnityEngine;

public class SubPredictionMarker : MonoBehaviour
{
    public float dist = 5f;
    RenderedSubTile rst;
    Prototype_RadarCamCubemapExtras radar;
    public Transform subModel;

    void OnEnable()
    {
        rst = GetComponentInParent<RenderedSubTile>();
        radar = rst.transform.GetComponentInChildren<Prototype_RadarCamCubemapExtras>();
    }

    void Update()
    {
        if (rst?.Sub?.physics?.rb == null)
            return;
        
        Vector3 vel = rst.Sub.velSync.Value.transform.position;
        transform.position = subModel.transform.position + vel * dist * radar.zoom;
    }
}
