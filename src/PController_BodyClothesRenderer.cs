/*
 * Keeps the body model in line with the player's customization and with whether a dive suit is
 * equipped. OnEnable finds each named part and keeps the first material that
 * GetClonedChildMaterials returns for it. LatePerform checks the equipment for the suit tag. It
 * calls Apply only when the suit state or the customization value has changed since the last call,
 * or when OnEnable has forced a refresh. Apply switches part variants on or off by type number and
 * colors their materials.
 */
using UnityEngine;
using System.Linq;

public class PController_BodyClothesRenderer : PController
{
    private P_PlayerInvController playerInv;
    /// <summary>
    /// Set in OnEnable so the first LatePerform after enabling applies the look even if nothing has
    /// changed.
    /// </summary>
    private bool forceRefresh;
    private bool lastWearingSuit;
    /// <summary>
    /// The last value passed to Apply. LatePerform compares the current customization with it using
    /// == to skip repeat updates.
    /// </summary>
    private PlayerCustomizationInfo lastCustomization;

    /// <summary>
    /// Parts of the body model. In each numbered pair, Apply shows at most one variant.
    /// </summary>
    private Transform beard1;
    private Transform beard2;
    private Transform suit;
    private Transform eyebrows;
    private Transform eyes1;
    private Transform eyes2;
    private Transform glasses1;
    private Transform glasses2;
    private Transform hair1;
    private Transform hair2;
    private Transform pants1;
    private Transform pants2;
    private Transform shirt1;
    private Transform shirt2;
    private Transform bodyArms;
    private Transform bodyLegs;
    private Transform bodyTorso;
    private Transform bodyHead;

    /// <summary>
    /// One material per part above, each the first entry of that part's GetClonedChildMaterials
    /// result. Apply sets their colors.
    /// </summary>
    private Material beard1Mat;
    private Material beard2Mat;
    private Material suitMat;
    private Material eyebrowsMat;
    private Material eyes1Mat;
    private Material eyes2Mat;
    private Material glasses1Mat;
    private Material glasses2Mat;
    private Material hair1Mat;
    private Material hair2Mat;
    private Material pants1Mat;
    private Material pants2Mat;
    private Material shirt1Mat;
    private Material shirt2Mat;
    private Material bodyArmsMat;
    private Material bodyLegsMat;
    private Material bodyTorsoMat;
    private Material bodyHeadMat;

    private void OnEnable()
    {
        playerInv = GetComponent<P_PlayerInvController>();
        forceRefresh = true;
        
        // With no manager the parts are looked up directly under this object; otherwise they are
        // looked up under its child named character.
        Transform c = (mgr == null) ? transform : transform.Find("character");
        
        beard1 = c.Find("beard_01");
        beard1Mat = beard1.gameObject.GetClonedChildMaterials()[0];
        
        beard2 = c.Find("beard_02");
        beard2Mat = beard2.gameObject.GetClonedChildMaterials()[0];
        
        suit = c.Find("dive_suit");
        suitMat = suit.gameObject.GetClonedChildMaterials()[0];
        
        eyebrows = c.Find("eyebrows");
        eyebrowsMat = eyebrows.gameObject.GetClonedChildMaterials()[0];
        
        eyes1 = c.Find("eyes_01");
        eyes1Mat = eyes1.gameObject.GetClonedChildMaterials()[0];
        
        eyes2 = c.Find("eyes_02");
        eyes2Mat = eyes2.gameObject.GetClonedChildMaterials()[0];
        
        glasses1 = c.Find("glasses_01");
        glasses1Mat = glasses1.gameObject.GetClonedChildMaterials()[0];
        
        glasses2 = c.Find("glasses_02");
        glasses2Mat = glasses2.gameObject.GetClonedChildMaterials()[0];
        
        hair1 = c.Find("hair_01");
        hair1Mat = hair1.gameObject.GetClonedChildMaterials()[0];
        
        hair2 = c.Find("hair_02");
        hair2Mat = hair2.gameObject.GetClonedChildMaterials()[0];
        
        pants1 = c.Find("pants_01");
        pants1Mat = pants1.gameObject.GetClonedChildMaterials()[0];
        
        pants2 = c.Find("shorts_01");
        pants2Mat = pants2.gameObject.GetClonedChildMaterials()[0];
        
        shirt1 = c.Find("shirt_01");
        shirt1Mat = shirt1.gameObject.GetClonedChildMaterials()[0];
        
        shirt2 = c.Find("shirt_02");
        shirt2Mat = shirt2.gameObject.GetClonedChildMaterials()[0];
        
        bodyArms = c.Find("body_arms");
        bodyArmsMat = bodyArms.gameObject.GetClonedChildMaterials()[0];
        
        bodyLegs = c.Find("body_legs");
        bodyLegsMat = bodyLegs.gameObject.GetClonedChildMaterials()[0];
        
        bodyTorso = c.Find("body_torso");
        bodyTorsoMat = bodyTorso.gameObject.GetClonedChildMaterials()[0];
        
        bodyHead = c.Find("body_head");
        bodyHeadMat = bodyHead.gameObject.GetClonedChildMaterials()[0];
    }

