/*
 * Builds the A* search grid from a tile flag map and runs path searches for enemies as coroutines,
 * reporting results through Enemy.FindPathCallback. PassNodes starts GeneratePathingMap, which
 * fills the static _searchNodes table and then links neighbours, setting MapGenerationComplete
 * when done. FindPath registers the enemy in the static _pathStatus table and starts DoFindPath.
 * That coroutine snaps start and target to nodes and runs GeneratePath. GeneratePath expands nodes
 * across frames, rebuilds the route from its parent table, and sets the enemy's flag to true when
 * it ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public class PathFinder : MonoBehaviour
{
    /// <summary>
    /// Shared by every PathFinder and by GridSpace.DetermineNeighbours; keyed by tile index (x, y,
    /// 0) and replaced on each PassNodes call.
    /// </summary>
    public static Dictionary<Vector3, GridSpace> _searchNodes;

    public Dictionary<Vector3, GridSpace> PublicCache { get { return _searchNodes; } }

    /// <summary>
    /// Kept for OnDrawGizmos, which reads it on every frame while F6 is held.
    /// </summary>
    public PathFinderFlag[,] parentPathMap;

    public Dictionary<Vector3, GridSpace> _localActiveCache;
    public static PathFinder instance;

    private float _mapWidth;
	private float _mapHeight;
    private int _tileSizeWidth;
    private int _tileSizeHeight;

    private Dictionary<GridSpace, double> _fValues;
    private Dictionary<GridSpace, double> _gValues;
    private List<GridSpace> _openList;
    private List<GridSpace> _closedList;
    private List<GridSpace> _finalCache = new List<GridSpace>();
    private GridSpace _pathSource;
    private GridSpace _pathTarget;
    private List<InfluenceMap> _influences;

    private GameObject _startObj;
    private GameObject _endObj;
    private GameObject _debugMarker;

    private int _numTilesWidth;
    private int _numTilesHeight;

    private bool _bSearching;

    private int _pathLength;
    private int _targetPathLength;

    /// <summary>
    /// Holds one flag per enemy: false while its search runs, true once GeneratePath ends, whether
    /// or not a path was found. DoFindPath waits on it.
    /// </summary>
    private static Dictionary<Enemy, bool> _pathStatus = new Dictionary<Enemy, bool>();

    /// <summary>
    /// Positions are index × TILE_SIZE, and both axes of the flag map are read up to MAP_WIDTH.
    /// </summary>
    public const float TILE_SIZE = 0.64f;
    public const int MAP_WIDTH = 568;

    public static List<Vector3> ObstacleMap;
    public static List<Vector3> CoverMap;

    /// <summary>
    /// False from PassNodes until neighbour linking finishes.
    /// </summary>
    public static bool MapGenerationComplete = false;

    /// <summary>
    /// Tries the truncated tile-index key first, so (1.40, 0.70) tries (2, 1, 0). Otherwise it
    /// returns the first node within two tiles in dictionary order, or null.
    /// </summary>
    public GridSpace NearestNode(Vector3 location, bool useGlobal = true)
    {
        float dist = float.MaxValue;
        Vector2 centre;
        centre.x = (int) (location.x/TILE_SIZE);
        centre.y = (int)(location.y / TILE_SIZE);
        if (_searchNodes.ContainsKey(centre))
            return _searchNodes[centre];

        var arr = _searchNodes.Where(p => Vector2.Distance(location, p.Value.Position) < TILE_SIZE*2)
            .Select(p => p.Value).ToArray();
        if (arr.Length > 0)
            return arr[0];

        return null;
    }

    public void HidePreviousPath()
    {
    }

    /// <summary>
    /// Clears the flag before the coroutine starts so callers can poll it for the rebuilt grid.
    /// </summary>
    public void PassNodes(PathFinderFlag[,] pathingMap)
    {
        MapGenerationComplete = false;
        parentPathMap = pathingMap;
        StartCoroutine(GeneratePathingMap(pathingMap));
    }

    /// <summary>
    /// Creates all nodes in one frame, then yields once before linking neighbours; linking must
    /// follow creation because every neighbour is looked up in _searchNodes.
    /// </summary>
    IEnumerator GeneratePathingMap(PathFinderFlag[,] pathMap)
    {
        var k = Vector2.zero;
        _searchNodes = new Dictionary<Vector3, GridSpace>();
        for(int i = 0; i<MAP_WIDTH; i++)
        {
            for(int j = 0; j<MAP_WIDTH; j++)
            {
                // Flag 0 means no tile, so no node is created there.
                if ((int) pathMap[i, j] == 0)
                    continue;
                k.x = i;
                k.y = j;
                var gs = new GridSpace {Position = k * TILE_SIZE};
                PathFinderFlag flag = pathMap[i, j];
                // Any of the four blocking bits marks the node as an obstacle, which the search
                // never steps onto.
                if ((flag & PathFinderFlag.Obstacle) != 0)
                    gs.IsObstable = true;
                if ((flag & PathFinderFlag.Wall) != 0)
                    gs.IsObstable = true;
                if ((flag & PathFinderFlag.Cover) != 0)
                    gs.IsObstable = true;
                if ((flag & PathFinderFlag.Destructable) != 0)
                    gs.IsObstable = true;

                // k becomes a Vector3 key with z 0, the same form NearestNode and
                // DetermineNeighbours look up.
                _searchNodes.Add(k, gs);
            }
        }
        yield return 0;

        foreach (KeyValuePair<Vector3, GridSpace> kvp in _searchNodes)
        {
            kvp.Value.DetermineNeighbours(ref pathMap);
        }

        MapGenerationComplete = true;
    }

    /// <summary>
    /// The obstacle and cover lists are static, so only the first PathFinder to start creates them.
    /// </summary>
    void Start()
    {
        _influences = new List<InfluenceMap>();
        instance = this;

        if (ObstacleMap != null) return;
        ObstacleMap = new List<Vector3>();
        CoverMap = new List<Vector3>();
    }

    void OnDrawGizmos()
    {

        if (!Input.GetKey(KeyCode.F6))
            return;
        // Each flagged cell gets up to three translucent strips (red for obstacle, blue for wall,
        // green for walkable) plus a black outline.
        Color[] c = new Color[6];

        for (int i = 0; i < MAP_WIDTH; i++)
        {
            for (int j = 0; j < MAP_WIDTH; j++)
            {
                if ((int)parentPathMap[i, j] == 0)
                    continue;

                PathFinderFlag flag = parentPathMap[i, j];
                c[0] = Color.white;
                c[1] = Color.white;
                c[2] = Color.white;
                c[3] = Color.white;
                c[4] = Color.white;
                c[5] = Color.white;
                int num = 0;

                if ((flag & PathFinderFlag.Obstacle) != 0)
                {
                    c[num] = Color.red;
                    num++;
                }
                if ((flag & PathFinderFlag.Wall) != 0)
                {
                    c[num] = Color.blue;
                    num++;
                }
                if ((flag & PathFinderFlag.Walkable) != 0)
                {
                    c[num] = Color.green;
                    num++;
                }

                // Strip width splits the tile by the flag count, and each strip shifts by half a
                // width. Two flags give 0.32-wide strips at offsets 0 and 0.16. With no matching
                // flag, num is 0 and no strip is drawn.
                float width = TILE_SIZE / num;
                float hopDistance = width * 0.5f;

                for (int m = 0; m < num; m++)
                {
                    c[m].a = 0.7f;
                    Gizmos.color = c[m];
                    Gizmos.DrawCube(new Vector3(i * TILE_SIZE + (m * hopDistance), j * TILE_SIZE, -15), new Vector3(width, TILE_SIZE, 0.2f));
                }
                Gizmos.color = Color.black;
                Gizmos.DrawWireCube(new Vector3(i * TILE_SIZE, j * TILE_SIZE, -15), Vector3.one * TILE_SIZE);
            }
        }
    }

    void Awake()
    {
        instance = this;
    }
    /// <summary>
    /// Resets the enemy's status to false before starting, so DoFindPath does not see a stale true
    /// left from an earlier search.
    /// </summary>
    public void FindPath(Enemy enemyCallback, Vector3 start, Vector3 target, Vector2 blockCentre, int pathLength = 20, float blockedRadius = 0)
    {
        if (!_pathStatus.ContainsKey(enemyCallback))
            _pathStatus.Add(enemyCallback, false);

        _pathStatus[enemyCallback] = false;

        StartCoroutine(DoFindPath(enemyCallback, start, target, blockCentre, pathLength, blockedRadius));
    }

    IEnumerator DoFindPath(Enemy eC, Vector3 start, Vector3 target, Vector2 blockCentre, int pathLength = 20, float blockedRadius = 0)
    { 
        // Either node can be null when no node lies within two tiles.
        GridSpace gStart = NearestNode(start);
        GridSpace gTarget = NearestNode(target);
        Init(gStart, gTarget);
        _pathLength = 0;
        _targetPathLength = pathLength;
        // No search runs when both snap to the same node; the callback gets _finalCache, which
        // nothing in this class fills.
        if (gStart == gTarget)
        {
            if (eC != null)
            {
                eC.FindPathCallback(_finalCache);
            }
        }
        else
        {
            // Holds this coroutine until GeneratePath sets the enemy's flag.
            StartCoroutine(GeneratePath(gStart, gTarget, eC, blockCentre, blockedRadius));
            while (!_pathStatus[eC])
            {
                yield return 0;
            }
        }
    }
    /// <summary>
    /// Picks a random tile from the ring between 5 and 10 tiles around start, filtered by
    /// GameDirector.GetSolidTiles, and paths to it. When none remain, the enemy gets no callback.
    /// </summary>
    public void FindPathInRange(Vector3 start, int minRange, int maxRange, Enemy enemyCallback)
    {
        var startSpace = NearestNode(start);
        var centre = (Vector2) startSpace.IndexPosition;
        GridSpace endPoint;
        Vector3 target = Vector3.zero;

        var nodes = new List<GridSpace>();

        var x = (int)(start.x / TILE_SIZE);
        var y = (int)(start.y / TILE_SIZE);

        var playerArea = GameDirector.instance.GetPlacedTilesInRadius(x, y, 5);
        var scanArea = GameDirector.instance.GetPlacedTilesInRadius(x, y, 10);
        // Removing the inner radius leaves only tiles between the two radii.
        foreach (Vector2 tPlAr in playerArea)
        {
            scanArea.Remove(tPlAr);
        }
        playerArea.Clear();
        playerArea = null;

        scanArea = GameDirector.instance.GetSolidTiles(scanArea);
        for (int i = 0; i < scanArea.Count; i++)
        {
            // Tile coordinates from GameDirector are used directly as _searchNodes keys.
            nodes.Add(_searchNodes[scanArea[i]]);
        }
        if (nodes.Count == 0)
            return;

        endPoint = nodes[Random.Range(0, nodes.Count)];
        // With blockCentre at zero and blockedRadius 0, only a node exactly at the origin is
        // passed over when choosing the lowest f.
        FindPath(enemyCallback, new Vector3(start.x, start.y, 0), new Vector3(endPoint.Position.x, endPoint.Position.y, 0), Vector2.zero);
    }

    /// <summary>
    /// Returns _finalCache without searching; when start equals target it also calls
    /// FindPathCallback on an Enemy attached to this object.
    /// </summary>
    public List<GridSpace> FindPath(GridSpace start, GridSpace target, int pathLength = 20)
    {
        if (start == target)
        {
            Debug.Log("Unable to find path. Target is start point");
            GetComponent<Enemy>().FindPathCallback(_finalCache);
        }

        Init(start, target);

        Debug.Log("Generating Path");

        return _finalCache;
    }
    
    void FinalPath(GridSpace start, GridSpace end, Enemy eC)
    {

    }

    /// <summary>
    /// Keeps all search state local to the call, so searches for different enemies can run at the
    /// same time. It yields after each neighbour check and each expansion, which spreads one search
    /// over many frames.
    /// </summary>
    IEnumerator GeneratePath(GridSpace pathSource, GridSpace pathTarget, Enemy eC, Vector2 blockCentre, float blockedRadius = 0)
    {
        var gValues = new Dictionary<GridSpace, double>();
        var fValues = new Dictionary<GridSpace, double>();
        var openList = new List<GridSpace>();
        var closedList = new List<GridSpace>();
        var parents = new Dictionary<GridSpace, GridSpace>();
        int pathLength = 0;

        HidePreviousPath();

        // The source starts with g 0 and f equal to its Manhattan distance to the target.
        SetGValue(ref gValues, pathSource, 0.0);
        SetFValue(ref fValues, ref gValues, ref pathTarget, pathSource);
        openList.Add(pathSource);

        var finalPath = new List<GridSpace>();
        GridSpace activeNode = null;
        bool bSearching = false;
        if (!bSearching)
        {

            bSearching = true;

            while (openList.Count > 0)
            {
                pathLength++;
                // Scans linearly for the lowest f. Nodes within blockedRadius of blockCentre are
                // never chosen by the scan. openList[0] is the default, though, so it is still
                // taken when no other node qualifies.
                GridSpace currentTile = openList[0];
                double smallestF = double.MaxValue;
                foreach (GridSpace grid in openList)
                {
                    if (grid == null)
                        continue;
                    if (fValues[grid] < smallestF && Vector3.Distance(grid.Position, blockCentre) > blockedRadius)
                    {
                        currentTile = grid;
                        smallestF = fValues[grid];
                    }
                }


                // A single open node is taken regardless of the blocked area.
                activeNode = (openList.Count == 1) ? openList[0] : currentTile;
                if (activeNode == null)
                {
                    break;
                }
                if (activeNode == pathTarget)
                {
                    bSearching = false;
                    finalPath = new List<GridSpace>();
                    closedList.Clear();
                    closedList.Add(pathTarget);
                    // Walks parents back from the target to the source, leaving the source out.
                    // Example: if T's parent is B, B's is A and A's is S, it collects [T, B, A],
                    // which is reversed to [A, B, T].
                    GridSpace parentGrid = parents.ContainsKey(pathTarget) ? parents[pathTarget] : null;

                    int _pathTicker = 0;
                    while (parentGrid != pathSource && parentGrid != null)
                    {
                        closedList.Add(parentGrid);
                        parentGrid = parents.ContainsKey(parentGrid) ? parents[parentGrid] : null;
                        yield return null;
                    }
                    for (int i = closedList.Count - 1; i >= 0; i--)
                    {
                        finalPath.Add(closedList[i]);
                        yield return null;

                    }
                    _pathStatus[eC] = true;
                    closedList.Clear();
                    closedList = null;
                    openList.Clear();
                    openList = null;
                    if (eC != null)
                    {
                        eC.FindPathCallback(finalPath);
                    }
                    break;
                }
                foreach (GridSpace neighbour in activeNode.Neighbours)
                {
                    // Obstacle neighbours are never entered or costed.
                    if (!neighbour.IsObstable)
                    {
                        double tempG;
                        if (gValues.ContainsKey(activeNode))
                        {
                            tempG = gValues[activeNode] + activeNode.CostTo(neighbour);
                        }
                        else
                        {
                            tempG = activeNode.CostTo(neighbour);
                            SetGValue(ref gValues, activeNode, activeNode.CostTo(neighbour));
                        }
                        double tempH = neighbour.CalcHeuristicValue(pathTarget);
                        // A new node gets g, f and a parent and joins the open list. A node
                        // already seen, including a closed one, is re-parented only when this
                        // route gives it a lower g.
                        if (!openList.Contains(neighbour) && !closedList.Contains(neighbour))
                        {
                            SetGValue(ref gValues, neighbour, tempG);
                            SetFValue(ref fValues, ref gValues, ref pathTarget, neighbour);
                            parents[neighbour] = activeNode;
                            openList.Add(neighbour);
                        }
                        else
                        {
                            if (gValues.ContainsKey(neighbour))
                            {
                                if (tempG < gValues[neighbour])
                                {
                                    SetGValue(ref gValues, neighbour, tempG);
                                    SetFValue(ref fValues, ref gValues, ref pathTarget, neighbour);
                                    parents[neighbour] = activeNode;
                                }
                            }
                        }
                    }
                    yield return null;
                }
                openList.Remove(activeNode);
                closedList.Add(activeNode);
              
                yield return null;
            }
        }
        // Reached when the open list runs out or no node can be chosen; the flag is set but no
        // callback is made.
        _pathStatus[eC] = true;
        yield return 0;
    }

    public void Init(GridSpace source, GridSpace target)
    {
    }

    void SetGValue(ref Dictionary<GridSpace, double> gValues, GridSpace node, double newValue)
    {
        if (node == null)
            return;
        if (gValues.ContainsKey(node))
        {
            gValues[node] = newValue;
        }
        else
        {
            gValues.Add(node, newValue);
        }
    }

    /// <summary>
    /// f is g plus the Manhattan distance to the target; the node's g must already be stored, or
    /// the lookup throws.
    /// </summary>
    void SetFValue(ref Dictionary<GridSpace, double> fValues, ref Dictionary<GridSpace, double> gValues, ref GridSpace pathTarget, GridSpace node)
    {
        if (node == null)
            return;
        if (fValues.ContainsKey(node))
        {
            fValues[node] = gValues[node] + node.CalcHeuristicValue(pathTarget);
        }
        else
        {
            fValues.Add(node, gValues[node] + node.CalcHeuristicValue(pathTarget));
        }
    }

    public Dictionary<Vector3, GridSpace> SearchNodes
    {
        get { return _searchNodes; }
        set { _searchNodes = value; }
    }
}
