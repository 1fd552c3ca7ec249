using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Thoracle;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The host's part for the tests: the loader brings the mod into the stand-in game, which starts a world.
static class Game
{
    public static readonly List<string> Log = new List<string>();
    static bool loaded;

    static Game()
    {
        // Entries are stored as "Type: text", the form the tests assert against, e.g. "Log: ...".
        Application.logMessageReceived += (text, stack, type) => Log.Add(type + ": " + text);
    }

    // Loads the plug-in as BepInEx does, with the config file the user wrote (or none).
    public static void LoadMod(string configText = null)
    {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "thoracle-tests", "config");
        Directory.CreateDirectory(Paths.ConfigPath);
        string file = Path.Combine(Paths.ConfigPath, "Eldevia.Thoracle.cfg");
        // The file is deleted on every load so a config from an earlier run never leaks into the
        // next.
        File.Delete(file);
        if (configText != null)
        {
            File.WriteAllText(file, configText);
        }
        // Patches are removed first so loading again does not apply them twice.
        new Harmony("Thoracle").UnpatchAll("Thoracle");
        Chainloader.LoadPlugins(typeof(ThoracleMod).Assembly);
        loaded = true;
    }

    public static Player Start(int day = 3, int hour = 10)
    {
        if (!loaded)
        {
            LoadMod();
        }
        // The log is cleared on each start so assertions only see this world's messages.
        Log.Clear();
        return GameContent.StartWorld(day, hour);
    }

    // Places the registered altar into the world, as the game places a built piece.
    public static GameObject PlaceAltar()
    {
        return Object.Instantiate(ZNetScene.instance.GetPrefab(Thoracle.Thoracle.pieceName), new Vector3(0f, 1f, 0f), Quaternion.identity);
    }

    public static SacrificeHook Hook(GameObject altar, int index)
    {
        // Single throws if an index is missing or repeated.
        return altar.GetComponentsInChildren<SacrificeHook>(true).Single(h => h.HookIndex == index);
    }

    public static ItemDrop.ItemData Give(Player player, string item, int quality = 1, int count = 1)
    {
        return player.GetInventory().AddItem(item, count, quality, 0, 0L, "");
    }

    public static void Frames(float seconds, float frameTime = 0.05f)
    {
        // Ticks in fixed steps until the time reaches seconds; 3 s at 0.05 is about 60 ticks.
        for (float t = 0f; t < seconds; t += frameTime)
        {
            FrameLoop.Tick(frameTime);
        }
    }
}