    public override bool ShouldRun() => true;

    public override void LatePerform()
    {
        // Nothing is applied until the equipment container exists, so forceRefresh stays set and
        // the first full pass happens once it does.
        if (playerInv?.equipment?.container == null) return;
        
        bool wearing = false;
        // The suit counts as worn if any slot holds an item tagged TAG_EQUIP_SUIT. The null checks
        // skip empty slots and items without a definition.
        for (int i = 0; i < playerInv.equipment.data.slotCount; i++)
        {
            Item item = playerInv.equipment[i];
            if (item?.def?.tags.Contains(ItemDefinition.TAG_EQUIP_SUIT) == true) wearing = true;
        }
        // Swapping a non-suit item, for example, leaves both wearing and the customization
        // unchanged, so Apply is skipped.
        if (forceRefresh == false && wearing == lastWearingSuit && mgr.playerCustomization.Value == lastCustomization) return;

        forceRefresh = false;
        lastWearingSuit = wearing;
        lastCustomization = mgr.playerCustomization.Value;
        Apply(mgr.playerCustomization.Value, wearing);
    }

    /// <summary>
    /// Type values outside the ones checked below hide both variants of that part.
    /// </summary>
    public void Apply(PlayerCustomizationInfo i, bool wearingSuit)
    {
        suit.gameObject.SetActive(wearingSuit);
        // A null customization still updates the suit but leaves every other part as it was.
        if (i == null) return;

        // Beard and glasses use 0 for none: beardType 2 shows beard_02 and hides beard_01. Eyes,
        // hair, pants and shirt use 0 and 1 for their two variants.
        beard1.gameObject.SetActive(i.beardType == 1);
        beard2.gameObject.SetActive(i.beardType == 2);
        beard2Mat.color = beard1Mat.color = i.beardColor;

        eyes1.gameObject.SetActive(i.eyeType == 0);
        eyes2.gameObject.SetActive(i.eyeType == 1);
        eyes1Mat.color = eyes2Mat.color = i.eyeColor;

        glasses1.gameObject.SetActive(i.glassesType == 1);
        glasses2.gameObject.SetActive(i.glassesType == 2);
        glasses1Mat.color = glasses2Mat.color = i.glassesColor;

        hair1.gameObject.SetActive(i.hairType == 0);
        hair2.gameObject.SetActive(i.hairType == 1);
        // Hair color also drives the eyebrows, which are never hidden here.
        eyebrowsMat.color = hair1Mat.color = hair2Mat.color = i.hairColor;

        pants1.gameObject.SetActive(i.pantsType == 0);
        pants2.gameObject.SetActive(i.pantsType == 1);
        pants1Mat.color = pants2Mat.color = i.pantsColor;

        shirt1.gameObject.SetActive(i.shirtType == 0);
        shirt2.gameObject.SetActive(i.shirtType == 1);
        shirt1Mat.color = shirt2Mat.color = i.shirtColor;

        // The four body parts share the skin color.
        bodyArmsMat.color = bodyLegsMat.color = bodyTorsoMat.color = bodyHeadMat.color = i.skinColor;
    }
}
