/*
 * Drives the altar piece end to end through the Game helper. Each test starts a world, places a
 * clone of the registered altar prefab and works on its SacrificeHook children. It then checks the
 * resulting ZDO fields, attach-point children, inventory and log lines. Hooks are found by
 * HookIndex through Game.Hook, and Game.Frames advances the frame loop so that delayed work, such
 * as removing a visual or destroying the piece, runs before the asserts. Tests run one after
 * another because the assembly turns off parallel runs, and each begins with Game.Start, which
 * loads the mod once and clears the shared Log.
 */
using System.Linq;
using Thoracle;
using UnityEngine;
using Xunit;

public class AltarTests
{
    [Fact]
    public void SetupLocationsRegistersTheAltarOnceAndPlacedAltarsWakeWithTheirOwnHooks()
    {
        Game.Start();
        // The Single asserts that follow check that registering through SetupLocations leaves the
        // prefab exactly once in the hammer's piece table and once in m_prefabs.
        ZoneSystem.instance.SetupLocations();
        // Looks the prefab up by the stable hash of pieceName, the integer key form of GetPrefab,
        // while PlaceAltar uses the name form.
        GameObject prefab = ZNetScene.instance.GetPrefab(Thoracle.Thoracle.pieceName.GetStableHashCode());
        Assert.NotNull(prefab);
        PieceTable hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
        Assert.Single(hammer.m_pieces, p => p == prefab);
        Assert.Single(ZNetScene.instance.m_prefabs, p => p == prefab);
        Assert.Equal("$Thoracle_Piece_Altar", prefab.GetComponent<Piece>().m_name);
        Assert.Equal(Piece.PieceCategory.Misc, prefab.GetComponent<Piece>().m_category);
        // Transform.Find with a plain name searches only direct children, so each part must sit
        // right under the prefab root; the (Clone) suffix on hoop shows that the hoop is an
        // instantiated copy.
        foreach (string part in new[] { "LowerPerthroCentralBeam", "LowerPerthroLeftArm", "LowerPerthroRightArm", "VerticalPerthroLowerBackPole",
            "VerticalPerthroTopHorizontalFront", "hoop(Clone)", "SeagullDecoration", "SerpentDecoration" })
        {
            Assert.NotNull(prefab.transform.Find(part));
        }
        // Nine hooks with indices 0 to 8, compared in child order; passing true also counts
        // inactive hooks.
        Assert.Equal(Enumerable.Range(0, 9), prefab.GetComponentsInChildren<SacrificeHook>(true).Select(h => h.HookIndex));
        // Building the piece under an inactive parent must leave no hoop or offeringStandTemplate
        // at the scene root, and FindObjectsOfTypeAll also sees inactive objects, so any leftover
        // template would be found.
        var container = new GameObject("container");
        container.SetActive(false);
        Thoracle.Thoracle.CreateThoracle().GetPieceObject(container.transform);
        Assert.DoesNotContain(Resources.FindObjectsOfTypeAll<GameObject>(), g => g.transform.parent == null && (g.name == "hoop" || g.name == "offeringStandTemplate"));

        // The placed clone gets its own ZDO while the prefab has none, so hook state written later
        // belongs to the instance.
        GameObject altar = Game.PlaceAltar();
        Assert.Equal("$Thoracle_Piece_Altar(Clone)", altar.name);
        Assert.NotNull(altar.GetComponent<ZNetView>().GetZDO());
        Assert.Null(prefab.GetComponent<ZNetView>().GetZDO());
        ThoracleAltar placed = altar.GetComponent<ThoracleAltar>();
        // Every hook in the clone points at the clone's ThoracleAltar, not at the prefab's, and
        // every attach point is parented to the clone root.
        Assert.All(altar.GetComponentsInChildren<SacrificeHook>(), h => Assert.Same(placed, h.ParentAltar));
        Assert.All(placed.m_attachPoints, p => Assert.Same(altar.transform, p.parent));
    }

