/*
 * Draws a toggleable IMGUI debug window for the local player. Update flips the static
 * ShowDebugMenu flag when the "DebugMenu" input action is pressed and passes the new state to
 * CursorManager; OnGUI then draws one draggable window every frame while the flag is set. The
 * window lays out fixed sections in two columns (teleport targets, health controls, item spawning,
 * time readouts and the level id), followed by a pager over the registered CustomDebugSection
 * entries. Most actions work on the local player through PControllerManager.me and
 * P_PlayerInvController.me. The nested Vertical and Horizontal classes wrap GUILayout begin/end
 * pairs so that using blocks close each group.
 */
using System;
using System.Linq;

using FishNet;
using FishNet.Managing;
using FishNet.Transporting;
using FishNet.Connection;
using UnityEngine;
using UnityEngine.InputSystem;
using static UnityEngine.GUILayout;

public class DebugMenu : MonoBehaviour
{
    /// <summary>
    /// Static so other code can read whether the menu is open; only Update toggles it here.
    /// </summary>
    public static bool ShowDebugMenu = false;
    /// <summary>
    /// Set in OnEnable, so it points to the most recently enabled menu.
    /// </summary>
    public static DebugMenu instance;

    InputAction debugMenuToggleAction;
    Rect windowPos;

    string setHpText;
    string itemIdText;
    string durabilityText = "1";
    /// <summary>
    /// Index into CustomDebugSection.allSections of the page being shown; RootWindow changes it
    /// with the arrow buttons and draws nothing for an out-of-range value.
    /// </summary>
    int customSectionI;

    private void OnEnable()
    {
        instance = this;

        // Looked up once per enable; Update relies on the project's input actions containing an
        // action with this exact name.
        debugMenuToggleAction = InputSystem.actions.FindAction("DebugMenu");

        // The window starts at 600x600 at (100,100); after that GUI.Window keeps writing the
        // dragged position back.
        windowPos = new Rect(new Vector2(100, 100), new Vector2(600, 600));
    }

    private void Update()
    {
        if (debugMenuToggleAction.WasPressedThisFrame())
        {
            ShowDebugMenu = !ShowDebugMenu;
            // Passes this menu as the requester along with the new open state, so closing the menu
            // withdraws its own cursor request.
            CursorManager.SetCursorRequested(this, ShowDebugMenu);  // NOTE: the debug menu WILL set the cursor
        }
    }

    private void OnGUI()
    {
        if (!ShowDebugMenu)
        {
            return;
        }

        // GUI.Window returns the rect after dragging, which GUI.DragWindow in RootWindow handles;
        // storing it keeps the window where the user left it.
        windowPos = GUI.Window(0, windowPos, RootWindow, "Debug Menu");
    }

    void SectionTP()
    {
        Label("Teleport To");
        
        foreach (var target in DebugTPTarget.targets)
        {
            if (Button("Spot: " + target.gameObject.name))
            {
                // The null-conditional makes the click a no-op when there is no local player.
                PControllerManager.me?.TeleportTo(target.transform.position);
            }
        }

        foreach (var sub in SubBehaviour.idToSub.Values)
        {
            if (Button($"Sub: {sub.id.Value} {sub.debug_label.Value}"))
            {
                PControllerManager.me?.TeleportTo(sub.transform.position);
                // Leaving the loop after a click means no later Sub buttons are drawn for the rest
                // of this frame.
                break;
            }
        }

        foreach (var c in PControllerManager.ALL_PLAYER_BODIES)
        {
            // Skips the body this client owns, so only other players are listed; the short-circuit
            // also keeps a button from being drawn for it.
            if (!c.IsOwner && Button(c.name))
            {
                PControllerManager.me?.TeleportTo(c.transform.position);
            }
        }
    }

    void SectionHP()
    {
        Label("HP");

        // Fetched every frame; it is null when there is no local player or that player has no
        // Health, and the buttons below then do nothing.
        Health health = PControllerManager.me?.GetComponent<Health>();

        // The button is evaluated first, so it is always drawn, and the action also needs a local
        // player. Heal passes a huge negative hit and Die a huge positive one.
        if (Button("Heal") && PControllerManager.me != null)
        {
            health?.TakeHit(-999999999);
        }

        if (Button("Damage") && PControllerManager.me != null)
        {
            health?.TakeHit(1);
        }

        if (Button("Die") && PControllerManager.me != null)
        {
            health?.TakeHit(999999999);
        }

        using (new Horizontal())
        {
            Label("Set hp:");
            setHpText = TextField(setHpText, Width(60));
            // The Set button only appears while the text parses as an integer: "50" shows it,
            // while "" or "abc" hides it.
            if (int.TryParse(setHpText, out int setHp))
            {
                if (Button("Set"))
                {
                    health?.SetHP(setHp);
                }
            }
        }
    }

    void SectionLevelMgr()
    {
        Label($"LTM.activeLevelId: {LevelTransitionManager.instance.activeLevelId.Value}");
    }

