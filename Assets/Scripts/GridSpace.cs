/*
 * Represents one tile of the search grid: a world position, tile indices derived from it, an
 * obstacle flag, and a weighting that multiplies step cost. PathFinder creates these from its flag
 * map and stores them in the static _searchNodes table, keyed by tile index. It links neighbours
 * only once every node exists, because DetermineNeighbours looks each neighbour up in that table.
 * InfluenceMap reuses the type as a weighted cell addressed by its index properties.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GridSpace
{

    private GridSpace _parent;

    private List<GridSpace> _neighbours;
    private Vector2 _position;
    private bool _bIsObstacle;
    /// <summary>
    /// This is the neutral multiplier; ResetWeighting restores it, and changes made per owner are
    /// added on top of it.
    /// </summary>
    private float _nodeWeighting = 1.0f;

    private int _indexX;
    private int _indexY;
    private Vector3 _indexPosition;
    private GameObject _marker; 

    //influence stuff
    private Dictionary<InfluenceMap, float> _influenceModifications;
    private int _influenceRadius;

    public GridSpace()
    {
        _influenceModifications = new Dictionary<InfluenceMap, float>();
    }

    /// <summary>
    /// Sets only the indices; Position and IndexPosition stay at zero.
    /// </summary>
    public GridSpace(int x, int y, InfluenceMap nodeMap, GameObject debugMarker)
    {
        _indexX = x;
        _indexY = y;
        _influenceModifications = new Dictionary<InfluenceMap, float>();
    }




    public GridSpace Parent
    {
        get { return _parent; }
        set { _parent = value; }
    }

    public List<GridSpace>  Neighbours
    {
        get { return _neighbours; }
        set { _neighbours = value; }
    }


    public Vector3 IndexPosition
    {
        get { return _indexPosition; }
    }

    public Vector2 Position
    {
        get { return _position; }
        // The indices truncate world position divided by tile size, so (1.30, 0.70) gives indices
        // (2, 1), and IndexPosition mirrors them with z set to 0.
        set
        {
            _position = value;
            _indexX = (int)(value.x / PathFinder.TILE_SIZE);
            _indexY = (int)(value.y / PathFinder.TILE_SIZE);
            _indexPosition.x = _indexX;
            _indexPosition.y = _indexY;

        }
    }

    public bool IsObstable
    {
        get { return _bIsObstacle; }
        set { _bIsObstacle = value; }
    }

    public int InfluenceIndexX
    {
        get { return _indexX; }
        set { _indexX = value; }
    }

    public int InfluenceIndexY
    {
        get { return _indexY; }
        set { _indexY = value; }
    }

    public GameObject Marker
    {
        get { return _marker; }
        set { _marker = value; }
    }

    public float NodeWeighting
    {
        get { return _nodeWeighting; }
        set { _nodeWeighting = value; }
    }

    public int InfluenceRadius
    {
        get { return _influenceRadius; }
        set { _influenceRadius = value; }
    }

    /// <summary>
    /// Each owner contributes one delta, which is replaced on a repeat call. Starting from 1.0,
    /// owner A adding 0.5 gives 1.5; a later call from A with 0.2 backs out the 0.5 and gives 1.2.
    /// </summary>
    public void AlterWeighting(float delta, InfluenceMap owner)
    {
        if (_influenceModifications.ContainsKey(owner))
        {
            _nodeWeighting -= _influenceModifications[owner];
            _influenceModifications[owner] = delta;
            _nodeWeighting += delta;
        }
        else
        {
            _influenceModifications.Add(owner, delta);
            _nodeWeighting += delta;
        }
    }

    public void ResetWeighting()
    {
        _nodeWeighting = 1.0f;
        _influenceModifications.Clear();
    }

    /// <summary>
    /// Rounds rather than truncates, so a position built as index × tile size maps back to its own
    /// index even when the division lands just under a whole number.
    /// </summary>
    public void DetermineNeighbours(ref PathFinderFlag[,] pathMap)
    {
        var centre = Vector2.zero;
        centre.x = (float)Math.Round(Position.x / PathFinder.TILE_SIZE);
        centre.y = (float)Math.Round(Position.y / PathFinder.TILE_SIZE);
        _neighbours = new List<GridSpace>();
        Vector3 tVec = centre;
        for (float x = -1; x <= 1; x++)
        {
            for (float y = -1; y <= 1; y++)
            {
                tVec.x = centre.x + x;
                tVec.y = centre.y + y;
                // Skips cells at index 0 or at MAP_WIDTH or beyond on either axis, cells flagged 0
                // in the map, and the tile itself.
                if (tVec.x <= 0.0f || tVec.x >= PathFinder.MAP_WIDTH)
                    continue;
                if (tVec.y <= 0.0f || tVec.y >= PathFinder.MAP_WIDTH)
                    continue;
                if (pathMap[(int)tVec.x, (int)tVec.y] == 0)
                    continue;
                if (x == 0.0f && y == 0.0f)
                    continue;

                // Keys are tile indices with z 0, matching how GeneratePathingMap stores nodes;
                // cells with no node are left out.
                GridSpace gs = PathFinder._searchNodes.ContainsKey(tVec) ? PathFinder._searchNodes[tVec] : null;
                if (gs == null) continue;
                _neighbours.Add(gs);
            }
        }
    }

    /// <summary>
    /// The cost is the child's weighting times the Manhattan distance in world units, so a diagonal
    /// step at weighting 2 costs 2 × (0.64 + 0.64) = 2.56.
    /// </summary>
    public double CostTo(GridSpace child)
    {
        return ((child.NodeWeighting) * (Math.Abs(Position.x - child.Position.x) + Math.Abs(Position.y - child.Position.y)));
    }

    public double CalcHeuristicValue(GridSpace end)
    {
        return (Math.Abs(Position.x - end.Position.x) + Math.Abs(Position.y - end.Position.y));
    }
}