    [Fact]
    public void FishHangOnEmptyHooksWithTheirQualityAndOtherItemsAreRefused()
    {
        Player player = Game.Start();
        GameObject altar = Game.PlaceAltar();
        ThoracleAltar thoracle = altar.GetComponent<ThoracleAltar>();
        // The third argument of Give is quality and the fourth is count: two perch at quality 1
        // and one pike at quality 3.
        ItemDrop.ItemData perch = Game.Give(player, "Fish1", 1, 2);
        ItemDrop.ItemData pike = Game.Give(player, "Fish2", 3);
        ItemDrop.ItemData wood = Game.Give(player, "Wood");

        // Hanging a fish takes one item from its stack, so the perch stack goes from 2 to 1 and
        // the single pike leaves the inventory.
        Assert.True(Game.Hook(altar, 0).UseItem(player, perch));
        Assert.True(Game.Hook(altar, 4).UseItem(player, pike));
        Assert.Equal(1, perch.m_stack);
        Assert.DoesNotContain(pike, player.GetInventory().GetAllItems());
        // Hook state lives in the altar's ZDO under the keys Hook_<index>_Item and
        // Hook_<index>_Quality.
        ZDO zdo = altar.GetComponent<ZNetView>().GetZDO();
        Assert.Equal("Fish2", zdo.GetString("Hook_4_Item"));
        Assert.Equal(3, zdo.GetInt("Hook_4_Quality"));

        // Each hung fish shows as a child named Visual_<prefab> under its hook's attach point.
        Transform perchVisual = thoracle.m_attachPoints[0].Find("Visual_Fish1");
        Transform pikeVisual = thoracle.m_attachPoints[4].Find("Visual_Fish2");
        // At quality 3 the pike's X offset is 0.043 + 2 × 0.0096 = 0.0622, and its scale is 0.5 ×
        // 0.9 × 1.44 = 0.648, turned -90° about X and 180° about Y; the quality-1 perch has a
        // plain 0.5 scale.
        Assert.Equal(new Vector3(0.033f, 0.040f, 0.085f), perchVisual.localPosition);
        Assert.Equal(Vector3.one * 0.5f, perchVisual.localScale);
        Assert.Equal(new Vector3(0.043f + 2 * 0.0096f, 0.087f, 0.094f), pikeVisual.localPosition);
        Assert.Equal(Vector3.one * 0.5f * 0.9f * 1.44f, pikeVisual.localScale);
        Assert.Equal(Quaternion.Euler(-90f, 180f, 0f), pikeVisual.localRotation);
        // The visual carries no ItemDrop and no Rigidbody, so it is neither a world item nor
        // driven by physics.
        Assert.Null(pikeVisual.GetComponent<ItemDrop>());
        Assert.Null(pikeVisual.GetComponent<Rigidbody>());

        // Wood is refused because it is not a fish, and the perch is refused because hook 0 is
        // taken; the inventory keeps both, and the empty hook's item string stays empty.
        Assert.False(Game.Hook(altar, 1).UseItem(player, wood));
        Assert.False(Game.Hook(altar, 0).UseItem(player, perch));
        Assert.Contains(wood, player.GetInventory().GetAllItems());
        Assert.Equal(1, perch.m_stack);
        Assert.Equal("", zdo.GetString("Hook_1_Item"));
    }

    [Fact]
    public void TakingAFishBackReturnsItsQualityUnlessTheInventoryIsFull()
    {
        Player player = Game.Start();
        GameObject altar = Game.PlaceAltar();
        Game.Hook(altar, 2).UseItem(player, Game.Give(player, "Fish12", 2));
        Assert.False(Game.Hook(altar, 3).Interact(player, false, false));

        // Taking a fish back returns an item with the prefab and quality that were hung, and
        // clears the hook's attached item to the empty string.
        Assert.True(Game.Hook(altar, 2).Interact(player, false, false));
        ItemDrop.ItemData back = Assert.Single(player.GetInventory().GetAllItems());
        Assert.Equal(("Fish12", 2), (back.m_dropPrefab.name, back.m_quality));
        Assert.Equal("", altar.GetComponent<ThoracleAltar>().GetAttachedItem(2));
        // The visual is gone only after frames run; 0.1 s at 0.05 s per frame is two ticks.
        Game.Frames(0.1f);
        Assert.Null(altar.GetComponent<ThoracleAltar>().m_attachPoints[2].Find("Visual_Fish12"));

        Game.Hook(altar, 2).UseItem(player, back);
        // Fills every free slot with maces so that the returned fish has nowhere to go.
        while (player.GetInventory().HaveEmptySlot())
        {
            Game.Give(player, "MaceSilver");
        }
        // With a full inventory, taking the fish fails, a center message says so and the fish
        // stays on the hook; a hold interaction on the hook returns false as well.
        Assert.False(Game.Hook(altar, 2).Interact(player, false, false));
        Assert.Contains("Log: [MessageHud Center] Inventory full", Game.Log);
        Assert.Equal("Fish12", altar.GetComponent<ThoracleAltar>().GetAttachedItem(2));
        Assert.False(Game.Hook(altar, 2).Interact(player, true, false));
    }

