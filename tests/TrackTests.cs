/*
 * xUnit tests that build a track through a fresh GameScene's builder, then check the resulting
 * Blocks, render settings, track queries, pickable spawning, vertex editing, sky globe following
 * and Block.Pair equality. Most tests go through the helper Hard, which builds the track from a
 * default CurveSetup, so exact numbers such as 174 blocks, start block 10 and pickable indices all
 * assume that fixed shape. TopEdge reads world-space edge vertices from a block mesh, and Tagged
 * finds pickables by tag. The globe tests move the camera and then call Host.RunFrame, so a frame
 * must run before any follow result is checked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TrackTests : EngineTest
{
    [Fact]
    public void BuiltTrackBlocksAreJoinedEdgeToEdge()
    {
        var scene = GameScene.Create();
        scene.builder.BuildTrack(false);

        // Neighbouring array entries are treated as consecutive blocks along the track, so
        // hierarchy order has to match track order.
        var blocks = scene.track.GetComponentsInChildren<Block>();
        Assert.True(blocks.Length > 100);
        for (int i = 1; i < blocks.Length; i++)
        {
            // The front edge of block i-1 must lie on the back edge of block i, checking all three
            // upper vertices to within 1e-3.
            var front = TopEdge(blocks[i - 1], 1);
            var back = TopEdge(blocks[i], 0);
            for (int k = 0; k < 3; k++)
                Assert.True((front[k] - back[k]).magnitude < 1e-3f, $"block {i}: {front[k]} vs {back[k]}");
        }
    }

    // The upper vertices of a block's back (z 0) or front (z 1) edge in world space, left to right.
    private static Vector3[] TopEdge(Block block, int z)
    {
        var tr = block.meshFilter.transform;
        // Vertices come in groups of six per edge, and odd indices are the upper ones: z 0 takes
        // indices 1, 3, 5 and z 1 takes 7, 9, 11. They are transformed by the mesh filter's
        // transform, not the block's.
        return block.meshFilter.sharedMesh.vertices.Where((v, i) => i / 6 == z && i % 2 == 1).Select(v => tr.TransformPoint(v)).ToArray();
    }

    private static Block[] Hard(TrackBuilder b)
    {
        // A default CurveSetup gives every test the same track shape, which the fixed counts
        // depend on.
        b.curveSetup = new Track.CurveSetup();
        b.BuildTrack(true);
        return Track.Instance.GetComponentsInChildren<Block>();
    }

    /// <summary>
    /// Unity's FindObjectsOfType skips inactive objects, so only active tagged transforms are
    /// returned.
    /// </summary>
    private static Transform[] Tagged(params string[] tags) => Object.FindObjectsOfType<Transform>().Where(t => tags.Any(t.CompareTag)).ToArray();

    [Fact]
    public void BuildTrackAppliesAPlanetThenBuildsTheDefaultTrack()
    {
        var s = GameScene.Create();
        var planet = Sky.Instance.planets[0];
        planet.trackTexture.color = Color.red;
        // The first entry has no globes; the assertions below expect the builder to pass over it
        // and apply the second.
        Sky.Instance.planets = new[] { new Sky.PlanetSetup { globes = new SkyGlobe[0] }, planet };
        var blocks = Hard(s.builder);

        Assert.True(planet == Sky.PlanetSetup.Current && planet.skyboxMaterial == RenderSettings.skybox);
        Assert.Equal(planet.fogColor, RenderSettings.fogColor);
        Assert.True(RenderSettings.fogStartDistance == 99.00001f && RenderSettings.fogEndDistance == 300f);
        Assert.True(s.globe.gameObject.activeSelf && blocks.Length == 174);
        for (int i = 0; i < 174; i++)
        {
            var b = blocks[i];
            Assert.True(b.collider.convex);
            // Four requests per block: the first three must return distinct non-null slots and the
            // fourth null, so each block offers exactly three spawn positions.
            var slots = Enumerable.Range(0, 4).Select(_ => b.OccupySpawnPosition()).ToList();
            Assert.True(slots[3] == null && slots.Distinct().Count() == 4);
            var m = b.GetComponentInChildren<MeshRenderer>().sharedMaterials[0];
            var (tex, col, tiles) = i >= 166 ? (s.track.finishTextureSetup, Color.white, new Vector2(150f, 200f)) : (planet.trackTexture, Color.red, new Vector2(7.5f, 10f));
            Assert.True(m.GetTexture("_EmissionMap") == tex.GetTexture() && m.GetColor("_EmissionColor") == col && m.GetTextureScale("_MainTex") == tiles);
        }
    }

    [Fact]
    public void SkyWithoutGlobesKeepsTheOldSettings()
    {
        var s = GameScene.Create();
        var current = Sky.PlanetSetup.Current;
        Sky.Instance.planets = new[] { new Sky.PlanetSetup() };
        s.builder.BuildTrack(false);
        // Nothing is applied, so the skybox and fog start keep the fresh scene's values.
        Assert.True(RenderSettings.skybox == null && RenderSettings.fogStartDistance == 0f);
        Assert.Same(current, Sky.PlanetSetup.Current);
    }

    [Fact]
    public void BlocksRollWithTheLateralCurvesSecondDerivative()
    {
        var s = GameScene.Create();
        s.builder.BuildTrackWithoutSky(true);
        var blocks = s.track.GetComponentsInChildren<Block>();
        for (int i = 0; i < blocks.Length - 1; i++)
        {
            var b = blocks[i].transform;
            // Expected rotation: look from this block toward the next one, then roll about z by
            // -10 degrees per unit of rollValue, e.g. 0.5 gives -5 degrees. The last block has no
            // next block and is skipped.
            var q = Quaternion.LookRotation(blocks[i + 1].transform.position - b.position) * Quaternion.Euler(0f, 0f, -10f * blocks[i].rollValue);
            Assert.True(b.up == q * Vector3.up && b.forward == q * Vector3.forward);
        }
        // Blocks 44 and 89 sit on opposite bends, so their rolls have opposite signs.
        Assert.True(blocks[44].rollValue > 0.5f && blocks[89].rollValue < -0.5f);
    }

    [Fact]
    public void RandomBuildDrawsGeometryAndUsesTheTracksPickables()
    {
        var s = GameScene.Create();
        var t = s.track;
        t.randomPickables = new Track.PickablesSetup { minFuels = 1, maxFuels = 1, minCoins = 2, maxCoins = 2 };
        s.builder.BuildTrackWithoutSky(false);
        t.SpawnPickables();

        Assert.True(RenderSettings.skybox == null && !s.globe.gameObject.activeSelf);
        Assert.True(t.zoneMaxX is >= 60f and <= 80f && t.zoneMinY is >= -40f and <= -20f && t.zoneMaxZ is >= 180f and <= 220f);
        // Expected child count, e.g. zoneMaxX 60, zoneMinY -30, zoneMaxZ 210: (120 + 30 + 210) / 3
        // = 120, times 1.2 = 144, minus 3 = 141. The negative zoneMinY adds to the sum.
        Assert.Equal((int)((2f * t.zoneMaxX - t.zoneMinY + t.zoneMaxZ) / 3f * 1.2f) - 3, t.transform.childCount);
        var edge = TopEdge(t.GetStartBlock(), 0);
        // Distance from the leftmost to the rightmost upper vertex of the start block, i.e. the
        // track width.
        Assert.InRange((edge[2] - edge[0]).magnitude, 8f, 12f);
        Assert.Equal((1, 2), (Tagged("Fuel").Length, Tagged("Coin").Length));
        s.builder.ClearTrack();
        Assert.Equal(0, t.transform.childCount);
    }

    [Fact]
    public void TrackQueriesOnABuiltTrack()
    {
        var blocks = Hard(GameScene.Create().builder);
        var t = Track.Instance;
        Assert.Same(blocks[10], t.GetStartBlock());
        Assert.Same(blocks[50], t.GetClosestBlock(blocks[50].transform.position + Vector3.up, true));
        // The query point is block 90's own position, yet the expected answer is block 51.
        Assert.Same(blocks[51], t.GetClosestBlock(blocks[90].transform.position));
        // A count past the end yields the last block.
        Assert.Same(blocks[173].transform, t.GetForwardBlock(500));

        var (c, fw) = (t.EvaluateTrackPoint(0.5f), Vector3.forward);
        Assert.True(c == new Vector3(0f, -15f, 100f));
        // A second argument of 0.6 lands 3 units along block 87's negative local x.
        Assert.True(blocks[87].transform.InverseTransformPoint(t.EvaluateTrackPoint(0.5f, fw, 0.6f)) == new Vector3(-3f, 0f, 0f));
        Assert.True(t.EvaluateTrackPoint(0.5f, fw, 5f) == c);
        // A position 2 units left of centre gives the same point and distance as passing null, and
        // that distance is 0.4.
        Assert.True(t.EvaluateTrackPoint(0.5f, c + Vector3.left * 2f, fw, out float d) == t.EvaluateTrackPoint(0.5f, null, fw, out float kept) && d == kept);
        Assert.Equal(0.4f, d, 3);
        // A position 100 units to the side reports -1 as the distance.
        t.EvaluateTrackPoint(0.5f, c + Vector3.right * 100f, fw, out d);
        Assert.Equal(-1f, d);
        // A point far to the right clamps to u 1, with v 0.5 at the midpoint.
        Assert.True(t.WorldPositionToLocalUV(c + Vector3.right * 1e3f) == new Vector2(1f, 0.5f));
    }

    /// <summary>
    /// Cases: 4.9 below the centre stays on track but 5.1 is off. Progress 0.96 already counts as
    /// finished. Stepping back from the start is off, and stepping past the end is both off and
    /// finished.
    /// </summary>
    [Theory]
    [InlineData(0.5f, -4.9f, 0f, false, false)]
    [InlineData(0.5f, -5.1f, 0f, true, false)]
    [InlineData(0.96f, 0f, 0f, false, true)]
    [InlineData(0f, 0f, -1f, true, false)]
    [InlineData(1f, 0f, 1f, true, true)]
    public void CheckPositionTellsOffTrackAndFinish(float p, float dy, float dz, bool off, bool fin)
    {
        Hard(GameScene.Create().builder);
        Track.Instance.CheckPosition(Track.Instance.EvaluateTrackPoint(p) + new Vector3(0f, dy, dz), out bool isOff, out bool isFin);
        Assert.Equal((off, fin), (isOff, isFin));
    }

    [Fact]
    public void SpawnPickablesSpacesThemEvenlyOnFreeSlotsAndReplacesThem()
    {
        var s = GameScene.Create();
        s.builder.pickablesSetup = new Track.PickablesSetup { minFuels = 6, maxFuels = 6, minCoins = 11, maxCoins = 11 };
        var blocks = Hard(s.builder).ToList();
        s.track.SpawnPickables();
        var first = Tagged("Fuel", "Coin");
        s.track.SpawnPickables();
        // Unity objects convert to false once destroyed, so this asserts every pickable from the
        // first spawn is gone.
        Assert.DoesNotContain(first, p => p);
        int[] At(string tag) => Tagged(tag).Select(p => blocks.IndexOf(p.parent.GetComponent<Block>())).Order().ToArray();
        // Fuels every 21 blocks starting at 26. Coins every 12 starting at 17, so k = 11 gives
        // 137.
        Assert.Equal(new[] { 26, 47, 68, 89, 110, 131 }, At("Fuel"));
        Assert.Equal(Enumerable.Range(1, 11).Select(k => 5 + 12 * k), At("Coin"));
        // 6 + 11 = 17 distinct positions, so no two pickables share a slot.
        Assert.Equal(17, Tagged("Fuel", "Coin").Select(p => p.position).Distinct().Count());
    }

    [Fact]
    public void BlockEditingFindsTwinsAndReportsPushedVertices()
    {
        var b = Hard(GameScene.Create().builder)[20];
        var v = b.meshFilter.sharedMesh.vertices.Select(x => b.meshFilter.transform.TransformPoint(x)).ToArray();
        var err = -Vector3.one;
        // HasVertex tolerance lies between 0.05 and 0.2 units.
        Assert.True(b.HasVertex(v[1] + Vector3.right * 0.05f) && !b.HasVertex(v[1] + Vector3.right * 0.2f));
        // Vertex 6 is vertex 1's twin; a point with no vertex returns the supplied error value.
        Assert.True(b.DistinctTwinForVertex(v[1], err) == v[6] && b.DistinctTwinForVertex(v[1] + Vector3.up, err) == err);

        var pushed = new List<Vector3>();
        var behind = v[7] - b.transform.forward * 2f;
        // Dragging from the midpoint of v6 and v7 to 2 units behind v7 pushes v0 and v1, which are
        // reported in that order.
        b.TranslateVertices((v[6] + v[7]) / 2f, behind, pushed);
        Assert.True(pushed.Count == 2 && pushed[0] == v[0] && pushed[1] == v[1]);
        // A null list is accepted. Moving back near v1 leaves v0 without a twin.
        b.TranslateVertices(behind - b.transform.up * 0.05f, v[1], null);
        Assert.Equal(err, b.DistinctTwinForVertex(v[0], err));
    }

    [Fact]
    public void ActiveGlobeFollowsTheCameraYawAndShiftsItsParallax()
    {
        var s = GameScene.Create();
        var (cam, g) = (s.camera.transform, s.globe.transform);
        var parts = s.globe.GetComponentsInChildren<ParallaxPart>(true);
        s.globe.Activate();
        var rest = parts.Select(p => p.transform.localPosition.x).ToArray();
        Assert.All(rest, x => Assert.InRange(x, -5f, 5f));
        cam.position = Vector3.one;
        cam.rotation = Quaternion.Euler(20f, 300f, 10f);
        Host.RunFrame(0.1f);
        Assert.True(g.position == Vector3.one && g.rotation == Quaternion.Euler(0f, 300f, 0f));
        for (int i = 0; i < 3; i++)
            Assert.Equal(rest[i] + 0.6f * (i + 1), parts[i].transform.localPosition.x, 3);

        var next = Object.Instantiate(s.globe);
        next.Activate();
        cam.rotation = Quaternion.identity;
        Host.RunFrame(0.1f);
        // Activating a second globe deactivates the first, which then stops taking the camera's
        // rotation.
        Assert.True(!s.globe.gameObject.activeSelf && g.rotation != cam.rotation && next.transform.rotation == cam.rotation);
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(2, false)]
    public void GlobeFollowsAfterLowerOrderedFollowers(int order, bool sameFrame)
    {
        var s = GameScene.Create();
        var rig = new GameObject("Rig").AddComponent<Follower>();
        rig.SetTarget(s.camera.transform, Follower.Ignore.None);
        // With order 0 the globe sees the rig's new position in the same frame; with order 2 it
        // lags one frame.
        rig.SetOrder(order);
        s.globe.skyCameraTr = rig.transform;
        s.globe.Activate();
        s.camera.transform.position = Vector3.one;
        Host.RunFrame(0.1f);
        Assert.Equal(sameFrame, s.globe.transform.position == Vector3.one);
        rig.enabled = false;
        rig.transform.position = Vector3.zero;
        Host.RunFrame(0.1f);
        Assert.True(s.globe.transform.position == Vector3.zero);
        rig.enabled = true;
        // Only the Follower component is destroyed; the rig's transform stays as skyCameraTr, and
        // moving it directly still moves the globe.
        Object.Destroy(rig);
        Host.RunFrame(0.1f);
        s.globe.skyCameraTr.position = Vector3.up;
        Host.RunFrame(0.1f);
        Assert.True(s.globe.transform.position == Vector3.up);
    }

    [Fact]
    public void TightSpotPairsMatchInEitherOrderButNoOtherPair()
    {
        var line = Block.AlignmentX.Left;
        var blocks = new List<Block>();
        var sums = new Dictionary<int, Block.Pair>();
        // New blocks are paired with every earlier block until two pairs share a hash code. The
        // test then returns, so it finishes only at the first collision.
        while (true)
        {
            var b = new GameObject("Block").AddComponent<Block>();
            foreach (var o in blocks)
            {
                var pair = new Block.Pair(o, b, line);
                if (sums.TryGetValue(pair.GetHashCode(), out var other))
                {
                    // A pair equals its reverse, but not a different pair that happens to share
                    // its hash.
                    Assert.Equal(pair, new Block.Pair(b, o, line));
                    Assert.NotEqual(other, pair);
                    return;
                }
                sums.Add(pair.GetHashCode(), pair);
            }
            blocks.Add(b);
        }
    }
}
