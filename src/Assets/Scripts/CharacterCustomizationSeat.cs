/*
 * Runs a seat where the sitting player edits their character's look: category buttons pick a part,
 * and type and color buttons write into a synced customization value that a preview renderer
 * redraws on each change. When someone sits, the server loads that player's stored customization
 * into the synced value, and edits reach it through a server RPC. Apply asks the server to store
 * the edited look in the session's player info, stamp a crush time and hit the caller's body,
 * while the client saves each field to settings and leaves the seat. Clients animate the crusher
 * and play its sounds when a fresh crush time arrives.
 */
using FishNet.Connection;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Managing;
using FishNet.Transporting;
using UnityEngine.Events;
using TMPro;

public class CharacterCustomizationSeat : NetworkBehaviour
{
    public Seat seat;
    public GameObject canvas;
    public Clickable2 catBeard, catEyes, catGlasses, catShirt, catPants, catSkin, catHair;
    public Clickable2 type1, type2, type3;
    public Clickable2 color1, color2, color3, color4, color5, color6;
    public Clickable2 cancel, apply;
    Clickable2[] colorClickables;
    bool wasActive;
    List<Color> displayedColors;
    /// <summary>
    /// -1 means no category; 0 to 6 are beard, eyes, glasses, shirt, pants, skin and hair, as set
    /// in the clickables' data.
    /// </summary>
    public int selectedCategory = -1;
    /// <summary>
    /// Kept different from selectedCategory (-2 against -1) so that the first Update, and every
    /// reset on sitting, forces the category and color buttons to refresh.
    /// </summary>
    public int lastSelectedCategory = -2;
    public List<Color> hairColors, eyeColors, clothesColors, skinColors;
    public PController_BodyClothesRenderer bodyClothesRenderer;

    /// <summary>
    /// Working copy edited by the seat UI; it is set on the server, by SetCustomization or when the
    /// seat is taken, and synced to clients.
    /// </summary>
    public readonly SyncVar<PlayerCustomizationInfo> playerCustomizationInfo = new SyncVar<PlayerCustomizationInfo>();