    [Fact]
    public void HoverTextsFollowTheFishOnTheHooks()
    {
        Player player = Game.Start();
        GameObject altar = Game.PlaceAltar();
        ThoracleAltar thoracle = altar.GetComponent<ThoracleAltar>();
        Game.Hook(altar, 0).UseItem(player, Game.Give(player, "Fish3"));
        Game.Hook(altar, 1).UseItem(player, Game.Give(player, "Fish5"));
        // With two fish the altar asks for at least three, a filled hook shows its fish's name and
        // an empty hook shows only the altar title.
        Assert.Equal("Thor's Altar\n Hang at least three fish on the hooks", thoracle.GetHoverText());
        Assert.Equal("Fish3", Game.Hook(altar, 0).GetHoverText());
        Assert.Equal("Thor's Altar", Game.Hook(altar, 2).GetHoverText());

        Game.Hook(altar, 2).UseItem(player, Game.Give(player, "Fish4_cave"));
        // A third fish turns the prompt into the hold-E offering; holding starts it, and after
        // three seconds of frames the altar's hover text is empty.
        Assert.Equal("Thor's Altar\n[<color=yellow><b>Hold E</b></color>] Offer the fish to Thor", thoracle.GetHoverText());
        thoracle.Interact(player, true, false);
        Game.Frames(3f);
        Assert.Equal("", thoracle.GetHoverText());
    }

    [Fact]
    public void DestroyingTheAltarDropsEachFishWithItsQuality()
    {
        Player player = Game.Start();
        GameObject altar = Game.PlaceAltar();
        // Fish7 at quality 4 hangs on hook 1 and Fish9 at quality 1 on hook 6; hook 6's world
        // position is kept to compare with where its drop lands.
        Game.Hook(altar, 1).UseItem(player, Game.Give(player, "Fish7", 4));
        Game.Hook(altar, 6).UseItem(player, Game.Give(player, "Fish9"));
        Vector3 hook6 = altar.GetComponent<ThoracleAltar>().m_attachPoints[6].position;

        // One 60-point blunt hit leaves the altar standing with no drops; the != null check uses
        // Unity's overload, which turns false once the object is destroyed.
        altar.GetComponent<IDestructible>().Damage(new HitData { m_damage = { m_blunt = 60f } });
        Game.Frames(0.1f);
        Assert.True(altar != null);
        Assert.Empty(Drops());

        // The second hit destroys the altar, and the fish drop in hook order with their qualities,
        // Fish9 exactly at hook 6's attach point.
        altar.GetComponent<IDestructible>().Damage(new HitData { m_damage = { m_blunt = 60f } });
        Game.Frames(0.1f);
        Assert.True(altar == null);
        Assert.Equal(new[] { ("Fish7(Clone)", 4), ("Fish9(Clone)", 1) }, Drops().Select(d => (d.name, d.m_itemData.m_quality)));
        Assert.Equal(hook6, Drops()[1].transform.position);

        // An empty altar destroyed by a 500-point chop hit adds no drop, so the count stays at the
        // two fish.
        GameObject empty = Game.PlaceAltar();
        empty.GetComponent<IDestructible>().Damage(new HitData { m_damage = { m_chop = 500f } });
        Game.Frames(0.1f);
        Assert.Equal(2, Drops().Length);
    }

    /// <summary>
    /// Counts loose drops only: instantiated ItemDrops at the scene root, which leaves out item
    /// prefabs and anything parented under a hook.
    /// </summary>
    static ItemDrop[] Drops()
    {
        return Resources.FindObjectsOfTypeAll<ItemDrop>().Where(d => d.name.EndsWith("(Clone)") && d.transform.parent == null).ToArray();
    }
}
