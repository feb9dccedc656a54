/*
 * Groups tile GameObjects so a chunk can be shown or hidden at once; tiles are added one by one,
 * and EnableChunk or DisableChunk sets every listed tile's active state.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapChunk 
{

    public static int ChunkSize = 24;
    private List<GameObject> _chunkTiles;










    public MapChunk()
    {
    // The 256 only preallocates; the list still grows past it.
    _chunkTiles = new List<GameObject>(256);


    }

    ~MapChunk()
    {

        // The finalizer empties the list but does not destroy the tiles themselves.
        _chunkTiles.Clear();
        _chunkTiles.Capacity = 0;
        _chunkTiles = null;
    }

    /// <summary>
    /// Adds a tile to the chunk.
    /// </summary>
    /// <param name="t">The tile.</param>
    public void AddChunk(GameObject t)
    {
        _chunkTiles.Add(t);
    }

    public void EnableChunk()
    {

        for (int i = 0; i < _chunkTiles.Count; i++)
        {
            _chunkTiles[i].SetActive(true);
        }
    }
    
    public void DisableChunk()
    {


        for (int i = 0; i < _chunkTiles.Count; i++)
        {
            _chunkTiles[i].SetActive(false);
        }
    }
}
