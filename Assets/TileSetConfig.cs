/*
 * Holds one room layout: parallel lists of tile names and positions, plus background, category,
 * size and placement flags. It can be built with defaults, with a name only, or as a copy of
 * another set.
 */
using UnityEngine;
using System.Collections.Generic;

public class TileSetConfig {
	public string TileName;
	public int BackgroundIndex; // what index background to use
	public int TileCategory;
	public List<string> TileSet; // textureNames - genericness here
	
	public List<Vector2> TilePositions;
	public List<PropConfig> WallSet;
	
	public int RoomWidth;
	public int RoomHeight;
	
	public List<Vector2> EnemySpawnPositions;
	
	public bool AllowChancePlacements;
	public bool RoomIsUnique;

	/// <summary>
	/// Defaults to a 14 by 11 room.
	/// </summary>
	public TileSetConfig ()
	{
		BackgroundIndex = 0;
		TileSet = new List<string>();
		WallSet = new List<PropConfig>();
		TilePositions = new List< Vector2>();
		EnemySpawnPositions = new List<Vector2>();
		RoomWidth = 14;
		RoomHeight = 11;
		AllowChancePlacements = false;
		RoomIsUnique = false;
	}
	
	/// <summary>
	/// TileSet, TilePositions and WallSet get new lists, but WallSet still holds the same
	/// PropConfig objects and EnemySpawnPositions is the parent's own list, so edits to it reach
	/// both sets.
	/// </summary>
	public TileSetConfig( TileSetConfig parentClone )
	{
		TileName = parentClone.TileName + " Copy";
		BackgroundIndex = parentClone.BackgroundIndex;
		TileSet = new List<string>( parentClone.TileSet );
		TilePositions = new List<Vector2>( parentClone.TilePositions );
		WallSet = new List<PropConfig>( parentClone.WallSet );
		TileCategory = parentClone.TileCategory;
		EnemySpawnPositions = parentClone.EnemySpawnPositions;
		RoomWidth = parentClone.RoomWidth;
		RoomHeight = parentClone.RoomHeight;
		AllowChancePlacements = parentClone.AllowChancePlacements;
		RoomIsUnique = parentClone.RoomIsUnique;
	}
	
	/// <summary>
	/// RoomWidth and RoomHeight stay 0 here; ThemeConfig sets them only from a '@' line.
	/// </summary>
	public TileSetConfig( string name )
	{
		TileName = name;
		BackgroundIndex = 0;
		TileSet = new List<string>();
		WallSet = new List<PropConfig>();
		TilePositions = new List< Vector2>();
		EnemySpawnPositions = new List<Vector2>();
		AllowChancePlacements = false;
		RoomIsUnique = false;
	}
}
