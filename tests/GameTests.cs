/*
 * xUnit tests that play the example scene the way a user would, through Program.Execute, and check
 * positions, labels, counts and textures. Each test's constructor calls Program.Start, whose scene
 * load clears every object and coroutine the last test left, but the engine clock is static and
 * keeps running. That shared static state is why parallel runs are turned off. The helpers find
 * the game's components by type name in creation order, with the templates left out.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the example's scene with the user's commands.
public class GameTests {

    public GameTests() => Program.Start();

    static void Run(params string[] lines) {
        foreach (string line in lines) Program.Execute(line);
    }

    static T[] All<T>() => Program.FindAll(typeof(T).Name).Cast<T>().ToArray();
    static PlanetModel Model => All<PlanetModel>()[0];
    static string Text(string name) => GameObject.Find(name).GetComponent<TextMeshProUGUI>().text;
    static Texture2D Texture(Planet p) => p.GetComponent<Renderer>().material.mainTexture;
    static void At(string name, float x, float y, float z) => At(GameObject.Find(name).transform.localPosition, x, y, z);
    /// <summary>
    /// This is exact float equality. It holds after a finished move because Mathf.Lerp clamps t to
    /// 1, which leaves exactly the target.
    /// </summary>
    static void At(Vector3 v, float x, float y, float z) => Assert.Equal((x, y, z), (v.x, v.y, v.z));

    [Fact]
    public void StartNamesRowsAndPlacesOnePlanetAndThreeAsteroids() {
        Assert.Equal(new[] { "Atmosphere", "Hydrosphere", "Cryosphere", "Biosphere" }, All<PropertyDetails>().Select(d => d.GetComponent<TextMeshProUGUI>().text));
        Planet planet = Assert.Single(All<Planet>());
        At(planet.transform.localPosition, -40, 0, 0);
        Assert.InRange(planet.Size, 3, 8);
        Assert.Equal(new float[] { -40, -20, 0 }, All<Asteroid>().Select(a => a.transform.localPosition.x));
        Assert.Null(GameObject.Find("Orders Panel") ?? GameObject.Find("Inventory Panel"));
    }

    [Fact]
    public void SphereRowShowsItsShareInHelpUntilClosed() {
        // Asteroid 0 is expected to add 30 % water. Row 1 is Hydrosphere, PropType's second value,
        // so the help shows 0.3 * 100 as "30.0 %". Each wait 2 is 60 frames.
        Run("drag Asteroid 0 Planet 0", "click PropertyDetails 1", "wait 2");
        Assert.Equal(("Hydrosphere", "30.0 %"), (Text("Help Title Label"), Text("Details Label")));
        At("Help Panel", -75, -375, 0);
        Run("call PlanetProperties.Close false", "wait 2");
        At("Property Panel", -50, -50, 0);
        At("Help Panel", 100, -375, 0);
    }

    [Fact]
    public void PlanetMoverMovesTheCamera() {
        Run("call PlanetModel.ShowPlanetMover");
        Transform camera = GameObject.Find("Main Camera").transform;
        // The one frame after the call leaves the camera partway along its move, and the 30 frames
        // of wait 1 are expected to bring it to the target.
        Assert.InRange(camera.localPosition.x, -299, -1);
        Run("wait 1");
        At(camera.localPosition, -300, 0, 0);
        At(camera.localEulerAngles, 0, 107, 0);
    }

    [Fact]
    public void InventoryAndOrdersSwitch() {
        Run("call PlanetModel.Play", "call PlanetModel.NewPlanet", "call PlanetModel.ShowInventory false");
        Assert.NotNull(GameObject.Find("Orders Panel"));
        Assert.Null(GameObject.Find("Inventory Panel"));
        Run("call PlanetModel.ShowInventory true", "wait 2");
        Assert.Null(GameObject.Find("Orders Panel"));
        At(All<Planet>()[1].transform.localPosition, -20, 0, 0);
        At(All<Asteroid>()[2].transform.localPosition, 0, -20, 0);
        At("Main Camera", -20, -20, -150);
    }

    [Fact]
    public void ClickedPlanetIsViewedAndOthersHidden() {
        Run("call PlanetModel.NewPlanet", "click Planet 1", "wait 2");
        Planet[] planets = All<Planet>();
        At(planets[1].transform.localPosition, 0, 0, 0);
        Assert.Equal(planets[1].Name, Text("Name Label"));
        At("Main Camera", 0, 0, -32);
        Run("click Planet 1");
        Assert.False(planets[0].gameObject.activeSelf);
        Run("call PlanetModel.ShowInventory true");
        Assert.True(planets[0].gameObject.activeSelf);
    }

    [Fact]
    public void SurfaceFollowsThePlanet() {
        // wait 25 is 750 frames, after which the planet is expected to carry the level-2, 64-pixel
        // surface.
        Run("wait 25");
        Planet planet = All<Planet>()[0];
        Assert.Equal(64, Texture(planet).width);
        Run("drag Asteroid 0 Planet 0", "wait 12");
        Texture2D tex = Texture(planet);
        Assert.Equal((256, 256), (tex.width, tex.height));
        // Heights are uniform and orbit 100 freezes nothing, so hydro 0.3 should paint close to
        // 0.3 of the 65536 pixels blue; the range 0.28 to 0.32 allows for chance.
        int blue = Enumerable.Range(0, 65536).Count(i => tex.GetPixel(i % 256, i / 256).Equals(Color.blue));
        Assert.InRange(blue / 65536f, 0.28f, 0.32f);
    }

    [Fact]
    public void FlushDropsFullTextureQueuedForAnotherPlanet() {
        Run("call PlanetModel.NewPlanet", "wait 35");
        Planet a = All<Planet>()[0], b = All<Planet>()[1];
        Texture2D old = Texture(b);
        // b's full-detail request is queued first and a's right after it. The test expects b's
        // pending request to be dropped, so b keeps the same texture object.
        b.Select();
        a.Select();
        Run("wait 12");
        Assert.Same(old, Texture(b));
        Assert.Equal(256, Texture(a).width);
    }

    [Fact]
    public void TimewarpGrowsLifeOnLiquidWaterAndAir() {
        Run("click Planet 0");
        Planet p = All<Planet>()[0];
        (p.hydro, p.atmo) = (0.6f, 0.2f);
        Run("call PlanetProperties.Timewarp", "call PlanetProperties.Timewarp");
        // Each Timewarp moves bio half-way to min(0.6, 0.2) = 0.2: from 0 to 0.1, then to 0.15.
        Assert.Equal(0.15f, p.bio, 3);
        (p.bio, p.OrbitDistance) = (0, 1000);
        Run("call PlanetProperties.Timewarp");
        Assert.Equal((0.6f, 0f), (p.Ice, p.bio));
    }

    [Fact]
    public void SlidersSetTiltAndOrbitAndInfoFillsThemBack() {
        Run("click Planet 0", "slide Tilt Slider 23", "call PlanetProperties.SetAxialTilt Tilt Slider",
            "slide Orbit Slider 2.5", "call PlanetProperties.SetOrbitDistance Orbit Slider");
        Planet p = All<Planet>()[0];
        Assert.Equal(23, p.AxialTilt);
        // Slider value 2.5 is expected to mean an orbit of 10 to the 2.5, about 316.2.
        Assert.InRange(p.OrbitDistance, 316, 317);
        Run("slide Tilt Slider 0", "slide Orbit Slider 0", "call PlanetProperties.ShowInfo", "wait 2");
        Assert.Equal(23, GameObject.Find("Tilt Slider").GetComponent<Slider>().value);
        Assert.Equal(2.5f, GameObject.Find("Orbit Slider").GetComponent<Slider>().value, 3);
    }

    [Fact]
    public void AsteroidOntoPlanetAddsWaterAndAir() {
        Planet p = All<Planet>()[0];
        p.bio = 0.5f;
        Run("drag Asteroid 0 Planet 0");
        Assert.Equal((0.3f, 0.1f, 0f), (p.hydro, p.atmo, p.bio));
        Assert.Equal(2, All<Asteroid>().Length);
        Assert.Equal("Gained +30.0 % Water, +10.0 % Air", Text("Message Label"));
        Assert.Same(p, Model.GetSelectedPlanet());
    }

    [Fact]
    public void PlanetOntoPlanetMergesThem() {
        Run("call PlanetModel.NewPlanet");
        Planet a = All<Planet>()[0], b = All<Planet>()[1];
        (a.hydro, b.hydro, a.atmo, b.bio) = (0.2f, 0.6f, 0.4f, 0.5f);
        float volume = a.Volume + b.Volume;
        Run("drag Planet 0 Planet 1");
        Assert.Same(b, Assert.Single(All<Planet>()));
        // The expected shares are plain means, (0.2 + 0.6) / 2 and (0.4 + 0) / 2, whatever the
        // sizes, with life wiped. The volume tolerance is relative: 1e-4 of the sum.
        Assert.Equal((0.4f, 0.2f, 0f), (MathF.Round(b.hydro, 3), MathF.Round(b.atmo, 3), b.bio));
        Assert.Equal(volume, b.Volume, volume * 1e-4);
        Assert.Equal("Biosphere destroyed", Text("Message Label"));
    }

    [Fact]
    public void OrderRefusesPlanetBelowItAndTakesOneThatMeetsIt() {
        // A new planet's shares are all zero, below Order 0's 30 % water. After exactly 0.3 and
        // 0.1 are set, the >= checks in Order.Accept pass.
        Run("drag Planet 0 Order 0");
        Assert.Equal("Planet is not to specification", Text("Message Label"));
        Planet p = All<Planet>()[0];
        (p.hydro, p.atmo) = (0.3f, 0.1f);
        Run("drag Planet 0 Order 0", "wait 1");
        // Only "Order 2" is left, its label showing 50, 15 and 5 through F0, and Win takes the
        // capacity from 2 to 2.5.
        Assert.Equal("Water 50 %, Air 15 %, Life 5 %", Assert.Single(All<Order>()).GetComponent<TextMeshProUGUI>().text);
        Assert.NotSame(p, Assert.Single(All<Planet>()));
        Assert.Equal((2.5f, "Planet delivered"), (All<PopulationCounter>()[0].Capacity, Text("Message Label")));
    }

    [Fact]
    public void RefusedDragsDoNothing() {
        // An asteroid onto an asteroid, an asteroid onto an order and a planet onto an asteroid
        // are each expected to change nothing.
        Run("drag Asteroid 0 Asteroid 1", "drag Asteroid 0 Order 0", "drag Planet 0 Asteroid 0");
        Assert.Equal((3, 2), (All<Asteroid>().Length, All<Order>().Length));
        Assert.Null(Model.GetSelectedPlanet());
        Assert.Null(Text("Message Label"));
    }

    [Fact]
    public void PlayAddsPlanetsAndAsteroidsUpToFive() {
        Run("call PlanetModel.Play");
        Assert.Null(GameObject.Find("Main Menu Canvas") ?? GameObject.Find("Planet Template"));
        Assert.NotNull(GameObject.Find("Inventory Panel"));
        PopulationCounter counter = All<PopulationCounter>()[0];
        // Play is expected to speed growth up once, from 0.001 to 0.01.
        Assert.Equal(0.01f, counter.Growth, 5);
        Run("wait 41");
        Assert.Equal((2, 5), (All<Planet>().Length, All<Asteroid>().Length));
        Assert.All(All<Asteroid>(), a => Assert.True(a.gameObject.activeSelf));
        // At 0.01 a second the population would pass 2 billion about 100 seconds in, during the
        // next wait; a capacity of 100 keeps the round going.
        counter.Capacity = 100;
        Run("wait 200");
        Assert.Equal((5, 5), (All<Planet>().Length, All<Asteroid>().Length));
    }

    [Fact]
    public void RoundEndsWhenPopulationReachesCapacity() {
        PlanetModel model = Model;
        // At the default 0.001 a second, 1.999 reaches the capacity of 2 in about one second (30
        // frames), well within wait 2.
        All<PopulationCounter>()[0].Population = 1.999f;
        Run("wait 2");
        Assert.Equal("The home world is full", Text("Message Label"));
        At("Property Panel", 100, -50, 0);
        Run("wait 10");
        // The later wait is expected to bring a new PlanetModel instance, a single planet and the
        // main menu back.
        Assert.NotSame(model, Model);
        Assert.Single(All<Planet>());
        Assert.NotNull(GameObject.Find("Main Menu Canvas"));
    }
}
