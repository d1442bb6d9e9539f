// The menus, settings, levels, music and debug parts of the scenes: the on-screen log, the main menu's fish and glow worms.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static partial void MenuScene()
    {
        HudLog();
    }

    static partial void MainMenuExtras()
    {
        var camera = Obj("Main Camera", null, typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);

        var beats = new List<float> { 2f, 6f, 10f };
        for (int i = 0; i < 3; i++)
        {
            var fish = Obj("Fish" + i, null, typeof(FishBehavior));
            Obj("body", fish.transform, typeof(MeshRenderer));
            fish.transform.position = new Vector3(-5 + 5 * i, i, 10);
            var fb = fish.GetComponent<FishBehavior>();
            fb.triggerTimes = new List<float>(beats);
            fb.lightColor = Color.blue;
            fb.lightTriggerColor = Color.cyan;
            fb.lightRange = 2;
            fb.lightTriggerRange = 8;

            var worm = Obj("GlowWorm" + i, null, typeof(GlowWormBehavior));
            Obj("body", worm.transform, typeof(MeshRenderer));
            Obj("light", worm.transform, typeof(Light)).GetComponent<Light>().range = 1;
            worm.transform.position = new Vector3(-4 + 4 * i, -3, 8);
            worm.GetComponent<GlowWormBehavior>().triggerTimes = new List<float>(beats);
        }
    }
}
