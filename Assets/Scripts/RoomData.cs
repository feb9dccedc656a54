/*
 * Holds a room's size, integer position, tile set config and objective flag.
 */
using UnityEngine;

public class RoomData
{
    public Vector2 RoomSize;
    public int PositionX;
    public int PositionY;
    public TileSetConfig RoomConfig;
    public bool IsObjectiveRoom;
    public RoomData()
    {
        
    }
}
