/*
 * After each body update of the parent RenderedItem, snaps this transform to a named armature bone
 * under that item's parent, then offsets and rotates it along the bone's own axes. The offset is
 * the local position and rotation captured on enable, or for the owner the owner fields when
 * offsetForOwner is non-zero.
 */
using FishNet.Object;
using UnityEngine;
using UnityEngine.Serialization;

public class P_RelativeToBone : MonoBehaviour
{
    public string boneName;
    public Vector3 offsetForOwner;
    public Vector3 rotationForOwner;
    private Transform bone;
    private bool isOwner;
    private RenderedItem ri;
    private Vector3 localOffset;
    private Vector3 localRotation;

    private void OnEnable()
    {
        localOffset = transform.localPosition;
        localRotation = transform.localEulerAngles;
        ri = GetComponentInParent<RenderedItem>();
        if (ri)
            ri.afterBodyUpdate += AfterBodyUpdate;
    }

    private void OnDisable()
    {
        if (ri)
            ri.afterBodyUpdate -= AfterBodyUpdate;
    }

    public void AfterBodyUpdate()
    {
        // The bone and ownership flag are looked up lazily and retried each call until the bone is
        // found.
        if (bone == null)
        {
            bone = ri.transform.parent.Find("character/Mini Simple Armature/" + boneName);
            isOwner = ri.transform.parent.GetComponent<NetworkObject>().IsOwner;
        }

        if (bone == null)
            return;
        transform.position = bone.transform.position;
        transform.rotation = bone.transform.rotation;

        var offset = isOwner && offsetForOwner != Vector3.zero ? offsetForOwner : localOffset;
        var rot = isOwner && offsetForOwner != Vector3.zero ? rotationForOwner : localRotation;
        transform.position += transform.up * offset.y + transform.forward * offset.z + transform.right * offset.x;
        transform.rotation *= Quaternion.Euler(rot);
    }
}
