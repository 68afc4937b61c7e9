/*
 * Block edits the vertices of its child mesh so that blocks can be resized, joined end to end and
 * used as spawn areas. ReadMesh runs once, caching every vertex in Block-local space and tagging
 * it by side (X) and end (Z). SetWidth, Connect and TranslateVertices change those cached
 * positions, and WriteMesh then rebuilds the mesh from them. When joining, CollectTightSpots
 * records where a midpoint joint would fall behind a block's back edge, and Connect then asks a
 * resolver for each line and uses any forced point it gets. DefineSpawnPositions reads meshInfo
 * without calling ReadMesh, so ReadMesh must run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteAlways]
public class Block : MonoBehaviour
{
	/// <summary>
	/// Position is in the Block's local space; byZ and byX are fixed from that position when the
	/// mesh is read.
	/// </summary>
	[Serializable]
	public class VertexInfo
	{
		public Vector3 position;
		public AlignmentZ byZ;
		public AlignmentX byX;
	}

	public struct Pair
	{
		public Block block1;
		public Block block2;
		public AlignmentX line;

		public Pair(Block block1, Block block2, AlignmentX line)
		{
			this.block1 = block1;
			this.block2 = block2;
			this.line = line;
		}

		public override int GetHashCode()
		{
			// The sum is symmetric, so (a, b) and (b, a) hash alike, as Equals treats them.
			return block1.GetHashCode() + block2.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Blocks match in either order, but the line must also match, so Connect's lookup
			// finds the pair that CollectTightSpots stored.
			return (obj is Pair p && (p.block1 == block1 && p.block2 == block2 || p.block1 == block2 && p.block2 == block1) && p.line == line);
		}
	}

	[Serializable]
	public enum AlignmentX
	{
		Left,
		Center,
		Right
	}

	[Serializable]
	public enum AlignmentZ
	{
		Back,
		Front
	}

	public PhysicMaterial physicMaterial;
	public float rollValue;
	/// <summary>
	/// Maps world spawn points to whether each is occupied; it stays null until
	/// DefineSpawnPositions runs.
	/// </summary>
	private Dictionary<Vector3, bool> mainSpawnPositions;
	private List<VertexInfo> meshInfo;
	/// <summary>
	/// Nothing shown resets this, so edits to meshInfo persist and are not overwritten by rereading
	/// the mesh.
	/// </summary>
	private bool isMeshInfoValid;
	/// <summary>
	/// Used as a coordinate threshold when classifying vertices, and as a squared-distance
	/// threshold in the vertex lookups, where it means 0.1 units.
	/// </summary>
	private const float EPSILON = 0.01f;

	public MeshFilter meshFilter { get; private set; }

	public bool hasProblemsWithUV { get; private set; }

	private MeshRenderer meshRenderer { get; set; }

	public Material material
	{
		get
		{
			return meshRenderer.material;
		}
		set
		{
			// Both sub-meshes get the same material; meshRenderer is only set once ReadMesh has
			// run.
			meshRenderer.sharedMaterials = new Material[] { value, value };
		}
	}

	public MeshCollider collider { get; set; }

	public void ReadMesh()
	{
		if (isMeshInfoValid) return;
		if (meshFilter == null)
		{
			meshFilter = GetComponentInChildren<MeshFilter>();
			meshRenderer = meshFilter.GetComponent<MeshRenderer>();
		}
		var mfTr = meshFilter.transform;
		// Vertices pass through world space into Block space, so the tagging ignores the child's
		// own transform.
		var vertices = meshFilter.sharedMesh.vertices.Select(x => mfTr.TransformPoint(x)).ToList();
		meshInfo = new List<VertexInfo>(vertices.Count);
		for (int i = 0; i < vertices.Count; i++)
		{
			var vertex = new VertexInfo
			{
				position = this.transform.InverseTransformPoint(vertices[i])
			};
			vertex.byZ = vertex.position.z > EPSILON ? AlignmentZ.Front : AlignmentZ.Back;
			vertex.byX = vertex.position.x > EPSILON ? AlignmentX.Right : vertex.position.x < -EPSILON ? AlignmentX.Left : AlignmentX.Center;
			meshInfo.Add(vertex);
		}
		isMeshInfoValid = true;
	}

	private Vector3[] GetVertices()
	{
		var byZList = (AlignmentZ[])Enum.GetValues(typeof(AlignmentZ));
		for (int i = 0; i < byZList.Length; i++)
		{
			var byZ = byZList[i];
			var byXList = (AlignmentX[])Enum.GetValues(typeof(AlignmentX));
			for (int j = 0; j < byXList.Length; j++)
			{
				var byX = byXList[j];
				var verticesInRow = meshInfo.Where(v => v.byX == byX && v.byZ == byZ).ToList();
				// In each of the six rows, the first vertex is moved 0.1 below the second, and
				// this writes into meshInfo itself. Each row needs at least two vertices,
				// otherwise indexing throws.
				verticesInRow[0].position = verticesInRow[1].position + Vector3.down * 0.1f;
			}
		}
		var mfTr = meshFilter.transform;
		// Positions go back into mesh-filter space, keeping meshInfo's order so that the copied
		// triangle indices still match.
		return meshInfo.Select(x => mfTr.InverseTransformPoint(transform.TransformPoint(x.position))).ToArray();
	}

	private void WriteMesh()
	{
		var newMesh = new Mesh();
		newMesh.vertices = GetVertices();
		// "the new Unity version allocates a mesh with three sub-meshes during import, whereas in the old version, the same action would have allocated two sub-meshes."
		// https://forum.unity.com/threads/multiple-materials-on-a-primitive-object.117093/
		newMesh.subMeshCount = 2;
		var tiles = new Vector2[meshInfo.Count];
		for (int i = 0; i < meshInfo.Count; i++)
		{
			// UVs come from each vertex's world position, so moving a block changes its texture
			// mapping.
			tiles[i] = Track.Instance.WorldPositionToLocalUV(transform.TransformPoint(meshInfo[i].position));
		}
		newMesh.uv = tiles;
		// Raised when any vertex's U lands exactly on 0 or 1.
		hasProblemsWithUV = tiles.Any(v2 => v2.x == 0f || v2.x == 1f);
		// Triangles are copied from the current mesh for both sub-meshes; the vertex count is
		// unchanged, so the indices stay valid.
		newMesh.SetTriangles(meshFilter.sharedMesh.GetTriangles(0), 0);
		newMesh.SetTriangles(meshFilter.sharedMesh.GetTriangles(1), 1);
		meshFilter.mesh = newMesh;
	}

	public void SetWidth(float width)
	{
		ReadMesh();
		foreach (var vertex in meshInfo)
		{
			if (vertex.byX == AlignmentX.Left)
			{
				// Left vertices receive -width/2 and right ones +width/2, so width 4 passes -2 and
				// 2; centre vertices are left unchanged.
				vertex.position = vertex.position.YZ(-width / 2f);
			}
			else if (vertex.byX == AlignmentX.Right)
			{
				vertex.position = vertex.position.YZ(width / 2f);
			}
		}
		WriteMesh();
	}

	public void CollectTightSpots(Block nextBlock, Dictionary<Pair, Vector3> tightSpots)
	{
		ReadMesh();
		nextBlock.ReadMesh();
		// The first position stored for a pair and line wins; later duplicates are ignored.
		CollectTightSpots(nextBlock, AlignmentX.Center, (line, position) =>
		{
			var pair = new Pair(this, nextBlock, line);
			if (!tightSpots.ContainsKey(pair))
				tightSpots.Add(pair, position);
		});
		CollectTightSpots(nextBlock, AlignmentX.Left, (line, position) =>
		{
			var pair = new Pair(this, nextBlock, line);
			if (!tightSpots.ContainsKey(pair))
				tightSpots.Add(pair, position);
		});
		CollectTightSpots(nextBlock, AlignmentX.Right, (line, position) =>
		{
			var pair = new Pair(this, nextBlock, line);
			if (!tightSpots.ContainsKey(pair))
				tightSpots.Add(pair, position);
		});
	}

	private void CollectTightSpots(Block nextBlock, AlignmentX alignmentX, Action<AlignmentX, Vector3> RegisterTightSpot)
	{
		// The joint is the world midpoint between this block's front vertex and the next block's
		// back vertex on the same line.
		var positionCurrent = transform.TransformPoint(meshInfo.First(x => x.byZ == AlignmentZ.Front && x.byX == alignmentX).position);
		var positionNext = nextBlock.transform.TransformPoint(nextBlock.meshInfo.First(x => x.byZ == AlignmentZ.Back && x.byX == alignmentX).position);
		var joint = Vector3.Lerp(positionCurrent, positionNext, 0.5f);
		Vector3 destination = transform.InverseTransformPoint(joint);
		Vector3 destMark = meshInfo.First(x => x.byZ == AlignmentZ.Back && x.byX == alignmentX).position;
		// If the joint falls behind this block's back vertex, it is clamped to that vertex and
		// registered. For example, with the back at z = 5 and the joint at z = 4, the spot becomes
		// z = 5.
		if (joint.z < transform.TransformPoint(destMark).z)
		{
			destination = destMark;
			joint = transform.TransformPoint(destination);
			RegisterTightSpot(alignmentX, joint);
		}
	}

	/// <summary>
	/// The resolver returns null for a line that has no forced point; all three lines are moved
	/// before either mesh is rewritten.
	/// </summary>
	public void Connect(Block nextBlock, Func<Pair, Vector3?> FuncResolveTightSpot)
	{
		ReadMesh();
		nextBlock.ReadMesh();
		Connect(nextBlock, AlignmentX.Center, line =>
		{
			var pair = new Pair(this, nextBlock, line);
			return FuncResolveTightSpot(pair);
		});
		Connect(nextBlock, AlignmentX.Left, line =>
		{
			var pair = new Pair(this, nextBlock, line);
			return FuncResolveTightSpot(pair);
		});
		Connect(nextBlock, AlignmentX.Right, line =>
		{
			var pair = new Pair(this, nextBlock, line);
			return FuncResolveTightSpot(pair);
		});
		WriteMesh();
		nextBlock.WriteMesh();
	}

	private void Connect(Block nextBlock, AlignmentX alignmentX, Func<AlignmentX, Vector3?> ResolveTightSpot)
	{
		var tightSpot = ResolveTightSpot(alignmentX);
		Vector3 jointCurrent;
		Vector3 jointNext;
		if (tightSpot != null)
		{
			// One world point is converted into each block's space, so both ends coincide in the
			// world.
			jointCurrent = transform.InverseTransformPoint((Vector3)tightSpot);
			jointNext = nextBlock.transform.InverseTransformPoint((Vector3)tightSpot);
		}
		else
		{
			// Without a forced point, both ends meet at the world midpoint, as in
			// CollectTightSpots.
			var positionCurrent = transform.TransformPoint(meshInfo.First(x => x.byZ == AlignmentZ.Front && x.byX == alignmentX).position);
			var positionNext = nextBlock.transform.TransformPoint(nextBlock.meshInfo.First(x => x.byZ == AlignmentZ.Back && x.byX == alignmentX).position);
			var joint = Vector3.Lerp(positionCurrent, positionNext, 0.5f);
			jointCurrent = transform.InverseTransformPoint(joint);
			jointNext = nextBlock.transform.InverseTransformPoint(joint);
		}
		foreach (var v in meshInfo)
		{
			if (v.byZ == AlignmentZ.Front && v.byX == alignmentX)
			{
				v.position = jointCurrent;
			}
		}
		foreach (var v in nextBlock.meshInfo)
		{
			if (v.byZ == AlignmentZ.Back && v.byX == alignmentX)
			{
				v.position = jointNext;
			}
		}
	}

	public void AddCollider()
	{
		ReadMesh();
		// Each call adds another convex collider to the mesh object.
		collider = meshFilter.gameObject.AddComponent<MeshCollider>();
		collider.convex = true;
		collider.sharedMaterial = physicMaterial;
	}

	public void DefineSpawnPositions()
	{
		// Last picks the final matching vertex in each row; the spots are the midpoints of the
		// centre, left and right lines.
		var positionBackCenter = transform.TransformPoint(meshInfo.Last(x => x.byZ == AlignmentZ.Back && x.byX == AlignmentX.Center).position);
		var positionFrontCenter = transform.TransformPoint(meshInfo.Last(x => x.byZ == AlignmentZ.Front && x.byX == AlignmentX.Center).position);
		var positionBackLeft = transform.TransformPoint(meshInfo.Last(x => x.byZ == AlignmentZ.Back && x.byX == AlignmentX.Left).position);
		var positionFrontLeft = transform.TransformPoint(meshInfo.Last(x => x.byZ == AlignmentZ.Front && x.byX == AlignmentX.Left).position);
		var positionBackRight = transform.TransformPoint(meshInfo.Last(x => x.byZ == AlignmentZ.Back && x.byX == AlignmentX.Right).position);
		var positionFrontRight = transform.TransformPoint(meshInfo.Last(x => x.byZ == AlignmentZ.Front && x.byX == AlignmentX.Right).position);
		var centerSpot = Vector3.Lerp(positionBackCenter, positionFrontCenter, 0.5f);
		var leftSpot = Vector3.Lerp(positionBackLeft, positionFrontLeft, 0.5f);
		var rightSpot = Vector3.Lerp(positionBackRight, positionFrontRight, 0.5f);
		// For example, with the centre midpoint at x = 0 and the left at x = -2, the spots are at
		// 0, -1 and the mirrored +1.
		mainSpawnPositions = new Dictionary<Vector3, bool>
		{
			{ centerSpot, false },
			{ Vector3.Lerp(centerSpot, leftSpot, 0.5f), false },
			{ Vector3.Lerp(centerSpot, rightSpot, 0.5f), false },
		};
	}

	public void FreeSpawnPositions()
	{
		var keys = mainSpawnPositions.Keys.ToArray();
		foreach (var key in keys)
		{
			mainSpawnPositions[key] = false;
		}
	}

	public Vector3? OccupySpawnPosition()
	{
		if (mainSpawnPositions.All(x => x.Value == true))
			return null;
		// Shuffling by random values and taking the first free entry picks any free spot with
		// equal chance.
		var occupiedSpot = mainSpawnPositions.OrderBy(_ => UnityEngine.Random.value).First(x => x.Value == false).Key;
		mainSpawnPositions[occupiedSpot] = true;
		return occupiedSpot;
	}

	public bool HasVertex(Vector3 vertexPos)
	{
		ReadMesh();
		var vertexPosLocal = transform.InverseTransformPoint(vertexPos);
		// True when a cached vertex lies within 0.1 units of the given world point.
		return meshInfo.Any(x => (x.position - vertexPosLocal).sqrMagnitude < EPSILON);
	}

	public Vector3 DistinctTwinForVertex(Vector3 vertexPos, Vector3 errorValue)
	{
		ReadMesh();
		var vertexPosLocal = transform.InverseTransformPoint(vertexPos);
		var vertex = meshInfo.FirstOrDefault(x => (x.position - vertexPosLocal).sqrMagnitude < EPSILON);
		if (vertex == null)
			return errorValue;
		// The twin sits on the same side line at the other end; errorValue is returned if none
		// matches or if the twin coincides with the vertex.
		var twin = meshInfo.First(x => x.byX == vertex.byX && x.byZ != vertex.byZ);
		if ((twin.position - vertexPosLocal).sqrMagnitude <= EPSILON)
			return errorValue;
		return transform.TransformPoint(twin.position);
	}

	public void TranslateVertices(Vector3 neighborhood, Vector3 newPosition, List<Vector3> invalidSpots)
	{
		ReadMesh();
		var neighborhoodLocal = transform.InverseTransformPoint(neighborhood);
		var newPositionLocal = transform.InverseTransformPoint(newPosition);
		// Every cached vertex near the neighbourhood point moves, so stacked duplicates move
		// together.
		var affectedVertices = meshInfo.Where(x => (x.position - neighborhoodLocal).sqrMagnitude < EPSILON).ToList();
		foreach (var vertex in affectedVertices)
		{
			vertex.position = newPositionLocal;
		}
		// These are the unmoved vertices on the same side lines as the moved ones.
		var opposingVertices = meshInfo.Where(x => !affectedVertices.Contains(x) && affectedVertices.Any(y => y.byX == x.byX)).ToList();
		if (invalidSpots != null)
		{
			foreach (var vertex in opposingVertices)
			{
				var vpos = transform.TransformPoint(vertex.position);
				// A back vertex now ahead of the new position in world z, or a front vertex behind
				// it, is reported as invalid.
				if ((vertex.byZ == AlignmentZ.Back && vpos.z > newPosition.z) || (vertex.byZ == AlignmentZ.Front && vpos.z < newPosition.z))
				{
					invalidSpots.Add(vpos);
				}
			}
		}
		WriteMesh();
	}
}
