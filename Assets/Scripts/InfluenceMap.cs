/*
 * Divides a rectangular area into equal cells and keeps a sparse list of weighted cells, each a
 * GridSpace addressed by InfluenceIndexX/Y. World points map to cells by dividing by the cell
 * size. AddInfluenceWithRadius spreads a weight that falls off linearly with distance from the
 * centre cell. Repeat hits on a cell add their weights together.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class InfluenceMap
{
	[SerializeField]
	private float _areaWidth;
	[SerializeField]
	private float _areaHeight;
	[SerializeField]
	private int _numNodesWidth;
	[SerializeField]
	private int _numNodesHeight;
	[SerializeField]
	private EInfluenceType _influenceType;
 
	private float _nodeWidth;
    private float _nodeHeight;
	private List<GridSpace> _grid = new List<GridSpace>();
	
    /// <summary>
    /// mapType is cast straight to EInfluenceType. A 10 × 5 area with 20 × 10 cells gives cells of
    /// 0.5 × 0.5.
    /// </summary>
    public InfluenceMap(int mapType, float w, float h, int numW, int numH)
    {
		_areaWidth = w;
		_areaHeight = h;
		_numNodesWidth = numW;
		_numNodesHeight = numH;
		_nodeWidth = w / numW;
		_nodeHeight = h / numH;
		_influenceType = (EInfluenceType)mapType;
	}
	
    /// <summary>
    /// Copies the parent's area and cell counts but starts with an empty cell list.
    /// </summary>
    public InfluenceMap(EInfluenceType mapType, InfluenceMap parent)
    {
		_areaWidth = parent.AreaWidth;
		_areaHeight = parent.AreaHeight;
		_numNodesWidth = parent.WidthGridCount;
		_numNodesHeight = parent.HeightGridCount;
		_nodeWidth = _areaWidth / _numNodesWidth;
		_nodeHeight = _areaHeight / _numNodesHeight;
		_influenceType = mapType;
	}
	
	public float AreaWidth{get{return _areaWidth;} set{_areaWidth = value;}}
	public float AreaHeight{get{return _areaHeight;} set{_areaHeight = value;}}
	
	public int WidthGridCount{get{return _numNodesWidth;} set{_numNodesWidth = value;}}
	public int HeightGridCount{get{return _numNodesHeight;} set{_numNodesHeight = value;}}
	
	public EInfluenceType InfluenceMapType{get{return _influenceType;} set{_influenceType = value;}}
	
	public List<GridSpace> InfluenceNodes{get{return _grid;} set{_grid = value;}}

    public void AddInfluenceNodeAtPoint(Vector2 origin, float weighting)
    {
        // Truncates to a cell: with 0.5-wide cells, the point (1.3, 0.9) lands in cell (2, 1).
        int x = (int)(origin.x / _nodeWidth);
        int y = (int)(origin.y / _nodeHeight);
        AddInfluenceNode(x, y, weighting);
    }

    public void AddInfluenceWithRadius(Vector2 origin, float radius, float coreWeight, float outerWeight)
    {
        // The cell radius uses the width for both axes, and the weight step divides the
        // core-to-outer difference by at least one.
        var nodeRadius = (int)(radius / _nodeWidth);
        int x = (int)(origin.x / _nodeWidth);
        int y = (int)(origin.y / _nodeHeight);

        float totalDif = coreWeight - outerWeight;
        float delta = totalDif / Math.Max(nodeRadius, 1);
        for (int i = x - nodeRadius; i <= x + nodeRadius; i++)
        {
            for (int j = y - nodeRadius; j <= y + nodeRadius; j++)
            {
                if (i < 0 || j < 0 || i >= _numNodesWidth || j >= _numNodesHeight)
                    continue;
                // Skips cells whose lower corner is at or beyond radius from origin. Example:
                // radius 1.0 on 0.5 cells gives nodeRadius 2; core 5 and outer 1 give delta 2, so
                // a cell one ring out adds 3.
                var v = Vector2.Distance(new Vector2(i * _nodeWidth, j * _nodeHeight), origin);
                if (v >= radius)
                    continue;
                AddInfluenceNode(i, j, coreWeight - delta * Math.Max(Math.Abs(x - i), Math.Abs(y - j)));
            }
        }
    }

	public GridSpace AddInfluenceNode(int x, int y, float weighting)
    {
	    // A matching cell gets the weight added, so repeated calls accumulate; a new cell starts
	    // at the weight itself, not 1 plus the weight.
	    foreach( GridSpace tNode in _grid)
        {
	        if(tNode.InfluenceIndexX == x && tNode.InfluenceIndexY == y)
            {
	            tNode.NodeWeighting +=weighting;	
	            return tNode;
	        }
	    }

        GridSpace gsNode = new GridSpace(x, y, this, null) {NodeWeighting = weighting};
        _grid.Add(gsNode);
        return gsNode;
    }
	
	public void RemoveInfluenceNode(int x, int y)
    {
	    // Removes only the first cell with these indices, and does nothing when none matches.
	    for (int i = 0; i < _grid.Count; i++)
        {
	        if(_grid[i].InfluenceIndexX == x && _grid[i].InfluenceIndexY == y)
            {
	            _grid.Remove(_grid[i]);
	            return;
	        }
	    }
	}
}