    private void OnEnable()
    {
        // Lets Update toggle the canvas only when the local player's sitting state really changes.
        wasActive = canvas.activeSelf;
        // Wiring is done once; OnEnable can run again after a disable, and this check keeps the
        // handlers from being added again.
        if (colorClickables == null)
        {
            colorClickables = new[] { color1, color2, color3, color4, color5, color6 };
            for (int i = 0; i < 6; i++)
            {
                colorClickables[i].onSelect     = ColorSelected;
                // The data value is the index into displayedColors that ColorSelected reads back.
                colorClickables[i].data         = i;
            }

            type1.onSelect  = TypeSelected;
            // Type indices 0 to 2 are stored as-is in the selected part's type field.
            type1.data      = 0;
            type2.onSelect  = TypeSelected;
            type2.data      = 1;
            type3.onSelect  = TypeSelected;
            type3.data      = 2;

            catBeard.onSelect  += CatSelected;
            // These data values are the selectedCategory codes that Update, ColorSelected and
            // TypeSelected switch on.
            catBeard.data      = 0;
            catEyes.onSelect   += CatSelected;
            catEyes.data       = 1;
            catGlasses.onSelect+= CatSelected;
            catGlasses.data    = 2;
            catShirt.onSelect  += CatSelected;
            catShirt.data      = 3;
            catPants.onSelect  += CatSelected;
            catPants.data      = 4;
            catSkin.onSelect   += CatSelected;
            catSkin.data       = 5;
            catHair.onSelect   += CatSelected;
            catHair.data       = 6;

            cancel.onSelect += _data =>
            {
                Seat mySeat = Seat.MySeat();
                if (mySeat != null)
                {
                    // Unpresses the button before leaving so it is not shown as clicked the next
                    // time the UI opens.
                    cancel.SetClicked(false);
                    mySeat.LeaveSeat();
                }
            };
            apply.onSelect  += _data =>
            {
                // The RPC runs on the server; the settings below are saved from the synced value
                // as this client currently sees it.
                ApplyCustomization();
                
                PlayerCustomizationInfo info = playerCustomizationInfo.Value;
                SettingsManager.Set("customization_beard_color",    info.beardColor);
                SettingsManager.Set("customization_beard_type",     info.beardType);
                SettingsManager.Set("customization_eye_type",       info.eyeType);
                SettingsManager.Set("customization_eye_color",      info.eyeColor);
                SettingsManager.Set("customization_glasses_color",  info.glassesColor);
                SettingsManager.Set("customization_glasses_type",   info.glassesType);
                SettingsManager.Set("customization_hair_color",     info.hairColor);
                SettingsManager.Set("customization_hair_type",      info.hairType);
                SettingsManager.Set("customization_pants_color",    info.pantsColor);
                SettingsManager.Set("customization_pants_type",     info.pantsType);
                SettingsManager.Set("customization_shirt_color",    info.shirtColor);
                SettingsManager.Set("customization_shirt_type",     info.shirtType);
                SettingsManager.Set("customization_skin_color",     info.skinColor);

                Seat mySeat = Seat.MySeat();
                if (mySeat != null)
                {
                    apply.SetClicked(false);
                    mySeat.LeaveSeat();
                }
            };

            // Server side: when someone sits, their stored customization is copied in so the UI
            // starts from their current look; if no player info is found, the previous value
            // stays.
            seat.onSeatTakenServer += () =>
            {
                if (SessionInfo.TryGetPlayerInfo(seat.sitterConnId.Value, out SessionInfo.PlayerInfo playerInfo))
                {
                    playerCustomizationInfo.Value = playerInfo.customizationInfo.Copy();
                }
            };

            // Each change redraws the preview from the whole current value on every peer that
            // receives it.
            playerCustomizationInfo.OnChange += (PlayerCustomizationInfo pVal, PlayerCustomizationInfo nVal, bool asServer) =>
            {
                bodyClothesRenderer.Apply(playerCustomizationInfo.Value, false);
            };

            // The crush time is server time, so it is converted to local time before being
            // compared with Time.time; a value received long after it was set does not replay the
            // crush.
            crushServerTime.OnChange += (float pVal, float nVal, bool asServer) =>
            {
                if (Mathf.Abs(Time.time - ServerTimeManager.ToLocalTime(nVal)) < 1) // Only start animation for data that changed within 1 second
                {
                    localCrushStartTime = Time.time;
                    crushSfx1.Play();
                    crushSfx2.Play();
                }
            };
        }
    }

    /// <summary>
    /// With -100, time clamps to 1, so the crusher rests at y 3 until a crush starts.
    /// </summary>
    private float localCrushStartTime = -100;
    public readonly SyncVar<float> crushServerTime = new SyncVar<float>();
    public AudioSource crushSfx1, crushSfx2;
    public Transform crusher;

    private void Update()
    {
        // Animate the crusher machine.
        float time = Mathf.Clamp01((Time.time - localCrushStartTime) / 3);
        // The animation lasts 3 s: the first 10% (0.3 s) drops the crusher from y 3 to 0.4, it
        // holds until halfway, then rises; at 2.25 s, time is 0.75 and y is 0.4 + 2.6 * 0.5 = 1.7.
        if (time < 0.1f)
        {
            crusher.localPosition = crusher.localPosition.WithY(Mathf.Lerp(3, 0.4f, time * 10));
        }
        if (time > 0.5f)
        {
            crusher.localPosition = crusher.localPosition.WithY(Mathf.Lerp(0.4f, 3, (time - 0.5f) * 2));
        }

        // Enable/Disable UI when sitting.
        bool active = Seat.MySeat() == seat;
        // On a change of sitting state the selection is cleared (with lastSelectedCategory kept
        // different) so the block below refreshes, and the cursor is requested only while sitting
        // here.
        if (active != wasActive)
        {
            selectedCategory = -1;
            lastSelectedCategory = -2;
            wasActive = active;
            canvas.SetActive(active);
            CursorManager.SetCursorRequested(this, active, fixPos:false);
        }

        // Update UI for categories.
        if (lastSelectedCategory != selectedCategory)
        {
            lastSelectedCategory = selectedCategory;

            catBeard.SetClicked(selectedCategory == 0);
            catEyes.SetClicked(selectedCategory == 1);
            catGlasses.SetClicked(selectedCategory == 2);
            catShirt.SetClicked(selectedCategory == 3);
            catPants.SetClicked(selectedCategory == 4);
            catSkin.SetClicked(selectedCategory == 5);
            catHair.SetClicked(selectedCategory == 6);
            // Beard and hair share hairColors, and glasses, shirt and pants share clothesColors;
            // at -1 nothing matches and displayedColors keeps its last list.
            if (selectedCategory == 0 || selectedCategory == 6) displayedColors = hairColors;
            if (selectedCategory == 2 || selectedCategory == 3 || selectedCategory == 4) displayedColors = clothesColors;
            if (selectedCategory == 1) displayedColors = eyeColors;
            if (selectedCategory == 5) displayedColors = skinColors;

            for (int i = 0; i < 6; i++)
            {
                // Shows one button per palette entry, up to six; a null palette hides them all,
                // and entries after the sixth are never shown.
                bool shouldDisplay = (displayedColors?.Count ?? 0) > i;
                colorClickables[i].gameObject.SetActive(shouldDisplay);
                if (shouldDisplay)
                {
                    colorClickables[i].GetComponentInChildren<RawImage>(true).color = displayedColors[i];
                }
            }
        }
    }