    void SectionItems()
    {
        var inv = P_PlayerInvController.me;
        Label("Items");

        // Stays null unless the item button was clicked this frame, and the spawn request below is
        // sent only in that case.
        Item toSpawn = null;

        using (new Horizontal())
        {
            Label("Id:");
            itemIdText = TextField(itemIdText);
            if (int.TryParse(itemIdText, out int itemId))
            {
                // A button is drawn only for an id that ItemDefinition knows, and it is labelled
                // with that item's display name.
                if (ItemDefinition.TryGet(itemId, out var def) && Button(def.displayName))
                {
                    // Reads the durability field, which is drawn below and so holds the text from
                    // the previous frame. Unparsable text falls back to 1: "0.5" gives 0.5, "x"
                    // gives 1.
                    toSpawn = new Item { count = 1, id = itemId, durability = float.TryParse(durabilityText, out var dur) ? dur : 1f };
                }
            }
        }

        using (new Horizontal())
        {
            Label("Durability:");
            durabilityText = TextField(durabilityText);
        }

        if (toSpawn != null)
        {
            // Asks ContainerManager to move one item from the spawn pseudo-source into the first
            // open slot of the local player's hotbar.
            ContainerManager.instance.TryPerformAction(new()
            {
                sourceItem = toSpawn,
                sourceContainerId = ContainerManager.SPECIALSOURCEID_SPAWN,
                destContainerId = inv.hotbar.container.id.Value,
                destIndex = inv.hotbar.container.FirstOpenSlot().Value,
                destExpectedItem = new() { id = ContainerManager.SPECIALDESTID_ANYOPEN }
            });
        }
    }

    void SectionTime()
    {
        Label($"Time.time={Time.time}");
        Label($"Time.frameCount={Time.frameCount}");
        Label($"STM.lastRequest={ServerTimeManager.instance.lastRequest}");
        Label($"STM.offset={ServerTimeManager.instance.offset}");
        Label($"STM.ServerTime={ServerTimeManager.ToServerTime(Time.time)}");
    }

    /// <summary>
    /// Window callback that GUI.Window invokes; windowId is not used.
    /// </summary>
    void RootWindow(int windowId)
    {
        using (new Horizontal())
        {
            using (new Vertical())
            {
                // A using with no braces covers only the next statement, so each section call gets
                // its own 290-wide box.
                using (new Vertical("box", Width(290)))
                SectionTP();
                using (new Vertical("box", Width(290)))
                SectionHP();
            }
            using (new Vertical())
            {
                using (new Vertical("box", Width(290)))
                SectionItems();
                using (new Vertical("box", Width(290)))
                SectionTime();
                using (new Vertical("box", Width(290)))
                SectionLevelMgr();
            }
        }

        var allSections = CustomDebugSection.allSections;
        if (allSections.Count > 0)
        {
            CustomDebugSection custonSection = null;
            using (new Horizontal()) 
            {
                // The range check avoids indexing past the end when the list has shrunk below the
                // saved index; the label then shows the index with an empty name, and no section
                // is drawn.
                if (customSectionI >= 0 && customSectionI < allSections.Count)
                {
                    custonSection = allSections[customSectionI];
                }
                if (Button("<"))
                {
                    // Wraps backward: with 3 sections, 0 becomes (0+3-1)%3 = 2. Adding Count keeps
                    // the left operand non-negative.
                    customSectionI = (customSectionI + allSections.Count - 1) % allSections.Count;
                }
                Label($"{customSectionI}: {custonSection?.sectionName}");
                if (Button(">"))
                {
                    // Wraps forward: with 3 sections, 2 becomes (2+3+1)%3 = 0.
                    customSectionI = (customSectionI + allSections.Count + 1) % allSections.Count;
                }
            }
            using (new Vertical("box"))
            {
                custonSection?.OnSection();
            }
        }

        // Called last so the controls get input events first; any remaining drag on the window
        // moves it.
        GUI.DragWindow();
    }

    /// <summary>
    /// Begins a vertical group when constructed and ends it on Dispose, so a using block always
    /// pairs the begin with its end.
    /// </summary>
    public class Vertical : IDisposable
    {
        public Vertical()
        {
            BeginVertical();
        }
        public Vertical(string s)
        {
            BeginVertical(s);
        }
        public Vertical(string s, params GUILayoutOption[] options)
        {
            BeginVertical(s, options);
        }
        public void Dispose()
        {
            GUILayout.EndVertical();
        }
    }
    /// <summary>
    /// Same pairing as Vertical, for horizontal groups.
    /// </summary>
    public class Horizontal : IDisposable
    {
        public Horizontal()
        {
            BeginHorizontal();
        }
        public Horizontal(string s)
        {
            BeginHorizontal(s);
        }
        public Horizontal(string s, params GUILayoutOption[] options)
        {
            BeginHorizontal(s, options);
        }
        public void Dispose()
        {
            GUILayout.EndHorizontal();
        }
    }
}
