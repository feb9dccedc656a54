/*
 * Holds one map tile type; its export returns an empty string.
 */
using UnityEngine;

public class MapTileConfig
{
    public EMapTileType MapTileType;

    public MapTileConfig()
    {

    }

    public string ExportMapConfig()
    {
        return string.Empty;
    }

    public void ImportMapConfig(string importData)
    {

    }
}