    /// <summary>
    /// Any client may call this, and the networking layer fills in caller; the stored look is taken
    /// from the seat's synced value, not from data sent by the caller.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void ApplyCustomization(NetworkConnection caller = null)
    {
        if (SessionInfo.TryGetPlayerInfo(caller, out SessionInfo.PlayerInfo playerInfo))
        {
            playerInfo.customizationInfo = playerCustomizationInfo.Value.Copy();
            // Marks the entry dirty so the new customization is synced through the session's
            // player list.
            SessionInfo.instance.playerInfos.Dirty(playerInfo);

            // Stamped on the server; each client converts it in the crushServerTime handler to
            // start the animation.
            crushServerTime.Value = Time.time;

            // Crush player.
            if (PControllerManager.TryGet(caller.ClientId, out PControllerManager callerBody))
            {
                callerBody.GetComponent<Health>().TakeHit(999999999);
                Debug.Log($"Dealt damage to caller.ClientId={caller.ClientId}");
            }
            else
            {
                Debug.Log($"Failed to find body for caller.ClientId={caller.ClientId}");
            }
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    void SetCustomization(PlayerCustomizationInfo info)
    {
        // Replaces the whole synced value; callers build info from a copy, so the current value is
        // never edited in place.
        playerCustomizationInfo.Value = info;
    }

    public void CatSelected(object data)
    {
        // Update sees the change on the next frame and refreshes the buttons and the palette.
        selectedCategory = (int)data;
    }
    
    public void ColorSelected(object data)
    {
        // Color buttons act as one-shot actions, so all of them are unpressed after a pick.
        foreach (var colorClickable in colorClickables) colorClickable.SetClicked(false);

        Color color = displayedColors[(int)data];
        PlayerCustomizationInfo info = playerCustomizationInfo.Value.Copy();
        // With selectedCategory at -1 no field matches and the unchanged copy is still sent.
        if (selectedCategory == 0) info.beardColor      = color;
        if (selectedCategory == 1) info.eyeColor        = color;
        if (selectedCategory == 2) info.glassesColor    = color;
        if (selectedCategory == 3) info.shirtColor      = color;
        if (selectedCategory == 4) info.pantsColor      = color;
        if (selectedCategory == 5) info.skinColor       = color;
        if (selectedCategory == 6) info.hairColor       = color;
        SetCustomization(info);
    }

    public void TypeSelected(object data)
    {
        type1.SetClicked(false);
        type2.SetClicked(false);
        type3.SetClicked(false);

        int type = (int)data;
        PlayerCustomizationInfo info = playerCustomizationInfo.Value.Copy();
        if (selectedCategory == 0) info.beardType       = type;
        if (selectedCategory == 1) info.eyeType         = type;
        if (selectedCategory == 2) info.glassesType     = type;
        if (selectedCategory == 3) info.shirtType       = type;
        if (selectedCategory == 4) info.pantsType       = type;
        // Skin (5) has no type field, so picking a type there sends the info unchanged.
        if (selectedCategory == 6) info.hairType        = type;
        SetCustomization(info);
    }
}
