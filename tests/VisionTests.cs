/*
 * Drives the altar's ocean vision frame by frame. Prepare loads the mod with one-second hours,
 * starts a world at a chosen day and hour and hangs fish on the altar hooks, and Run then advances
 * FrameLoop in 0.05-second ticks while an optional probe reads the vision's weather. The
 * interaction tests check the sacrifice and the start and end of a vision, and the forecast test
 * calls WeatherForecast directly. Record plays one long vision once into the static Recording, and
 * the later tests filter its frames, mostly through HourEnds, to check rain, fog, wind, sky, sea,
 * sail and sound against each hour's weather.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Thoracle;
using UnityEngine;
using Xunit;

public class VisionTests
{
    GameObject altar;
    Player player;

    // A world at that day and hour, with hour-long vision steps of one second and fish of that worth on the hooks.
    void Prepare(int day, int hour, params int[] qualities)
    {
        Game.LoadMod("[General]\nvisionLength = 1\n");
        player = Game.Start(day, hour);
        altar = Game.PlaceAltar();
        // Hook i gets the fish named Fish(i + 1), so qualities 3, 3, 1 hang Fish1, Fish2 and Fish3
        // of those qualities on hooks 0 to 2.
        for (int i = 0; i < qualities.Length; i++)
        {
            Game.Hook(altar, i).UseItem(player, Game.Give(player, "Fish" + (i + 1), qualities[i]));
        }
    }

    /// <summary>
    /// GetComponent gives null when the controller is absent, which is why Run checks it before
    /// probing.
    /// </summary>
    VisionControllerOcean Vision => altar.GetComponent<VisionControllerOcean>();

    Transform Child(Registry.ChildObject child) => TransformUtility.FindRecursive(altar.transform, Registry.GetChildName(child));

    float Rate(Registry.ChildObject child)
    {
        ParticleSystem ps = Child(child).GetComponent<ParticleSystem>();
        // A disabled or stopped system counts as rate 0, so an effect that is switched off doesn't
        // report its configured rate.
        return ps.emission.enabled && ps.isPlaying ? ps.emission.rateOverTime.constant : 0f;
    }

    // Runs the frames of the vision, handing each frame's weather to the probe.
    void Run(float seconds, Action<Weather> probe = null)
    {
        // Float steps make the tick count about seconds / 0.05, possibly one more; the probe only
        // sees frames while a vision is active.
        for (float t = 0f; t < seconds; t += 0.05f)
        {
            FrameLoop.Tick(0.05f);
            if (probe != null && Vision != null && Vision.IsVisionActive())
            {
                probe(Vision.GetWeather());
            }
        }
    }

    [Fact]
    public void HoldingUseSacrificesTheFishAndShowsTheComingHoursUntilTheVisionEnds()
    {
        Prepare(4, 1, 1, 2);
        Material sphere = altar.GetComponent<MeshRenderer>().sharedMaterial;
        // One frame first, so the hung fish's scale is read before the sacrifice changes it.
        Run(0.05f);
        Vector3 hung = altar.GetComponent<ThoracleAltar>().m_attachPoints[1].Find("Visual_Fish2").localScale;
        // The second argument is the hold flag; fish of qualities 1 and 2 are accepted here, while
        // qualities 1 and 1 are refused in the next test.
        Assert.True(altar.GetComponent<ThoracleAltar>().Interact(player, true, false));
        Run(0.2f);
        Assert.NotNull(altar.transform.Find("fx_Lightning(Clone)"));
        // The lightning clone is at half scale while the fx_Lightning prefab keeps scale one, so
        // only the instance is scaled.
        Assert.Equal(Vector3.one * 0.5f, altar.transform.Find("fx_Lightning(Clone)").localScale);
        Assert.Equal(Vector3.one, ZNetScene.instance.GetPrefab("fx_Lightning").transform.localScale);
        Transform fish = altar.GetComponent<ThoracleAltar>().m_attachPoints[1].Find("Visual_Fish2");
        Assert.True(fish.localScale.x < hung.x);
        Assert.NotEqual(Color.black, fish.GetComponentInChildren<MeshRenderer>().material.GetColor("_EmissionColor"));

        var hours = new List<float>();
        Run(1.5f);
        // All nine hooks, 0 to 8, must be empty once the sacrifice has run.
        Assert.All(Enumerable.Range(0, 9), i => Assert.Equal("", altar.GetComponent<ThoracleAltar>().GetAttachedItem(i)));
        Assert.True(Vision.IsVisionActive());
        Assert.Equal(0f, sphere.GetColor("_Color").a);
        Assert.True(Child(Registry.ChildObject.MiniKarve).gameObject.activeInHierarchy);
        // Every renderer of the shared Karve prefab keeps karve_wood at render queue 2000, so
        // building the miniature left the prefab's materials as they were.
        Assert.All(ZNetScene.instance.GetPrefab("Karve").GetComponentsInChildren<MeshRenderer>(true), r => Assert.Equal(("karve_wood", 2000), (r.sharedMaterial.name, r.sharedMaterial.renderQueue)));
        Assert.Equal(0.01f, Child(Registry.ChildObject.MiniKarve).GetComponentInChildren<LineRenderer>(true).startWidth);
        // On water without noise waves the karve floats level, on its course.
        Transform pivot = Child(Registry.ChildObject.ShipPivot);
        // The expected rotation is pure yaw taken from the bow's x and z, so any pitch or roll
        // above 0.01 degrees fails.
        Vector3 bow = pivot.localRotation * Vector3.forward;
        altar.GetComponent<Ocean>().UpdateKarvePosition(pivot.gameObject, Time.time);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0f, Mathf.Atan2(bow.x, bow.z) * Mathf.Rad2Deg, 0f), pivot.localRotation) < 0.01f);
        // Adding 0.01 before Floor counts an hour that lands just under a whole number, such as
        // 4.9999, as 5.
        Run(10f, w => hours.Add(Mathf.Floor(w.GetCurrentDayFraction() * 24f + 0.01f)));

        // Distinct keeps first-seen order, so this also checks that the hours run upward: nine
        // hours from 02:00, the hour after the 01:00 start, through 10:00.
        Assert.Equal(new float[] { 2, 3, 4, 5, 6, 7, 8, 9, 10 }, hours.Distinct());
        Assert.False(Vision.IsVisionActive());
        Assert.Equal(1f, sphere.GetColor("_Color").a);
        foreach (var hidden in new[] { Registry.ChildObject.Atmosphere, Registry.ChildObject.StarField, Registry.ChildObject.Clouds, Registry.ChildObject.OceanSurface,
            Registry.ChildObject.OceanCup, Registry.ChildObject.Rain, Registry.ChildObject.Wind, Registry.ChildObject.Fog })
        {
            Assert.False(Child(hidden).gameObject.activeSelf);
        }
        Assert.All(altar.GetComponentsInChildren<AudioSource>(true).Where(a => a.loop), a => Assert.False(a.isPlaying));
        Assert.NotEqual("", altar.GetComponent<ThoracleAltar>().GetHoverText());
    }

    [Fact]
    public void UsingWithoutHoldingWithTooFewFishOrDuringAVisionStartsNothing()
    {
        Prepare(3, 10, 1, 1);
        ThoracleAltar thoracle = altar.GetComponent<ThoracleAltar>();
        // Two fish of quality 1 are refused even while holding.
        Assert.False(thoracle.Interact(player, true, false));
        Game.Hook(altar, 2).UseItem(player, Game.Give(player, "Fish3"));
        // With the third fish hung, a use without holding still starts nothing, and the fish stays
        // on its hook.
        Assert.False(thoracle.Interact(player, false, false));
        Run(3f);
        Assert.False(Vision.IsVisionActive());
        Assert.Equal("Fish3", thoracle.GetAttachedItem(2));

        Assert.True(thoracle.Interact(player, true, false));
        Run(3f);
        Assert.True(Vision.IsVisionActive());
        // Fish hung during a running vision stay put: a held use is refused, and hook 0 still
        // holds Fish5 a second later.
        for (int i = 0; i < 3; i++)
        {
            Game.Hook(altar, i).UseItem(player, Game.Give(player, "Fish5"));
        }
        Assert.False(thoracle.Interact(player, true, false));
        Run(1f);
        Assert.Equal("Fish5", thoracle.GetAttachedItem(0));
    }

    [Fact]
    public void TheForecastFollowsTheWeightedEnvironmentsIsFixedForItsHourAndKeepsTheTimeOfDay()
    {
        Game.Start();
        // The same arguments twice must give the same types and winds, so a forecast hour is fixed
        // and not drawn afresh per call.
        var first = WeatherForecast.GetForecast(4, 20, 54, Heightmap.Biome.Ocean, Vector3.zero);
        var again = WeatherForecast.GetForecast(4, 20, 54, Heightmap.Biome.Ocean, Vector3.zero);
        Assert.Equal(first.Select(w => (w.weatherConditionType, w.WindDirection, w.WindIntensity)), again.Select(w => (w.weatherConditionType, w.WindDirection, w.WindIntensity)));
        // Entry i falls at hour (20 + i) % 24, so entry 4 is 00:00 of the next day at fraction 0.
        Assert.All(first.Select((w, i) => (w.simulatedDayFraction, hour: (20 + i) % 24)), w => Assert.Equal(w.hour / 24f, w.simulatedDayFraction, 4));
        Assert.All(first, w => Assert.InRange(w.WindIntensity, w.setup.m_windMin, w.setup.m_windMax));

        // Single requires exactly one biome setup, the ocean's, after Game.Start.
        foreach (EnvEntry entry in EnvMan.instance.m_biomes.Single().m_environments)
        {
            // With Misty as the only nonzero weight, every hour must come out Misty, so an
            // environment of weight 0 is never chosen.
            entry.m_weight = entry.m_environment == "Misty" ? 1f : 0f;
        }
        Assert.All(WeatherForecast.GetForecast(4, 20, 54, Heightmap.Biome.Ocean, Vector3.zero),
            w => Assert.Equal(WeatherForecast.WeatherConditionType.Misty, w.weatherConditionType));

        // A Mountain setup holding only ThunderStorm shows that the biome argument selects whose
        // environments are drawn.
        var mountain = new BiomeEnvSetup { m_biome = Heightmap.Biome.Mountain };
        EnvSetup storm = EnvMan.instance.m_biomes.Single().m_environments.Single(e => e.m_environment == "ThunderStorm").m_env;
        mountain.m_environments.Add(new EnvEntry { m_environment = storm.m_name, m_env = storm, m_weight = 1f });
        EnvMan.instance.m_biomes.Add(mountain);
        Assert.All(WeatherForecast.GetForecast(4, 20, 6, Heightmap.Biome.Mountain, Vector3.zero),
            w => Assert.Equal(WeatherForecast.WeatherConditionType.Thunderstorm, w.weatherConditionType));
    }

    // What the vision shows each frame from day 4, 02:00, for 21 hours: misty until 10:00, clear, then a thunderstorm from 20:00.
    class Frame
    {
        public float Hour, Wind, Rain, Fog, WindStreaks, Stars, SunY, Flash, SailHeight, Waves, WindVolume;
        public WeatherForecast.WeatherConditionType Type;
        public Vector3 WindDirection;
        public Vector2 CloudOffset;
        public string AmbientLoop;
        public List<string> Sounds;
        public bool RainInside;
    }

    /// <summary>
    /// xUnit creates a new class instance per test, so the recording lives in a static Lazy and is
    /// made once, from its own instance, for every test that reads it.
    /// </summary>
    static readonly Lazy<List<Frame>> Recording = new Lazy<List<Frame>>(() => new VisionTests().Record());

    List<Frame> Record()
    {
        // Qualities 3, 3 and 1 start the vision, and 1.7 seconds covers the sacrifice so sampling
        // begins inside the vision.
        Prepare(4, 1, 3, 3, 1);
        altar.GetComponent<ThoracleAltar>().Interact(player, true, false);
        Run(1.7f);
        var frames = new List<Frame>();
        Material atmosphere = Child(Registry.ChildObject.Atmosphere).GetComponent<MeshRenderer>().sharedMaterial;
        Material stars = Child(Registry.ChildObject.StarField).GetComponent<MeshRenderer>().sharedMaterial;
        Material clouds = Child(Registry.ChildObject.Clouds).GetComponent<MeshRenderer>().sharedMaterial;
        MeshFilter surface = Child(Registry.ChildObject.OceanSurface).GetComponent<MeshFilter>();
        Boat boat = Child(Registry.ChildObject.OceanSurface).GetComponent<Boat>();
        ParticleSystem rain = Child(Registry.ChildObject.Rain).GetComponent<ParticleSystem>();
        Run(22f, w =>
        {
            // The buffer is sized to the live particle count so GetParticles fills it with just
            // the current drops.
            var particles = new ParticleSystem.Particle[rain.particleCount];
            rain.GetParticles(particles);
            float[] heights = surface.sharedMesh.vertices.Select(v => v.y).ToArray();
            // RainInside holds when every drop lies within 0.98 of the altar's centre and not
            // below the vision's horizon; Waves is the spread between the highest and lowest
            // surface vertex; SailHeight is the sail bottom in the mast's local space.
            frames.Add(new Frame
            {
                Hour = w.GetCurrentDayFraction() * 24f, Type = w.weatherType, WindDirection = w.InterpolatedWindDirection, Wind = w.InterpolatedWindIntensity,
                Rain = Rate(Registry.ChildObject.Rain), Fog = Rate(Registry.ChildObject.Fog), WindStreaks = Rate(Registry.ChildObject.Wind),
                Stars = stars.GetFloat("_Exposure"), SunY = atmosphere.GetVector("_SunDir").y, Flash = atmosphere.GetFloat("_LightningFlash"),
                CloudOffset = clouds.GetVector("_UVOffset"),
                SailHeight = boat.m_mastObject.transform.InverseTransformPoint(boat.m_sailBottomTransform.position).y,
                Waves = heights.Max() - heights.Min(),
                AmbientLoop = altar.transform.Find("ambient_loop").GetComponent<AudioSource>().clip?.name,
                WindVolume = altar.transform.Find("wind_loop").GetComponent<AudioSource>().volume,
                Sounds = altar.GetComponentsInChildren<ZSFX>().Select(z => z.transform.parent.name + "/" + z.name).ToList(),
                RainInside = particles.All(p => p.position.magnitude <= 0.98f && p.position.y >= Vision.GetHorizon())
            });
        });
        return frames;
    }

    // The frames that close each hour, when it shows its own weather.
    static IEnumerable<Frame> HourEnds(Func<Frame, bool> which)
    {
        // Hour % 1 above 0.9 keeps the last tenth of each hour, so 5.93 counts and 5.5 does not;
        // with one-second hours and 0.05-second frames that is about two frames per hour.
        return Recording.Value.Where(f => f.Hour % 1f > 0.9f && which(f));
    }

    [Fact]
    public void RainFogAndWindFollowTheWeatherOfTheHour()
    {
        // Misty hours have no rain, and fog at 87.5 before 06:00 and at 175 after.
        Assert.All(HourEnds(f => f.Type == WeatherForecast.WeatherConditionType.Misty), f => Assert.Equal((0f, f.Hour < 6f ? 87.5f : 175f), (f.Rain, f.Fog)));
        Assert.All(HourEnds(f => f.Type == WeatherForecast.WeatherConditionType.Clear && f.Hour > 12f), f => Assert.Equal((0f, 0f), (f.Rain, f.Fog)));
        Assert.All(HourEnds(f => f.Type == WeatherForecast.WeatherConditionType.Thunderstorm && f.Hour > 21f), f => Assert.Equal((1000f, 0f), (f.Rain, f.Fog)));
        // Wind streaks emit at ten times the wind intensity, so wind 0.4 gives 4; hours with wind
        // below 0.05 are not checked.
        Assert.All(HourEnds(f => f.Wind >= 0.05f), f => Assert.Equal(10f * f.Wind, f.WindStreaks, 3));
        Assert.Contains(Recording.Value, f => f.Rain > 0f);
        // Every recorded frame, not only hour ends, must keep all rain drops inside.
        Assert.All(Recording.Value, f => Assert.True(f.RainInside));
    }

    [Fact]
    public void TheSkyShowsTheHourAndTheStorm()
    {
        // Before 03:30 the stars show at exposure 2.5 with the sun below the horizon; between
        // 11:00 and 15:00 they are off and the sun is up.
        Assert.All(HourEnds(f => f.Hour < 3.5f), f => Assert.Equal((2.5f, true), (f.Stars, f.SunY < 0f)));
        Assert.All(HourEnds(f => f.Hour > 11f && f.Hour < 15f), f => Assert.Equal((0f, true), (f.Stars, f.SunY > 0f)));
        Assert.DoesNotContain(Recording.Value, f => f.Hour < 20f && f.Flash > 0f);
        Assert.Contains(Recording.Value, f => f.Type == WeatherForecast.WeatherConditionType.Thunderstorm && f.Flash > 0.9f);
        // Between consecutive frames the cloud offset must move against or across the wind's
        // horizontal direction; a positive dot product with the wind's x and z fails.
        for (int i = 1; i < Recording.Value.Count; i++)
        {
            Vector2 moved = Recording.Value[i].CloudOffset - Recording.Value[i - 1].CloudOffset;
            Assert.True(Vector2.Dot(moved, new Vector2(Recording.Value[i].WindDirection.x, Recording.Value[i].WindDirection.z)) <= 0f);
        }
    }

    [Fact]
    public void TheSeaRisesWithTheWindAndTheKarveReefsItsSailInTheStorm()
    {
        // The smallest storm swell must exceed twice the largest misty one.
        float calm = HourEnds(f => f.Type == WeatherForecast.WeatherConditionType.Misty).Max(f => f.Waves);
        float storm = HourEnds(f => f.Type == WeatherForecast.WeatherConditionType.Thunderstorm && f.Hour > 21f).Min(f => f.Waves);
        Assert.True(storm > 2f * calm);
        // The sail bottom sits at 1 in clear weather and at 3 when reefed in the storm, within two
        // decimals.
        float full = HourEnds(f => f.Type == WeatherForecast.WeatherConditionType.Clear && f.Hour > 12f).First().SailHeight;
        float reefed = HourEnds(f => f.Type == WeatherForecast.WeatherConditionType.Thunderstorm && f.Hour > 21f).Last().SailHeight;
        Assert.Equal(1f, full, 2);
        Assert.Equal(3f, reefed, 2);

        var weather = new Weather { InterpolatedWindDirection = Vector3.right };
        // The HourEnds calls above have already built the recording, so changing the offset here
        // doesn't alter it.
        Game.LoadMod("[General]\ncourseOffset = 30\n");
        // Wind along +x with courseOffset 30 must give a course angle of 120 degrees.
        Assert.Equal(120f, Ocean.CalculateKarveCourseAngle(weather), 3);
    }

    [Fact]
    public void TheSoundFollowsTheWeatherAndTheTimeOfDay()
    {
        Assert.All(HourEnds(f => f.Hour < 10f), f => Assert.Equal("amb_misty", f.AmbientLoop));
        Assert.All(HourEnds(f => f.Hour > 21f), f => Assert.Equal("amb_thunderstorm", f.AmbientLoop));
        // Storm hours must average a louder wind loop than the misty morning.
        Assert.True(HourEnds(f => f.Hour > 21f).Average(f => f.WindVolume) > HourEnds(f => f.Hour < 10f).Average(f => f.WindVolume));
        // Each one-shot is paired with its frame's hour and weather; First then picks the earliest
        // frame it appears in.
        var sounds = Recording.Value.SelectMany(f => f.Sounds.Select(s => (f.Hour, f.Type, s))).ToList();
        var seagull = sounds.First(s => s.s == "SeagullDecoration/sfx_seagull_idle(Clone)");
        Assert.Equal(WeatherForecast.WeatherConditionType.Clear, seagull.Type);
        Assert.InRange(seagull.Hour, 11f, 18f);
        var thunder = sounds.First(s => s.s == "$Thoracle_Piece_Altar(Clone)/sfx_distant thunder(Clone)");
        Assert.Equal(WeatherForecast.WeatherConditionType.Thunderstorm, thunder.Type);
        var serpent = sounds.First(s => s.s == "SerpentDecoration/sfx_serpent_alerted(Clone)");
        Assert.Equal(WeatherForecast.WeatherConditionType.Thunderstorm, serpent.Type);
        Assert.InRange(serpent.Hour, 20f, 23f);
        // No one-shot may play in any misty frame.
        Assert.DoesNotContain(sounds, s => s.Type == WeatherForecast.WeatherConditionType.Misty);
    }
}
