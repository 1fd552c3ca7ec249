/*
 * Exercises the Thoracle plugin end to end through the Game test harness. Each test loads or
 * starts the game, then reads the mod's results through its getters, the config file written to
 * disk, the Game.Log lines and private game fields reached with Traverse. The config tests rely on
 * LoadMod writing the clamped or default values back to the file that SavedConfig reads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Thoracle;
using UnityEngine;
using Xunit;

public class PluginTests
{
    /// <summary>
    /// Reads the config as written to disk, so assertions see what the mod saved and not only what
    /// it holds in memory.
    /// </summary>
    static string SavedConfig()
    {
        return File.ReadAllText(Path.Combine(Paths.ConfigPath, "Eldevia.Thoracle.cfg"));
    }

    [Fact]
    public void StartClampsTheUsersConfigSavesItAndPatchesTheGame()
    {
        // visionLength 9 and courseOffset -75 lie outside the accepted range and come back as 5
        // and -60.
        Game.LoadMod("[General]\nvisionLength = 9\ncourseOffset = -75\n");
        Assert.Equal(5, ThoracleMod.getHourLength());
        Assert.Equal(-60, ThoracleMod.GetCourseOffset());
        Assert.Contains("visionLength = 5", SavedConfig());
        Assert.Contains("courseOffset = -60", SavedConfig());
        Assert.Contains(Game.Log, l => l.Contains("Config-Pfad laut BepInEx: ") && l.Contains("Eldevia.Thoracle.cfg"));
        // Names are sorted before comparing, so Harmony's reporting order doesn't matter, but any
        // extra or missing patch fails.
        var patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).ToList();
        Assert.Equal(new[] { "Localization.SetupLanguage", "Player.AddKnownPiece", "Player.AddKnownRecipe", "Terminal.TryRunCommand",
            "Tutorial.Awake", "WearNTear.UpdateWear", "ZNetScene.RemoveObjects", "ZoneSystem.SetupLocations" }, patched.OrderBy(n => n));
    }

    [Fact]
    public void ValuesInsideTheRangeAreKeptAndWithoutAFileTheDefaultsAreWritten()
    {
        Game.LoadMod("[General]\nvisionLength = 1\ncourseOffset = 60\n");
        Assert.Equal(1, ThoracleMod.getHourLength());
        Assert.Equal(60, ThoracleMod.GetCourseOffset());
        // Called without config text, so visionLength falls back to 2 and courseOffset to 0, and
        // both are written out.
        Game.LoadMod();
        Assert.Equal(2, ThoracleMod.getHourLength());
        Assert.Equal(0, ThoracleMod.GetCourseOffset());
        Assert.Contains("visionLength = 2", SavedConfig());
        Assert.Contains("courseOffset = 0", SavedConfig());
    }

    [Fact]
    public void TheModsWordsComeOutInEnglish()
    {
        Game.Start();
        Assert.Equal("Thor's Altar", Localization.instance.Localize("$Thoracle_Piece_Altar"));
        foreach (string key in new[] { "Thoracle_Piece_Description", "Thoracle_Vision_Ready", "Thoracle_Vision_NotReady", "piece_thoracle",
            "tutorial_thoracle_guide_topic", "tutorial_thoracle_guide_label", "tutorial_thoracle_guide_text" })
        {
            // Any bracket in the localized text is taken as a key left untranslated.
            Assert.DoesNotContain("[", Localization.instance.Localize("$" + key));
        }
    }

    [Fact]
    public void ALanguageWithoutAFileFallsBackToEnglish()
    {
        PlayerPrefs.SetString("language", "Klingon");
        // The preference is restored in finally so a failing Start can't leave later tests in an
        // unknown language.
        try
        {
            Game.Start();
        }
        finally
        {
            PlayerPrefs.SetString("language", "English");
        }
        Assert.Contains("Warning: [Thoracle] Language 'Klingon' not found. Use Fallback (English).", Game.Log);
        Assert.Equal("Hang at least three fish on the hooks", Localization.instance.Localize("$Thoracle_Vision_NotReady"));
    }

    [Fact]
    public void TheGuideIsListedOnceAndShownWhenAPieceOrRecipeIsLearned()
    {
        Player player = Game.Start();
        Traverse.Create(Tutorial.instance).Method("Awake").GetValue();
        // Awake is invoked through Traverse, and Single fails on no guide entry as well as on two.
        Assert.Single(Tutorial.instance.m_texts, t => t.m_name == "thoracle_guide");

        player.AddKnownPiece(ZNetScene.instance.GetPrefab(Thoracle.Thoracle.pieceName).GetComponent<Piece>());
        Assert.Contains(Game.Log, l => l.StartsWith("Log: [Tutorial] Thor's Altar: Build Thor's altar"));
        HashSet<string> shown = Traverse.Create(player).Field<HashSet<string>>("m_shownTutorials").Value;
        Assert.Contains("thoracle_guide", shown);

        // Clearing the set shows the next assertion comes from the recipe, here an ordinary Wood
        // recipe, and not from the piece learned above.
        shown.Clear();
        player.AddKnownRecipe(new Recipe { m_item = ObjectDB.instance.GetItemPrefab("Wood").GetComponent<ItemDrop>() });
        Assert.Contains("thoracle_guide", shown);
    }

    [Fact]
    public void ResetThoracleForgetsOnlyTheModsKnowledgeAndSkipsTheConsole()
    {
        Player player = Game.Start();
        var texts = Traverse.Create(player).Field<Dictionary<string, string>>("m_knownTexts").Value;
        var recipes = Traverse.Create(player).Field<HashSet<string>>("m_knownRecipes").Value;
        var tutorials = Traverse.Create(player).Field<HashSet<string>>("m_shownTutorials").Value;
        // Mod entries are mixed with unrelated ones; only the thoracle entries should be removed.
        texts["$tutorial_thoracle_guide_label"] = "x";
        texts["$tutorial_other"] = "y";
        recipes.UnionWith(new[] { "$Thoracle_Piece_Altar", "$piece_thoracle", "$item_wood" });
        tutorials.UnionWith(new[] { "thoracle_guide", "hammer" });
        Terminal terminal = Resources.FindObjectsOfTypeAll<Terminal>().Last();

        terminal.TryRunCommand("ResetThoracle");
        Assert.Equal(new[] { "$tutorial_other" }, texts.Keys);
        Assert.Equal(new[] { "$item_wood" }, recipes);
        Assert.Equal(new[] { "hammer" }, tutorials);
        // The counts match the seeded data: one guide text, two mod recipes and one tutorial.
        Assert.Contains("Log: [MessageHud Center] Removed: |  1 known texts. |  2 known recipes |  1 known tutorials", Game.Log);
        // No Terminal line means the command was handled without being echoed; the help command
        // below shows other input still is.
        Assert.DoesNotContain(Game.Log, l => l.Contains("[Terminal]"));

        terminal.TryRunCommand("help");
        Assert.Contains("Log: [Terminal] > help", Game.Log);
    }
}
