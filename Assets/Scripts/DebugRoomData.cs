/*
 * Plain data holder for a room's category, name, width and height.
 */
using UnityEngine;

public class DebugRoomData
{
    public string RoomCategory;
    public string RoomName;
    public float Width;
    public float Height;
    public DebugRoomData()
    {
        
    }
}
