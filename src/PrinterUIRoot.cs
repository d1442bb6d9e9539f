/*
 * Static access to the printer menu: enabling it registers the instance and hides its content.
 * activeRST is the sub tile the menu sends print requests to.
 */
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

public class PrinterUIRoot : MonoBehaviour
{
    public static PrinterUIRoot instance;
    public static RenderedSubTile activeRST;
    public GameObject content;

    void OnEnable()
    {
        instance = this;
        content.SetActive(false);
    }
}
