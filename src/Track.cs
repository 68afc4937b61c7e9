/*
 * Generates a track as a chain of Block objects placed along three AnimationCurves, each mapping
 * progress 0..1 to a fraction of a box-shaped zone, and answers queries about that track.
 * CreateNew, called directly or through CreateNewRandom, must run first. It sets the zone bounds,
 * curve, geometry, finish level and block list that the lookup, position-check, point-evaluation
 * and spawning methods read. GetClosestBlock caches an index that GetForwardBlock builds on. The
 * attract-point overload of EvaluateTrackPoint caches a deviation that its null case reuses.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteAlways]
public class Track : MonoBehaviour
{
    /// <summary>
    /// Each curve gives a zone fraction for one axis. By default x stays at 0.5, the middle of the
    /// width; y falls from 1 (the top, zoneMaxY) to 0; and z runs from the start to the far end.
    /// </summary>
    [System.Serializable]
    public class CurveSetup
    {
        public AnimationCurve x;
        public AnimationCurve y;

        [HideInInspector]
        public AnimationCurve z;

        public CurveSetup()
        {
            x = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.2f, 0.5f), new Keyframe(0.4f, 0.5f), new Keyframe(0.6f, 0.5f), new Keyframe(0.8f, 0.5f), new Keyframe(1f, 0.5f));
            y = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
            z = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

            for (int i = 0, length = x.keys.Length; i < length; i++)
                x.SmoothTangents(i, 0f);
            for (int i = 0, length = y.keys.Length; i < length; i++)
                y.SmoothTangents(i, 0f);
            for (int i = 0, length = z.keys.Length; i < length; i++)
                z.SmoothTangents(i, 0f);
        }
    }

    [System.Serializable]
    public class TrackGeometry
    {
        public const float ROLL_LIMIT_MIN = 0f;
        public const float ROLL_LIMIT_MAX = 30f;

        public Vector3 trackBoxSize = new Vector3(150f, 30f, 200f);
        public float trackWidth = 10f;

        [Range(ROLL_LIMIT_MIN, ROLL_LIMIT_MAX)]
        public float maxTrackRoll = 10f;

        public float RollPartValue => (maxTrackRoll - ROLL_LIMIT_MIN) / ROLL_LIMIT_MAX;
    }

    [System.Serializable]
    public class TextureSetup
    {
        public Texture[] textures;
        public Color color;
        public Vector2 tiling;

        /// <summary>
        /// Null until the first RandomizeTexture call, so GetTexture picks a texture on first use
        /// and keeps returning it until RandomizeTexture is called again.
        /// </summary>
        private int? randomTextureIndex = null;

        public int RandomizeTexture()
        {
            randomTextureIndex = UnityEngine.Random.Range(0, textures.Length);
            return randomTextureIndex.Value;
        }

        public Texture GetTexture() => textures[randomTextureIndex ?? RandomizeTexture()];
    }

    [System.Serializable]
    public class PickablesSetup
    {
        public int minFuels = 4;
        public int maxFuels = 6;

        public int minCoins = 8;
        public int maxCoins = 11;

        /// <summary>
        /// The integer Random.Range excludes its upper bound, hence the +1: the defaults give 4 to
        /// 6 fuels and 8 to 11 coins.
        /// </summary>
        public int RandomFuelsAmount => Random.Range(minFuels, maxFuels + 1);
        public int RandomCoinsAmount => Random.Range(minCoins, maxCoins + 1);
    }

    private static Track m_instance;
    /// <summary>
    /// Looked up again whenever the cached reference compares equal to null, which Unity also
    /// reports for a destroyed object.
    /// </summary>
    public static Track Instance => m_instance == null
        ? m_instance = FindObjectOfType<Track>()
        : m_instance;

    private static int? m_layer;
    public static int LayerMask => m_layer ?? (m_layer = UnityEngine.LayerMask.GetMask("Track")).Value;

    public GameObject blockPrefab;
    public GameObject fuelPrefab;
    public GameObject coinPrefab;
    public TextureSetup finishTextureSetup;

    [Header("Random Track Options")]
    public TrackGeometry randomGeometryMin;
    public TrackGeometry randomGeometryMax;
    public PickablesSetup randomPickables;

    public void ClearTransform()
    {
        // Runs from the last index down because DestroyImmediate detaches each child at once,
        // which would shift the indices ahead of a forward loop.
        for (int i = transform.childCount - 1; i >= 0; i--)
            DestroyImmediate(transform.GetChild(i).gameObject);
    }

    private const float ZONE_THICKNESS = 0.0001f;
    private const float ZONE_TRANSPARENT_SIDE_OPACITY = 0.033f;

    public float zoneMinX;
    public float zoneMaxX;
    public float zoneMinY;
    public float zoneMaxY;
    public float zoneMinZ;
    public float zoneMaxZ;

    /// <summary>
    /// The zone is centred on x, hangs below the origin on y and extends forward on z: a 150 x 30 x
    /// 200 box gives x -75..75, y -30..0 and z 0..200.
    /// </summary>
    private void DefineZone(Vector3 sizeVector)
    {
        zoneMinX = -sizeVector.x / 2f;
        zoneMaxX = sizeVector.x / 2f;
        zoneMinY = -sizeVector.y;
        zoneMaxY = 0f;
        zoneMinZ = 0f;
        zoneMaxZ = sizeVector.z;
    }

    private List<Block> blocks;
    private int closestBlockIndex;

    private CurveSetup curveOriginal;
    private AnimationCurve curveDiffX_2;
    private TrackGeometry geometryOriginal;
    private float finishLevel;
    private PickablesSetup pickablesSetup;
    private List<GameObject> spawnedPickables;

    /// <summary>
    /// Each box dimension, the width and the roll get their own Random.value between the min and
    /// max setups, and pickables come from randomPickables.
    /// </summary>
    public void CreateNewRandom(CurveSetup curve, float finishLevel)
    {
        TrackGeometry geometry = new TrackGeometry
        {
            trackBoxSize = new Vector3(
                Mathf.Lerp(randomGeometryMin.trackBoxSize.x, randomGeometryMax.trackBoxSize.x, Random.value),
                Mathf.Lerp(randomGeometryMin.trackBoxSize.y, randomGeometryMax.trackBoxSize.y, Random.value),
                Mathf.Lerp(randomGeometryMin.trackBoxSize.z, randomGeometryMax.trackBoxSize.z, Random.value)
            ),
            trackWidth = Mathf.Lerp(randomGeometryMin.trackWidth, randomGeometryMax.trackWidth, Random.value),
            maxTrackRoll = Mathf.Lerp(randomGeometryMin.maxTrackRoll, randomGeometryMax.maxTrackRoll, Random.value)
        };
        CreateNew(curve, geometry, finishLevel, randomPickables);
    }

    public void CreateNew(CurveSetup curve, TrackGeometry geometry, float finishLevel, PickablesSetup pickablesSetup)
    {
        ClearTransform();

        DefineZone(geometry.trackBoxSize);
        this.finishLevel = finishLevel;
        this.pickablesSetup = pickablesSetup;

        blocks = new List<Block>();
        // The two templates are made unparented, styled once, cloned at every point and destroyed
        // after the loop, so only the clones remain under this transform.
        Block defaultBlock = Instantiate(blockPrefab).GetComponent<Block>();
        defaultBlock.SetWidth(geometry.trackWidth);
        Material defaultBlockMaterial = defaultBlock.material;
        if (Sky.PlanetSetup.Current != null)
        {
            TextureSetup planetTexture = Sky.PlanetSetup.Current.trackTexture;
            Vector2 planetTiling = new Vector2(planetTexture.tiling.x * geometry.trackBoxSize.x, planetTexture.tiling.y * geometry.trackBoxSize.z);
            defaultBlockMaterial.SetTexture("_EmissionMap", planetTexture.GetTexture());
            defaultBlockMaterial.SetColor("_EmissionColor", planetTexture.color);
            defaultBlockMaterial.SetTextureScale("_MainTex", planetTiling);
        }
        defaultBlockMaterial.SetTextureOffset("_MainTex", new Vector2(Random.value, Random.value));
        defaultBlock.material = defaultBlockMaterial;

        Block finishBlock = Instantiate(blockPrefab).GetComponent<Block>();
        finishBlock.SetWidth(geometry.trackWidth);
        Vector2 finishTiling = new Vector2(finishTextureSetup.tiling.x * geometry.trackBoxSize.x, finishTextureSetup.tiling.y * geometry.trackBoxSize.z);
        Material finishBlockMaterial = finishBlock.material;
        finishBlockMaterial.SetTexture("_EmissionMap", finishTextureSetup.GetTexture());
        finishBlockMaterial.SetColor("_EmissionColor", Color.white);
        finishBlockMaterial.SetTextureScale("_MainTex", finishTiling);
        finishBlockMaterial.SetTextureOffset("_MainTex", new Vector2(Random.value, Random.value));
        finishBlock.material = finishBlockMaterial;

        // The block count grows with the mean box size, plus 10% per x key beyond two and 5% per y
        // key beyond two. The default box and curves (six x keys, two y keys) give 126.67 x 1.4 =
        // 177.
        int smoothness = (int)(((geometry.trackBoxSize.x + geometry.trackBoxSize.y + geometry.trackBoxSize.z) / 3f) * (1f + (curve.x.keys.Length - 2) / 10f) * (1f + (curve.y.keys.Length - 2) / 20f));
        curveOriginal = curve;
        // The x curve is passed through Derivative twice. Its value at each block's progress
        // becomes that block's rollValue, which is scaled by -maxTrackRoll when the block is
        // rotated.
        curveDiffX_2 = curve.x.Derivative(false, smoothness, 0.05f).Derivative(true, smoothness, 0.05f);
        geometryOriginal = geometry;

        for (int i = 0; i < smoothness; i++)
        {
            // Progress spans 0 to 1 inclusive in smoothness - 1 steps (1/176 for 177 blocks).
            // Mathf.Lerp clamps t, so curve values outside 0..1 stay on the zone's bounds.
            float progress = i / (float)(smoothness - 1);
            Vector3 evaluation = new Vector3(
                curve.x.Evaluate(progress),
                curve.y.Evaluate(progress),
                curve.z.Evaluate(progress)
            );
            Vector3 localPosition = new Vector3(
                Mathf.Lerp(zoneMinX, zoneMaxX, evaluation.x),
                Mathf.Lerp(zoneMinY, zoneMaxY, evaluation.y),
                Mathf.Lerp(zoneMinZ, zoneMaxZ, evaluation.z)
            );
            Vector3 worldPosition = transform.TransformPoint(localPosition);

            // The template is chosen by the next point's progress. With 177 blocks and finishLevel
            // 0.95, block 166 (167/176 = 0.949) is default and block 167 (168/176 = 0.955) is the
            // first finish block.
            Block block = Instantiate((((i + 1) / (float)(smoothness - 1)) < finishLevel ? defaultBlock : finishBlock).gameObject, worldPosition, Quaternion.identity, transform).GetComponent<Block>();
            block.gameObject.name = blockPrefab.name + " (" + i + ")";

            block.rollValue = curveDiffX_2.Evaluate(progress);

            // A block can only be aimed once its successor exists, so each new block turns the
            // previous one toward itself and applies that block's roll; the last block is never
            // aimed.
            if (i > 0)
            {
                Block prevBlock = blocks[i - 1];
                prevBlock.transform.LookAt(block.transform);
                prevBlock.transform.localEulerAngles = prevBlock.transform.localEulerAngles.XY(prevBlock.rollValue * -geometry.maxTrackRoll);
            }

            blocks.Add(block);
        }

        DestroyImmediate(defaultBlock.gameObject);
        DestroyImmediate(finishBlock.gameObject);

        // Both passes must finish before any Connect call, since the callback reads each pair from
        // both dictionaries. Forward entries come from each block against its successor, backward
        // entries from each block against its predecessor.
        var tightSpotsForward = new Dictionary<Block.Pair, Vector3>();
        var tightSpotsBackward = new Dictionary<Block.Pair, Vector3>();
        for (int i = 1; i < smoothness; i++)
        {
            blocks[i - 1].CollectTightSpots(blocks[i], tightSpotsForward);
        }
        for (int i = smoothness - 2; i >= 0; i--)
        {
            blocks[i + 1].CollectTightSpots(blocks[i], tightSpotsBackward);
        }
        for (int i = 1; i < smoothness; i++)
        {
            // The joint for a pair is null when neither pass found a tight spot, that spot when
            // only one pass did, and their midpoint when both did.
            blocks[i - 1].Connect(blocks[i], pair =>
            {
                bool hasForward = tightSpotsForward.ContainsKey(pair);
                bool hasBackward = tightSpotsBackward.ContainsKey(pair);

                if (!hasForward && !hasBackward)
                    return null;

                if (hasForward && !hasBackward)
                    return tightSpotsForward[pair];

                if (hasBackward && !hasForward)
                    return tightSpotsBackward[pair];

                return Vector3.Lerp(tightSpotsForward[pair], tightSpotsBackward[pair], 0.5f);
            });
            blocks[i - 1].AddCollider();
            blocks[i - 1].DefineSpawnPositions();
        }

        // Block smoothness - 1 never got a collider or spawn positions. It, the block before it
        // and the first block are removed, leaving smoothness - 3 blocks (174 of 177). The tail is
        // removed before index 0 so those indices stay valid.
        DestroyImmediate(blocks[smoothness - 1].gameObject);
        DestroyImmediate(blocks[smoothness - 2].gameObject);
        blocks.RemoveRange(smoothness - 2, 2);
        DestroyImmediate(blocks[0].gameObject);
        blocks.RemoveAt(0);
    }

    public Vector2 WorldPositionToLocalUV(Vector3 worldPosition)
    {
        Vector3 localPosition = transform.InverseTransformPoint(worldPosition);
        // Fractions across the zone's width and depth, clamped to 0..1; local x 0 in a 150-wide
        // zone gives 0.5.
        return new Vector2(
            Mathf.Clamp01((localPosition.x - zoneMinX) / (zoneMaxX - zoneMinX)),
            Mathf.Clamp01((localPosition.z - zoneMinZ) / (zoneMaxZ - zoneMinZ))
        );
    }

    /// <summary>
    /// This is generated block 11, counting from 0, since the first block was removed; the list
    /// needs at least 11 blocks.
    /// </summary>
    public Block GetStartBlock() => blocks[10];

    public Block GetClosestBlock(Vector3 worldPosition, bool fullSearch = false)
    {
        Block result;
        // The default search compares only the cached block and its two neighbours, so it tracks a
        // position that moves about one block per call. After a jump, fullSearch compares every
        // block.
        if (fullSearch)
        {
            result = blocks
                .OrderBy(v => (worldPosition - v.transform.position).sqrMagnitude)
                .First();
        }
        else
        {
            List<Block> selection = new List<Block>() { blocks[closestBlockIndex] };
            if (closestBlockIndex > 0) selection.Add(blocks[closestBlockIndex - 1]);
            if (closestBlockIndex < blocks.Count - 1) selection.Add(blocks[closestBlockIndex + 1]);
            result = selection
                .OrderBy(v => (worldPosition - v.transform.position).sqrMagnitude)
                .First();
        }
        // Cached for GetForwardBlock and the next local search. OrderBy is stable, so on a tie the
        // cached block, listed first, wins.
        closestBlockIndex = blocks.IndexOf(result);
        return result;
    }

    public Transform GetForwardBlock(int stepsForward)
    {
        if (closestBlockIndex + stepsForward < blocks.Count)
        {
            return blocks[closestBlockIndex + stepsForward].transform;
        }
        return blocks[blocks.Count - 1].transform;
    }

    public void CheckPosition(Vector3 position, out bool isOutOfTrack, out bool isOnFinish)
    {
        Vector3 localPosition = transform.InverseTransformPoint(position);
        // The local z fraction serves directly as curve progress. A position is off track before
        // the start, past the end, or when its height plus half the width is below the curve
        // there: width 10 and curve height -12 put the limit at local y -17.
        float progress = (localPosition.z - zoneMinZ) / (zoneMaxZ - zoneMinZ);
        isOutOfTrack = progress < 0f || progress > 1f || (localPosition.y + geometryOriginal.trackWidth / 2f) < (Mathf.Lerp(zoneMinY, zoneMaxY, curveOriginal.y.Evaluate(progress)));
        isOnFinish = progress > finishLevel;
    }

    public Vector3 EvaluateTrackPoint(float progress)
    {
        Vector3 evaluation = new Vector3(
            curveOriginal.x.Evaluate(progress),
            curveOriginal.y.Evaluate(progress),
            curveOriginal.z.Evaluate(progress)
        );
        Vector3 localPosition = new Vector3(
            Mathf.Lerp(zoneMinX, zoneMaxX, evaluation.x),
            Mathf.Lerp(zoneMinY, zoneMaxY, evaluation.y),
            Mathf.Lerp(zoneMinZ, zoneMaxZ, evaluation.z)
        );
        return transform.TransformPoint(localPosition);
    }

    private float lastCalculatedDeviation;
    public Vector3 EvaluateTrackPoint(float progress, Vector3 forwardDirection, float deviation)
    {
        Vector3 evaluatedPoint = EvaluateTrackPoint(progress);

        // The side axis is Cross(forward, up). For forward along +z it is (-1, 0, 0), so a
        // positive deviation moves toward -x, and a deviation of ±1 reaches half the track width.
        Vector3 rightSideDirection = Vector3.Cross(forwardDirection, Vector3.up).normalized;
        Vector3 devPoint = evaluatedPoint + rightSideDirection * deviation * geometryOriginal.trackWidth / 2f;

        // Casts start 100 units above the offset point and reach 200 down: a ray first, then
        // spheres of width/16, /8, /4 and /2. The || stops at the first hit, whose hitInfo is
        // used. If all casts miss, the curve point is returned without the offset.
        bool isSuccess = Physics.Raycast(devPoint + 100f * Vector3.up, Vector3.down, out RaycastHit hitInfo, 200f, LayerMask)
            || Physics.SphereCast(devPoint + 100f * Vector3.up, geometryOriginal.trackWidth / 16f, Vector3.down, out hitInfo, 200f, LayerMask)
            || Physics.SphereCast(devPoint + 100f * Vector3.up, geometryOriginal.trackWidth / 8f, Vector3.down, out hitInfo, 200f, LayerMask)
            || Physics.SphereCast(devPoint + 100f * Vector3.up, geometryOriginal.trackWidth / 4f, Vector3.down, out hitInfo, 200f, LayerMask)
            || Physics.SphereCast(devPoint + 100f * Vector3.up, geometryOriginal.trackWidth / 2f, Vector3.down, out hitInfo, 200f, LayerMask);
        return isSuccess ? hitInfo.point : evaluatedPoint;
    }

    public Vector3 EvaluateTrackPoint(float progress, Vector3? attractPoint, Vector3 forwardDirection, out float deviation)
    {
        if (!attractPoint.HasValue)
        {
            deviation = lastCalculatedDeviation;
            return EvaluateTrackPoint(progress, forwardDirection, deviation);
        }

        Vector3 evaluatedPoint = EvaluateTrackPoint(progress);

        // The offset to the attract point is projected onto the side axis. Its length over half
        // the width sets the deviation's size, and the signed angle to forward sets its sign. With
        // width 10, a 3-unit offset gives 0.6, while an 8-unit offset is clamped to 1 and to 5
        // units.
        Vector3 direction = attractPoint.Value - evaluatedPoint;
        Vector3 devPoint = Vector3.Project(direction, Vector3.Cross(forwardDirection, Vector3.up));
        float sign = Mathf.Sign(Vector3.SignedAngle(direction, forwardDirection, Vector3.up));

        deviation = sign * devPoint.magnitude / (geometryOriginal.trackWidth / 2f);
        deviation = Mathf.Clamp(deviation, -1f, 1f);
        devPoint = Vector3.ClampMagnitude(devPoint, geometryOriginal.trackWidth / 2f);

        lastCalculatedDeviation = deviation;

        // If this ray misses, the deviation overload retries with its sphere casts.
        if (Physics.Raycast(evaluatedPoint + devPoint + 100f * Vector3.up, Vector3.down, out RaycastHit hitInfo, 200f, LayerMask))
        {
            return hitInfo.point;
        }
        return EvaluateTrackPoint(progress, forwardDirection, deviation);
    }

    public void SpawnPickables()
    {
        // Later calls destroy the previous pickables, skipping ones already destroyed, and free
        // every block's spawn positions. Fuels then spawn before coins, so they take spawn
        // positions first.
        if (spawnedPickables == null)
        {
            spawnedPickables = new List<GameObject>();
        }
        else
        {
            spawnedPickables.ForEach(x =>
            {
                if (x != null) DestroyImmediate(x);
            });
            spawnedPickables.Clear();
            blocks.ForEach(x => x.FreeSpawnPositions());
        }

        SpawnPickables(fuelPrefab, pickablesSetup.RandomFuelsAmount);
        SpawnPickables(coinPrefab, pickablesSetup.RandomCoinsAmount);
    }

    private void SpawnPickables(GameObject prefab, int total)
    {
        if (total < 1)
        {
            return;
        }

        // Pickables are placed from block 5 up to five blocks before the finish. With 174 blocks
        // and finishLevel 0.95, spawnEnd is 165 - 5 = 160, giving 156 candidate blocks.
        int spawnEnd = (int)(blocks.Count * finishLevel) - 5;
        int spawnBlockCount = 0;
        for (int i = 5; i <= spawnEnd; i++) spawnBlockCount++;
        // Spacing splits the candidates into total + 1 gaps, less one block. 156 candidates and 5
        // fuels give 156/6 - 1 = 25, placing fuels at blocks 30, 55, 80, 105 and 130.
        int spawnLevelStep = (spawnBlockCount / (total + 1)) - 1;

        int spawnCount = 0;
        // A block with no free position yields null and gets nothing, yet it still counts toward
        // total, so fewer pickables than total may appear.
        for (int i = 5 + spawnLevelStep; i <= spawnEnd && spawnCount < total; i += spawnLevelStep)
        {
            Block block = blocks[i];
            Vector3? spawnPosition = block.OccupySpawnPosition();
            Quaternion spawnRotation = block.transform.rotation;
            if (spawnPosition.HasValue)
            {
                spawnedPickables.Add(Instantiate(prefab, spawnPosition.Value, spawnRotation, block.transform));
            }
            spawnCount++;
        }
    }

    [Header("Editor Gizmos")]
    [Range(ZONE_TRANSPARENT_SIDE_OPACITY, 1f)]
    public float zoneOpacity = 1f;
}
