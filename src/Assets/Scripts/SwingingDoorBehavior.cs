/*
 * Swings the door between 0 and 90 degrees about local Y with eased motion over half a second each
 * time isOpen changes.
 */
using UnityEngine;

public class SwingingDoorBehavior : MonoBehaviour
{
    public bool isOpen;
    bool lastIsOpen;
    /// <summary>
    /// The start value lies far in the past, so the door begins at rest.
    /// </summary>
    float timeIsOpenChanged = -999;
    private void Update()
    {
        if (isOpen != lastIsOpen)
        {
            lastIsOpen = isOpen;
            timeIsOpenChanged = Time.time;
        }

        var t = Mathf.Clamp01((Time.time - timeIsOpenChanged) / 0.5f);
        if (!isOpen)
        {
            t = 1 - t;
        }
        transform.localEulerAngles = Vector3.up * 90 * t.EaseInOut();
    }
}
