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

        var blocks = scene.track.GetComponentsInChildren<Block>();
        Assert.True(blocks.Length > 100);
        for (int i = 1; i < blocks.Length; i++)
        {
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
        return block.meshFilter.sharedMesh.vertices.Where((v, i) => i / 6 == z && i % 2 == 1).Select(v => tr.TransformPoint(v)).ToArray();
    }
}
