/*
 * Item data giving a print cost in carbon and metal, both zero unless set.
 */
using UnityEngine;

public class ItemDataPrintCost : ItemData
{
    [Header("ItemDataPrintCost")]
    public int carbon = 0;
    public int metal = 0;
}
