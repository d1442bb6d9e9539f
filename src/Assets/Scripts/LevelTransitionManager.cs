/*
 * Tracks the active level as a synced id and, on the controller, drives the change from the hub to
 * the dive level. When the sub drops below the top marker, a two-second fade runs and the id then
 * becomes 2; rising back above the marker cancels the fade. Every peer reacts to an id change by
 * ending the previously loaded level's behaviour and beginning the new one.
 */
using FishNet.Object;
using FishNet.Object.Synchronizing;
using UnityEngine;

public class LevelTransitionManager : NetworkBehaviour
{
    public static LevelTransitionManager instance;

    public Transform top;

    public readonly SyncVar<bool>  transitionInProgress = new SyncVar<bool>();
    public readonly SyncVar<float> serverTimeLastTransition = new SyncVar<float>();
    public readonly SyncVar<int>   activeLevelId = new SyncVar<int>();

    public float transitionStartTime;
    private bool transitionDone;
    /// <summary>
    /// The last level whose begin hook ran on this peer; LevelActive compares against this, not
    /// against the synced id.
    /// </summary>
    protected int lastLoadedLevelId;

    public static bool LevelActive(int id)
    {
        return instance?.lastLoadedLevelId == id;
    }

    private void OnEnable()
    {
        instance = this;
        activeLevelId.OnChange += (int pval, int nval, bool asServer) =>
        {
            // Skips values that are already loaded so the hooks run once for each real change.
            if (nval == lastLoadedLevelId) return;

            if (IsController)
            {
                serverTimeLastTransition.Value = Time.time;
            }

            if (LevelBehaviour.idToLevelBehaviour.TryGetValue(lastLoadedLevelId, out var oldLevelInstance))
            {
                Debug.Log($"Ending level id={lastLoadedLevelId}");
                oldLevelInstance.OnLevelEnd();
            }

            lastLoadedLevelId = nval;

            if (LevelBehaviour.idToLevelBehaviour.TryGetValue(nval, out var newLevelInstance))
            {
                Debug.Log($"Starting level id={nval}");
                newLevelInstance.OnLevelBegin();
            }
        };
    }

    private void Update()
    {
        ScreenFadeToBlack.SetBlack(transitionInProgress.Value);

        if (!IsController) return;

        // 0 is the unset default, and it is replaced by the hub id 1.
        if (activeLevelId.Value == 0) activeLevelId.Value = 1;

        // After the dive transition has finished, the checks below never run again for this
        // object.
        if (transitionDone) return;

        SubBehaviour sub = SubBehaviour.PlayerSub;
        if (sub == null) return;

        if (activeLevelId.Value == 1)
        {
            bool entered = sub.transform.position.y <= top.position.y;
            if (!entered && transitionStartTime > 0)
            {
                transitionStartTime = 0;
                transitionInProgress.Value = false;
            }
            if (entered)
            {
                // A transitionStartTime of 0 means no fade is running; the first frame below the
                // marker starts one.
                if (transitionStartTime == 0)
                {
                    transitionStartTime = Time.time;
                    transitionInProgress.Value = true;
                }
                else
                {
                    if (Time.time - transitionStartTime >= 2)
                    {
                        transitionDone = true;
                        transitionInProgress.Value = false;
                        activeLevelId.Value = 2;
                    }
                }
            }
        }
    }
}
