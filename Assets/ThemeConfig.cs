/*
 * Builds a theme from text config: either an empty named theme, or one parsed from a theme file.
 * The parser loads background and prop textures from Resources folders named after the theme,
 * applies matching lines from a companion props file, and files parsed tile sets into five
 * category lists, with each tile set line applying to the most recently opened set.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;


using System.IO;

public class ThemeConfig  {
	
	public string ThemeName;
	
	public Texture[] BackgroundChoices; // category wallpapers
	public Texture[] BuildingChoices; // buildings from city sidescrolling
	public Dictionary<string, PropConfig> PropChoices;
	/// <summary>
	/// Outer index is the tile category; both constructors create five lists, so valid categories
	/// are 0 to 4.
	/// </summary>
	public List<List<TileSetConfig>> ThemeTiles;
    public string folderRoot;

	public ThemeConfig (string themeName, string folderRoot)
	{
		ThemeName = themeName;
        this.folderRoot = folderRoot;
		BackgroundChoices = new Texture[ 0 ];
		BuildingChoices = new Texture[ 0 ];
		PropChoices = new Dictionary<string, PropConfig>();
		
		ThemeTiles = new List<List<TileSetConfig>>();
		for( int i = 0 ; i < 5 ; i++)
		{
			ThemeTiles.Add( new List<TileSetConfig>() );
		}
		SetFolder( folderRoot );
	}
	
	public ThemeConfig (string importData, bool bUseResources = true)
	{
		
		BackgroundChoices = new Texture[ 0 ];
		BuildingChoices = new Texture[ 0 ];
		PropChoices = new Dictionary<string, PropConfig>();
		ThemeTiles = new List<List<TileSetConfig>>();
		
		for( int i = 0 ; i < 5 ; i++)
		{
			ThemeTiles.Add( new List<TileSetConfig>() );
		}
		
		string[] lines; 
		// importData is a Resources name without extension when true, or a file path when false.
		if( bUseResources )
			lines = ( (TextAsset)Resources.Load( "Config/themes/" + importData + ".tfTheme" ) ).text.Split('\n');
		else
			lines = File.ReadAllLines( importData );
		
		// The first line names the theme and picks the asset folders and props file below.
		ThemeName = lines[ 0 ].Trim();
		string wallpaperAssetPath = "Art/StageAssets/" + ThemeName + "/Backgrounds";
		string propsAssetPath = "Art/StageAssets/" + ThemeName + "/Props";
		
		// The props file always comes from Resources, whatever bUseResources says.
		string[] propLines = ( (TextAsset)Resources.Load( "Config/themes/" + ThemeName + ".tfProps" ) ).text.Split('\n');
		BackgroundChoices = Resources.LoadAll( wallpaperAssetPath, typeof( Texture ) ).Cast< Texture >().ToArray();
		Texture[] propTextures= Resources.LoadAll( propsAssetPath, typeof( Texture ) ).Cast< Texture >().ToArray();
		
		// PropIndex is the texture's position in LoadAll order; duplicate texture names make Add
		// throw.
		for( int i = 0 ; i < propTextures.Length; i++ )
		{
			PropConfig prop = new PropConfig();
			prop.PropIndex = i;
			prop.PropTexture = propTextures[ i ];
			
			PropChoices.Add( propTextures[ i ].name, prop );
		}
		
		// A props line applies only when its first comma field matches a loaded texture name;
		// others are ignored.
		for( int i = 0 ; i < propLines.Length ; i++ )
		{
			string name = propLines[ i ].Split(',')[ 0 ];
			if( PropChoices.ContainsKey( name ) )
			{
				PropChoices[ name ].ImportPropConfig( propLines[ i ] );
			}
		}
		
		

		// Lines starting with '+', '~', '|', '&', '@' or '#' write to this set, so a '[' header
		// must come before them.
		TileSetConfig currTileSet = null;
		for( int i = 1; i < lines.Length ; i++ )
		{
			if( lines[ i ].Length > 0 )
			{


					if(lines[i][0] == '[')
					{
						// Drops the first and last characters, so "[Hall]" gives the name "Hall".
						currTileSet = new TileSetConfig( lines[ i ].Substring(1, lines[ i ].Length -2) );
					}
					if(lines[i][0] == '+') // tile category
					{
						currTileSet.TileCategory = int.Parse( lines[ i ].Replace("+",string.Empty ) );
						// The set is listed only when its '+' line is read, so a set with no '+'
						// line is never stored.
						ThemeTiles[ currTileSet.TileCategory ].Add( currTileSet );
					}
						
					if(lines[i][0] == '~') // background
					{
						currTileSet.BackgroundIndex = int.Parse( lines[ i ].Replace("~",string.Empty ) );
					}
					
					if(lines[i][0] == '|') // is allow chance placements
					{
						currTileSet.AllowChancePlacements = bool.Parse( lines[ i ].Replace("|",string.Empty ) );
					}
					
					if(lines[i][0] == '&') // is room unique
					{
						currTileSet.RoomIsUnique = bool.Parse( lines[ i ].Replace("&",string.Empty ) );
					}
					
					if( lines[ i ][ 0 ] == '@' )
					{
						// "@14#11" becomes "014#11", split on '#' into width 14 and height 11.
						lines[ i ] = lines[i].Replace( '@', '0' );
						string[] size = lines[ i ].Split( '#' );
					
						currTileSet.RoomWidth = int.Parse( size[ 0 ].Trim() );
						currTileSet.RoomHeight = int.Parse( size[ 1 ].Trim() );
					}
					if( lines[ i ][ 0 ] == '#' )
					{
						// "#|3|1.5|2" adds the key at position 3 of PropChoices' enumeration order
						// and position (1.5, 2); a non-numeric second field is used as the name
						// directly.
						string[] splitLine = lines[ i ].Split( '|' );
						int arrayIndex = 0;
						if(int.TryParse( splitLine[1], out arrayIndex ) )
						{
							currTileSet.TileSet.Add( PropChoices.ElementAt( arrayIndex ).Key );
						}
						else
						{
							currTileSet.TileSet.Add( splitLine[1] );
						}
						currTileSet.TilePositions.Add( new Vector2( float.Parse ( splitLine[2]), float.Parse( splitLine[3]) ) );
					}
						
				
			}
		}
		
	}

	public void SetFolder( string folder, bool bUseResources = false )
	{
		
	}
}
