// The start: plays the engine's part for the game scene. It creates what the scene would hold, wires it as the
// scene does, runs frames and prints what the screen would show. Art is blank placeholders.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Builds the scene, then the track and its pickables before the first frame. It then runs one
    /// simulated second as 60 frames of 1/60 s, turning the camera one degree about world up each
    /// frame (60 degrees in all), before printing what the scene holds.
    /// </summary>
    public static void Main()
    {
        var (camera, globe, track, builder, coinText) = GameScene.Create();
        builder.BuildTrack(false);
        track.SpawnPickables();
        for (int frame = 0; frame < 60; frame++)
        {
            camera.transform.Rotate(Vector3.up, 1f);
            Host.RunFrame(1f / 60f);
        }

        // blocks.First() and blocks.Last() below throw InvalidOperationException if the build made
        // no blocks.
        var blocks = track.GetComponentsInChildren<Block>();
        int Tagged(string tag) => GameObject.FindObjectsOfType<Transform>().Count(t => t.CompareTag(tag));
        Console.WriteLine($"Track: {blocks.Length} blocks built, from {blocks.First().transform.position} to {blocks.Last().transform.position}");
        Console.WriteLine($"Start block: {track.GetStartBlock().name}");
        Console.WriteLine($"Pickables: {Tagged("Fuel")} fuel, {Tagged("Coin")} coins placed");
        Console.WriteLine($"Fog: {RenderSettings.fogStartDistance} to {RenderSettings.fogEndDistance}, colour {RenderSettings.fogColor}");
        // The globe was deactivated in GameScene.Create, so true means the build or the frames set
        // it active; each part's local x prints with two decimals, in child order.
        Console.WriteLine($"Sky globe active: {globe.gameObject.activeSelf}, parallax x: {string.Join(", ", globe.GetComponentsInChildren<ParallaxPart>().Select(p => p.transform.localPosition.x.ToString("0.00")))}");
        Console.WriteLine($"Coins: {coinText.text}");
    }
}

// The objects the game scene holds, wired as the scene wires them.
public static class GameScene
{
    /// <summary>
    /// Creates the scene's objects and wires their references by hand; Start and Update wait for
    /// Host.RunFrame. Only the objects Main reads back are returned.
    /// </summary>
    public static (Camera camera, SkyGlobe globe, Track track, TrackBuilder builder, Text coinText) Create()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.farClipPlane = 300f;

        var globe = new GameObject("SkyGlobe").AddComponent<SkyGlobe>();
        globe.skyCameraTr = camera.transform;
        // speedMod becomes 1, 2 and 3, with x limits of -5 to 5; SetParent with false keeps these
        // local values rather than the world position.
        for (int i = 0; i < 3; i++)
        {
            var part = new GameObject("Parallax " + i).AddComponent<ParallaxPart>();
            part.transform.SetParent(globe.transform, false);
            (part.speedMod, part.xMin, part.xMax) = (i + 1, -5f, 5f);
        }
        // Deactivated after its parts exist, so Host.RunFrame, which walks only active objects,
        // skips the globe and its parts until something activates it.
        globe.gameObject.SetActive(false);
        var planet = new Sky.PlanetSetup
        {
            skyboxMaterial = new Material((Material)null) { name = "Skybox" },
            trackTexture = new Track.TextureSetup { textures = new Texture[] { new Texture2D(1, 1) }, color = Color.white, tiling = new Vector2(0.05f, 0.05f) },
            fogColor = new Color(0.4f, 0.5f, 0.7f),
            globes = new[] { globe },
        };
        new GameObject("Sky").AddComponent<Sky>().planets = new[] { planet };

