/*
 * Links an item model to its Item and exposes that item's container as a Container_Provider.
 */
using UnityEngine;

public class RenderedItem : MonoBehaviour, Container_Provider
{
	public delegate void AfterBodyUpdate();
	public Item item;
	[HideInInspector]
    public PControllerManager pControllerManager;
	public ItemContainer container => item?.container;
	public AfterBodyUpdate afterBodyUpdate;
}
