// The host's part of the start: BepInEx's loader brings the mod into the stand-in game, the game starts a
// world with the altar placed in it, and a player acts, one line of standard input at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using Thoracle;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Game seconds per simulated frame. Wait runs one tick per 0.05 s, so "wait 1" gives about 20
    /// ticks, with the last one decided by float addition in its loop test.
    /// </summary>
    const float FrameTime = 0.05f;
    static Player player;
    static GameObject altar;
    /// <summary>
    /// These three fields carry PrintVisionHour's state between ticks. They hold the count of hours
    /// still to come as last seen (-1 when no vision runs), the clock hour being shown, and that
    /// hour's line, which is printed only once the hour has passed.
    /// </summary>
    static int lastHoursLeft = -1;
    static int hourLabel;
    static string lastHourLine;

    public static void Main(string[] args)
    {
        // The optional start day and hour default to 3 and 10. A non-number here throws before the
        // command loop, where nothing catches it.
        int day = args.Length > 0 ? int.Parse(args[0]) : 3;
        int hour = args.Length > 1 ? int.Parse(args[1]) : 10;
        // Plugins load before the world starts, and the prefab lookup below expects the altar to
        // be registered by then.
        Chainloader.LoadPlugins(typeof(ThoracleMod).Assembly);
        player = GameContent.StartWorld(day, hour);
        GameObject prefab = ZNetScene.instance.GetPrefab(Thoracle.Thoracle.pieceName);
        Console.WriteLine("Registered altar: " + prefab.name + ", on the Hammer: "
            + ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces.Contains(prefab));
        // Every command below acts on this one instance.
        altar = UnityEngine.Object.Instantiate(prefab, new Vector3(0f, 1f, 0f), Quaternion.identity);
        Console.WriteLine("Placed " + altar.name + " on day " + EnvMan.instance.GetDay() + " at " + Clock(EnvMan.instance.GetDayFraction()));
        Console.WriteLine("Commands: give <item> [quality] [count] | hang <item> <hook> | take <hook> | hold | use | hover | cmd <text> | learn | hit <damage> | wait <seconds> | tree | quit");
        string line;
        // The loop ends at end of input, or on a line that reads "quit" once trimmed.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine("> " + line);
            // Bad numbers, missing words and hook numbers out of range are reported, and the loop
            // goes on. An ArgumentException prints its own message; the other two print a generic
            // one. Other exceptions are not caught here.
            try
            {
                // Runs of spaces give no empty words, and a blank line gives an empty array, which
                // Run handles as the "" case.
                Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.WriteLine(e is ArgumentException ? e.Message : "Not understood: " + line);
            }
        }
    }

    static void Run(string[] words)
    {
        switch (words.Length > 0 ? words[0] : "")
        {
            case "give":
                // Quality and count both default to 1. "give Wood 2 10" asks for ten Wood of
                // quality 2.
                int quality = words.Length > 2 ? int.Parse(words[2]) : 1;
                int count = words.Length > 3 ? int.Parse(words[3]) : 1;
                ItemDrop.ItemData given = player.GetInventory().AddItem(words[1], count, quality, 0, 0L, "");
                Console.WriteLine(given == null ? "No such item or no room: " + words[1] : "Inventory: " + Inventory());
                break;
            case "hang":
                // Takes the first stack whose drop prefab has exactly this name, whatever its
                // quality.
                ItemDrop.ItemData item = player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab.name == words[1]);
                Console.WriteLine(item == null ? "Not in the inventory: " + words[1] : "Hung: " + Hook(int.Parse(words[2])).UseItem(player, item) + ", inventory: " + Inventory());
                break;
            case "take":
                Console.WriteLine("Taken: " + Hook(int.Parse(words[1])).Interact(player, false, false) + ", inventory: " + Inventory());
                break;
            case "hold":
            case "use":
                // The second argument is true only for "hold".
                Console.WriteLine("Altar used: " + altar.GetComponent<ThoracleAltar>().Interact(player, words[0] == "hold", false));
                break;
            case "hover":
                Console.WriteLine("Altar: " + altar.GetComponent<ThoracleAltar>().GetHoverText().Replace("\n", " | "));
                for (int i = 0; i < 9; i++)
                {
                    Console.WriteLine("Hook " + i + ": " + Hook(i).GetHoverText());
                }
                break;
            case "cmd":
                // The rest of the line, rejoined with single spaces, goes to the first Terminal
                // found.
                Resources.FindObjectsOfTypeAll<Terminal>()[0].TryRunCommand(string.Join(" ", words.Skip(1)));
                break;
            case "learn":
                player.AddKnownPiece(altar.GetComponent<Piece>());
                break;
            case "hit":
                var hit = new HitData();
                // Only blunt damage is set; the other damage types keep their defaults.
                hit.m_damage.m_blunt = float.Parse(words[1]);
                altar.GetComponent<IDestructible>().Damage(hit);
                // One frame lets removal and wear run, so a broken altar is gone before the check.
                // A destroyed Unity object then compares equal to null.
                Wait(FrameTime);
                Console.WriteLine(altar == null ? "The altar is destroyed." : "The altar stands.");
                break;
            case "wait":
                Wait(float.Parse(words[1]));
                break;
            case "tree":
                Console.Write(TransformUtility.PrintFullTree(altar.transform, false));
                break;
            case "":
                Console.WriteLine("Empty line.");
                break;
            default:
                Console.WriteLine("Unknown command: " + words[0]);
                break;
        }
    }

    /// <summary>
    /// Searches every child hook, inactive ones too. Numbers outside 0 to 8 throw an
    /// ArgumentException whose message Main prints. Single expects exactly one hook per index.
    /// </summary>
    static SacrificeHook Hook(int index)
    {
        if (index < 0 || index > 8)
        {
            throw new ArgumentException("No hook " + index + ", the hooks are 0 to 8.");
        }
        return altar.GetComponentsInChildren<SacrificeHook>(true).Single(h => h.HookIndex == index);
    }

    static string Inventory()
    {
        // Each stack shows as name, quality and count, for example "Wood q1 x10, Stone q2 x3".
        return string.Join(", ", player.GetInventory().GetAllItems().Select(i => i.m_dropPrefab.name + " q" + i.m_quality + " x" + i.m_stack));
    }

    static string Clock(float dayFraction)
    {
        // A day fraction of 0.4375 is 10.5 hours, printed "10:30". A fraction of 1 gives 24 hours,
        // which hh shows as "00".
        return TimeSpan.FromHours(dayFraction * 24).ToString(@"hh\:mm");
    }

    // Frames of game time, with the scene's object removal and the pieces' wear run as the game runs them.
    static void Wait(float seconds)
    {
        // t grows by FrameTime until it reaches seconds, so "wait 0.1" gives two ticks and "wait
        // 0" gives none.
        for (float t = 0f; t < seconds; t += FrameTime)
        {
            FrameLoop.Tick(FrameTime);
            // Each network view's ZDO, skipping views that have none, goes to RemoveObjects as the
            // first list, with an empty second list.
            List<ZDO> near = Resources.FindObjectsOfTypeAll<ZNetView>().Select(v => v.GetZDO()).Where(z => z != null).ToList();
            ZNetScene.instance.RemoveObjects(near, new List<ZDO>());
            // The loop walks a copy of the instance list, so it is not disturbed if an update
            // changes that list.
            foreach (WearNTear wear in WearNTear.GetAllInstances().ToList())
            {
                wear.UpdateWear(Time.time);
            }
            PrintVisionHour();
        }
    }

    // One line for each hour the vision shows: its clock hour, and the weather as the hour closes.
    static void PrintVisionHour()
    {
        // A destroyed altar, a missing vision component or a vision that is not running all leave
        // weather null and hoursLeft at -1.
        VisionControllerOcean vision = altar == null ? null : altar.GetComponent<VisionControllerOcean>();
        Weather weather = vision != null && vision.IsVisionActive() ? vision.GetWeather() : null;
        int hoursLeft = weather == null ? -1 : weather.followingWeatherConditions.Count;
        // A change in the count of following conditions is taken as a new hour, or as the vision
        // starting or ending. The line kept for the hour that ended is printed at that point.
        if (hoursLeft != lastHoursLeft)
        {
            if (lastHourLine != null)
            {
                Console.WriteLine(lastHourLine);
            }
            // A day fraction of 0.5417 gives 13.0, so the label is 13. A fraction of 0.99 gives
            // 23.76, which rounds to 24, and the modulo turns that into 0.
            hourLabel = weather == null ? 0 : Mathf.RoundToInt(weather.GetCurrentDayFraction() * 24f) % 24;
        }
        lastHoursLeft = hoursLeft;
        // The line is rebuilt on every tick, so it holds the weather of the hour's last tick. The
        // wind angle is signed about the up axis from +Z and runs from -180 to 180 degrees.
        lastHourLine = weather == null ? null : string.Format("Vision {0:00}:00 {1,-12} wind {2,4:0}° {3:0.00}  rain {4,6:0.0}  wind {5,5:0.0}  fog {6,5:0.0}",
            hourLabel, weather.weatherType, Vector3.SignedAngle(Vector3.forward, weather.InterpolatedWindDirection, Vector3.up), weather.InterpolatedWindIntensity,
            Rate(Registry.ChildObject.Rain), Rate(Registry.ChildObject.Wind), Rate(Registry.ChildObject.Fog));
    }

    static float Rate(Registry.ChildObject child)
    {
        // Finds the child anywhere under the altar by its Registry name.
        ParticleSystem particles = TransformUtility.FindRecursive(altar.transform, Registry.GetChildName(child)).GetComponent<ParticleSystem>();
        // Returns the constant of the rate-over-time curve, but only while emission is enabled and
        // the system plays; otherwise 0.
        return particles.emission.enabled && particles.isPlaying ? particles.emission.rateOverTime.constant : 0f;
    }
}