        var track = new GameObject("Track").AddComponent<Track>();
        track.blockPrefab = MakeBlockPrefab();
        // MakePrefab takes these out of the scene, so only their clones take part in frames.
        track.fuelPrefab = Host.MakePrefab(new GameObject("Fuel") { tag = "Fuel" });
        track.coinPrefab = Host.MakePrefab(new GameObject("Coin") { tag = "Coin" });
        track.finishTextureSetup = new Track.TextureSetup { textures = new Texture[] { new Texture2D(1, 1) }, tiling = Vector2.one };
        track.randomGeometryMin = new Track.TrackGeometry { trackBoxSize = new Vector3(120f, 20f, 180f), trackWidth = 8f, maxTrackRoll = 5f };
        track.randomGeometryMax = new Track.TrackGeometry { trackBoxSize = new Vector3(160f, 40f, 220f), trackWidth = 12f, maxTrackRoll = 15f };
        track.randomPickables = new Track.PickablesSetup();
        var builder = new GameObject("TrackBuilder").AddComponent<TrackBuilder>();
        // The x curve starts at 0.5, dips to 0.3 at time 0.3, rises to 0.7 at 0.6 and ends at 0.5
        // at time 1.
        builder.curveSetup.x = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.3f, 0.3f), new Keyframe(0.6f, 0.7f), new Keyframe(1f, 0.5f));
        for (int i = 0; i < 4; i++) builder.curveSetup.x.SmoothTangents(i, 0f);

        new GameObject("AudioManager").AddComponent<AudioManager>();
        new GameObject("TimeInfo").AddComponent<TimeInfo>();
        var coinText = new GameObject("Coins").AddComponent<Text>();
        var money = new GameObject("MoneyManager").AddComponent<MoneyManager>();
        money.currencyTexts = new[] { coinText };
        money.levelCurrencyTexts = new[] { new GameObject("Level Coins").AddComponent<Text>() };
        money.freeMoneyOffers = new[] { new GameObject("Free Money Offer") };
        money.doubleCoinsOffers = new[] { new GameObject("Double Coins Offer") };
        money.rewardAudio = Sound("reward");
        var shop = new GameObject("ShopManager").AddComponent<ShopManager>();
        // One button per ItemsData unit, in unit order, because ShopManager.DefineCoinsButtons
        // indexes coinsButtons by the unit's position.
        shop.coinsButtons = ItemsData.Instance.units.Select(u => new GameObject("Buy " + u.name).AddComponent<Button>()).ToArray();
        // DefineCoinsButtons makes each button interactable only while the currency is at least
        // 100.
        shop.price = 100;
        var player = new GameObject("Player").AddComponent<PlayerController>();
        (player.balance, player.fuelPicked, player.coinPicked) = (ItemsData.Instance.units[0].balance, Sound("fuel"), Sound("coin"));
        player.gameObject.AddComponent<PlayerTriggerListener>();
        player.gameObject.AddComponent<TouchListener>();
        return (camera, globe, track, builder, coinText);
    }

    // A sound with a blank placeholder clip of the same name.
    static AudioComponent Sound(string name)
    {
        var sound = new GameObject(name).AddComponent<AudioComponent>();
        // One sample, one channel, at 1 Hz: a named clip with no sound.
        sound.clip = AudioClip.Create(name, 1, 1, 1, false);
        return sound;
    }

    // A blank placeholder slab on layer "Track": three columns (left, centre, right) by back and front, two vertices
    // each (lower, upper), the top faces in sub-mesh 0 and the bottom faces in sub-mesh 1.
    public static GameObject MakeBlockPrefab()
    {
        var block = new GameObject("Block");
        block.AddComponent<Block>();
        var slab = new GameObject("Slab") { layer = LayerMask.NameToLayer("Track") };
        slab.transform.SetParent(block.transform, false);
        // 2 rows (z) × 3 columns (x) × 2 layers (k) gives 12 vertices, at x = -1, 0 or 1, z = 0 or
        // 1, and height 0 or 0.1.
        var vertices = new Vector3[12];
        for (int z = 0; z < 2; z++)
            for (int x = 0; x < 3; x++)
                for (int k = 0; k < 2; k++)
                    vertices[(z * 3 + x) * 2 + k] = new Vector3(x - 1, k * 0.1f, z);
        int V(int z, int x, int k) => (z * 3 + x) * 2 + k;
        // Two quads per layer (columns 0 to 1 and 1 to 2), each as two triangles, gives 12 indices
        // for layer k.
        int[] Faces(int k) => Enumerable.Range(0, 2).SelectMany(x => new[] { V(0, x, k), V(1, x, k), V(1, x + 1, k), V(0, x, k), V(1, x + 1, k), V(0, x + 1, k) }).ToArray();
        var mesh = new Mesh { name = "Slab", vertices = vertices, subMeshCount = 2 };
        // Upper-layer faces (k = 1) go to sub-mesh 0 and lower-layer faces to sub-mesh 1, matching
        // the renderer's two materials in order.
        mesh.SetTriangles(Faces(1), 0);
        mesh.SetTriangles(Faces(0), 1);
        slab.AddComponent<MeshFilter>().sharedMesh = mesh;
        slab.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Material)null), new Material((Material)null) };
        return Host.MakePrefab(block);
    }
}
