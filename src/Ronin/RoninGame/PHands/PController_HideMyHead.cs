/*
 * Only on the owner, scales the head model and all its descendants to zero while the camera sits
 * at the head camera point and neverHide is off, and back to one otherwise.
 */
using UnityEngine;

public class PController_HideMyHead : PController
{
    public bool neverHide;
    public GameObject headTransform;
    public Vector3 localHiddenSpot;
    public CameraPoint headCamPoint;

    Vector3? originalLP;

    public override bool ShouldRun() => IsOwner;

    public override void LatePerform()
    {
        if (headCamPoint == null)
            headCamPoint = mgr.headTransform.GetComponent<CameraPoint>();

        if (originalLP == null)
            originalLP = headTransform.transform.localPosition;

        SetHide(headTransform, headCamPoint.IsCameraHere && !neverHide);
    }

    /// <summary>
    /// The recursion sets every descendant to scale zero or one, so any other scale on those
    /// objects is overwritten when the head is shown again.
    /// </summary>
    public void SetHide(GameObject go, bool hide)
    {
        for (int i = 0; i < go.transform.childCount; i++)
            SetHide(go.transform.GetChild(i).gameObject, hide);

        if (hide)
            go.transform.localScale = Vector3.zero;
        else
            go.transform.localScale = Vector3.one;
    }
}
