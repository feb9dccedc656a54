/*
 * Builds a procedural tile level on a 568 by 568 cell grid inside coroutines. A random walker
 * carves corridors, then objective rooms and ordinary rooms are stamped at points the walker
 * recorded, and props, spawn points and gap filling follow. Each placed cell updates
 * tileNeighborMap so that the empty cells around it carry bits naming their placed neighbours, and
 * the wall passes turn those bit patterns into border and corner sprites through lookup
 * dictionaries. LetsGoPowerRangersDooDooDooDooDoo starts a local build and EverybodyDoTheDinosaur
 * starts one from host data; both run Initialise before PlayTheGenerationGameWithJimDavidson,
 * which seeds UnityEngine.Random, runs GenerateLevel and then the theme's wall pass, and hands the
 * results to other systems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class LevelGeneratorV4 : MonoBehaviour
{
	/// <summary>
	/// Heading of the corridor walker in GenerateLevel; each step moves the walk position by
	/// config.StepSize cells along this heading.
	/// </summary>
	private enum EDirection
	{
		Up,
		Down,
		Left,
		Right
	}

	/// <summary>
	/// Per-cell bit flags. An empty cell collects one bit for each placed neighbour, seen from that
	/// cell: the cell to the right of a placed tile gains Left. TilePlaced sets all 16 low bits, so
	/// a filled cell reads exactly TilePlaced whatever bits are OR'ed into it later. That is why
	/// IsTilePlaced can test with equality, and why a value that is neither 0 nor TilePlaced means
	/// "empty but touching the level".
	/// </summary>
	[Flags]
	public enum NeighborDirection
	{
		None = 0,
		Left = 1,
		Right = 2,
		Up = 4,
		Down = 8,
		Cardinal = 0xF,
		UpLeft = 0x10,
		UpRight = 0x20,
		DownLeft = 0x40,
		DownRight = 0x80,
		Walkable = 0x100,
		Wall = 0x200,
		TilePlaced = 0xFFFF
	}

	/// <summary>
	/// Side length, in cells, of every per-cell array: tileNeighborMap, tilePathingMap and roomMap.
	/// </summary>
	private const int MaxMapSize = 568;

	private const int _chunkSize = 32;

	private int rayTicker = 150;

	public tk2dSpriteAnimation propAnimationCollection;

	public tk2dSprite tilePrefab;

	public tk2dSprite innerTile;

	public tk2dSprite outerTile;
	public tk2dSprite[] corners;
	public tk2dSprite[] outerCorners;
	/// <summary>
	/// Holds the grid cell of the first floor tile. It is scaled by Tile.TILE_SIZE only when it is
	/// passed on as the spawn base.
	/// </summary>
	private Vector3 firstTilePlacedPosition;
	/// <summary>
	/// World-space centres of every loaded room, filled by LoadTile and handed to the camera
	/// together with the chunks.
	/// </summary>
	private List<Vector2> _roomCentres;

	private bool bOuterWalls;

	/// <summary>
	/// True only while GenerateLevel runs, so only core floor tiles receive the Walkable pathing
	/// flag in MarkTileNeighborMap.
	/// </summary>
	private bool bPlacingCore;

	public Tile PropPrefab;

	/// <summary>
	/// Seed parsed from the host's map message; it replaces the random seed when
	/// PlayTheGenerationGameWithJimDavidson runs with bNetwork set.
	/// </summary>
	private int networkSeed;

	private string roomNetworkData = string.Empty;

	private GameObject mapParent;

	public tk2dTextMesh LoadingText;

	/// <summary>
	/// Count of floor tiles actually instantiated. GenerateLevel's walk loop and DisplayProgress
	/// both stop once it reaches tileMax.
	/// </summary>
	private int tileCount;

	private int corridorTick;

	private int tileMax;

	private int objectiveTicker;

	private List<Vector2> tileMap;

	public static bool IsGeneratingLevel;

	private Vector2 startPos;

	/// <summary>
	/// Cells where corridor props will be spawned. Room tiles placed later remove their own cell
	/// from this list.
	/// </summary>
	private List<Vector2> _corridorTiles;

	private string networkData;

	private GeneratorConfig config;

	private List<Vector2> roomTiles = new List<Vector2>();

	/// <summary>
	/// Counts PlaceTile calls that hit an already placed or out-of-bounds cell; used only for the
	/// recycled percentage in the log.
	/// </summary>
	private int recycleCount;

	private int deadEndTick;

	private int deadEndCount;

	private int dirChanges;

	private int roomCount;

	/// <summary>
	/// Cells claimed by rooms. DoesRoomOverlap reads it so that new rooms do not land on claimed
	/// cells.
	/// </summary>
	private Dictionary<Vector3, GridSpace> pathMap;

	private List<DebugRoomData> _debugRooms;

	private List<PropConfig> _randomProps;

	private ThemeConfig _themeData;

	private TileSetConfig _tileConfig;

	/// <summary>
	/// Maps a room size to keys of the form "setIndex-configIndex" that point into
	/// _themeData.ThemeTiles. It is built once per level in GenerateLevel.
	/// </summary>
	private Dictionary<Vector2, List<string>> _roomChoices;

	/// <summary>
	/// Generator configs grouped by theme name, in file order. They are later indexed by
	/// (int)stage, so for each theme the lines in the file must follow the stage enum order.
	/// </summary>
	private Dictionary<string, List<GeneratorConfig>> _allGeneratorConfig;

	private bool bInitialised;

	private int _currentX;

	private int _currentY;

	private NeighborDirection[,] tileNeighborMap;

	private bool[,] roomMap;

	/// <summary>
	/// Pathfinding flags per cell (walkable, wall, obstacle, cover and so on), passed to PathFinder
	/// after generation.
	/// </summary>
	private PathFinderFlag[,] tilePathingMap;

	/// <summary>
	/// Maps neighbour bit patterns to border and corner sprites. Patterns with no entry are handled
	/// by FillInvalidNeighbors or marked without a sprite.
	/// </summary>
	private Dictionary<NeighborDirection, tk2dSprite> neighborToPrefabMap;

	private Dictionary<NeighborDirection, tk2dSprite> outerNeighborToPrefabMap;

	private int randomSeed;

	public int LevelSeed
	{
		get { return randomSeed; }
	}

	private List<Vector3> _enemySpawnMap;

	private List<Vector3> _secondarySpawnMap;

	/// <summary>
	/// Buckets of instantiated tiles by grid region. A cell (x, y) belongs to chunk [x / ChunkSize,
	/// y / ChunkSize].
	/// </summary>
	private MapChunk[,] _groundChunks;

	private void ClearLevel()
	{
		GC.Collect();
	}

	private void Start()
	{
	}

	/// <summary>
	/// Loads the theme's tile, prop and border prefabs by asset name and parses the generator
	/// config, one config per line longer than 15 characters. Each First call throws if the theme
	/// folder lacks a prefab with that name. corners and outerCorners must already have at least 12
	/// slots, because they are only written here, not allocated. The two neighbour dictionaries are
	/// rebuilt from scratch on every call, which keeps the Add calls in
	/// ConfigureNeighborToPrefabMap from hitting duplicate keys on a second generation.
	/// </summary>
	private void Initialise()
	{
		string[] configLines = ((TextAsset)Resources.Load("Config/generatorConfig")).text.Split("\n"[0]);
		UnityEngine.Object[] themeAssets = Resources.LoadAll("Prefabs/LevelGeneration/" + CentralHQ.WorldTheme, typeof(tk2dSprite));
		PropPrefab = (Tile)Resources.Load("Prefabs/LevelGeneration/" + CentralHQ.WorldTheme + "/PropTile", typeof(Tile));
		tilePrefab = themeAssets.First(x => x.name == "GENTile") as tk2dSprite;
		innerTile = themeAssets.First(x => x.name == "tf_tile") as tk2dSprite;
		outerTile = themeAssets.First(x => x.name == "outer_tf_tile") as tk2dSprite;
		corners[0] = themeAssets.First(x => x.name == "tf_border_bot") as tk2dSprite;
		corners[1] = themeAssets.First(x => x.name == "tf_border_op") as tk2dSprite;
		corners[2] = themeAssets.First(x => x.name == "tf_border_left") as tk2dSprite;
		corners[3] = themeAssets.First(x => x.name == "tf_border_right") as tk2dSprite;
		corners[4] = themeAssets.First(x => x.name == "tf_corner_bl") as tk2dSprite;
		corners[5] = themeAssets.First(x => x.name == "tf_corner_bl_internal") as tk2dSprite;
		corners[6] = themeAssets.First(x => x.name == "tf_corner_br") as tk2dSprite;
		corners[7] = themeAssets.First(x => x.name == "tf_corner_br_internal") as tk2dSprite;
		corners[8] = themeAssets.First(x => x.name == "tf_corner_tl") as tk2dSprite;
		corners[9] = themeAssets.First(x => x.name == "tf_corner_tl_internal") as tk2dSprite;
		corners[10] = themeAssets.First(x => x.name == "tf_corner_tr") as tk2dSprite;
		corners[11] = themeAssets.First(x => x.name == "tf_corner_tr_internal") as tk2dSprite;
		outerCorners[0] = themeAssets.First(x => x.name == "outer_tf_border_bot") as tk2dSprite;
		outerCorners[1] = themeAssets.First(x => x.name == "outer_tf_border_op") as tk2dSprite;
		outerCorners[2] = themeAssets.First(x => x.name == "outer_tf_border_left") as tk2dSprite;
		outerCorners[3] = themeAssets.First(x => x.name == "outer_tf_border_right") as tk2dSprite;
		outerCorners[4] = themeAssets.First(x => x.name == "outer_tf_corner_bl") as tk2dSprite;
		outerCorners[5] = themeAssets.First(x => x.name == "outer_tf_corner_bl_internal") as tk2dSprite;
		outerCorners[6] = themeAssets.First(x => x.name == "outer_tf_corner_br") as tk2dSprite;
		outerCorners[7] = themeAssets.First(x => x.name == "outer_tf_corner_br_internal") as tk2dSprite;
		outerCorners[8] = themeAssets.First(x => x.name == "outer_tf_corner_tl") as tk2dSprite;
		outerCorners[9] = themeAssets.First(x => x.name == "outer_tf_corner_tl_internal") as tk2dSprite;
		outerCorners[10] = themeAssets.First(x => x.name == "outer_tf_corner_tr") as tk2dSprite;
		outerCorners[11] = themeAssets.First(x => x.name == "outer_tf_corner_tr_internal") as tk2dSprite;
		Resources.UnloadUnusedAssets();
		if (_allGeneratorConfig != null)
		{
			_allGeneratorConfig.Clear();
		}
		else
		{
			_allGeneratorConfig = new Dictionary<string, List<GeneratorConfig>>();
		}
		for (int i = 0; i < configLines.Length; i++)
		{
			if (configLines[i].Length > 15)
			{
				GeneratorConfig generatorConfig = new GeneratorConfig(configLines[i]);
				if (_allGeneratorConfig.ContainsKey(generatorConfig.Theme))
				{
					_allGeneratorConfig[generatorConfig.Theme].Add(generatorConfig);
				}
				else
				{
					_allGeneratorConfig.Add(generatorConfig.Theme, new List<GeneratorConfig>());
					_allGeneratorConfig[generatorConfig.Theme].Add(generatorConfig);
				}
			}
		}
		neighborToPrefabMap = new Dictionary<NeighborDirection, tk2dSprite>();
		ConfigureNeighborToPrefabMap(neighborToPrefabMap, corners);
		outerNeighborToPrefabMap = new Dictionary<NeighborDirection, tk2dSprite>();
		ConfigureNeighborToPrefabMap(outerNeighborToPrefabMap, outerCorners);
		_roomChoices = new Dictionary<Vector2, List<string>>();
		bInitialised = true;
		_enemySpawnMap = new List<Vector3>();
		_secondarySpawnMap = new List<Vector3>();
	}

	/// <summary>
	/// Fills one lookup from neighbour pattern to sprite. A single placed side, with or without the
	/// diagonals on that side, gives a straight border: Left maps to prefabs[3]. A lone diagonal
	/// gives an outer corner: DownLeft maps to prefabs[10]. Two adjacent sides, such as Left and
	/// Down with any mix of diagonals, give the inner corner pieces. Combinations such as
	/// Left|Right or Up|Down have no entry on purpose, so those cells count as invalid and get
	/// filled. Dictionary.Add throws on a repeated key, so each pattern may appear only once.
	/// </summary>
	private void ConfigureNeighborToPrefabMap(Dictionary<NeighborDirection, tk2dSprite> map, tk2dSprite[] prefabs)
	{
		map.Add(NeighborDirection.Left, prefabs[3]);
		map.Add(NeighborDirection.Left | NeighborDirection.UpLeft, prefabs[3]);
		map.Add(NeighborDirection.Left | NeighborDirection.DownLeft, prefabs[3]);
		map.Add(NeighborDirection.Left | NeighborDirection.UpLeft | NeighborDirection.DownLeft, prefabs[3]);
		map.Add(NeighborDirection.Right, prefabs[2]);
		map.Add(NeighborDirection.Right | NeighborDirection.UpRight, prefabs[2]);
		map.Add(NeighborDirection.Right | NeighborDirection.DownRight, prefabs[2]);
		map.Add(NeighborDirection.Right | NeighborDirection.UpRight | NeighborDirection.DownRight, prefabs[2]);
		map.Add(NeighborDirection.Up, prefabs[0]);
		map.Add(NeighborDirection.Up | NeighborDirection.UpLeft, prefabs[0]);
		map.Add(NeighborDirection.Up | NeighborDirection.UpRight, prefabs[0]);
		map.Add(NeighborDirection.Up | NeighborDirection.UpLeft | NeighborDirection.UpRight, prefabs[0]);
		map.Add(NeighborDirection.Down, prefabs[1]);
		map.Add(NeighborDirection.Down | NeighborDirection.DownLeft, prefabs[1]);
		map.Add(NeighborDirection.Down | NeighborDirection.DownRight, prefabs[1]);
		map.Add(NeighborDirection.Down | NeighborDirection.DownLeft | NeighborDirection.DownRight, prefabs[1]);
		map.Add(NeighborDirection.DownLeft, prefabs[10]);
		map.Add(NeighborDirection.Left | NeighborDirection.Down | NeighborDirection.DownLeft, prefabs[11]);
		map.Add(NeighborDirection.Left | NeighborDirection.Down | NeighborDirection.DownLeft | NeighborDirection.DownRight, prefabs[11]);
		map.Add(NeighborDirection.Left | NeighborDirection.Down | NeighborDirection.UpLeft | NeighborDirection.DownLeft, prefabs[11]);
		map.Add(NeighborDirection.Left | NeighborDirection.Down | NeighborDirection.UpLeft | NeighborDirection.DownLeft | NeighborDirection.DownRight, prefabs[11]);
		map.Add(NeighborDirection.Left | NeighborDirection.Down, prefabs[11]);
		map.Add(NeighborDirection.Left | NeighborDirection.Down | NeighborDirection.DownRight, prefabs[11]);
		map.Add(NeighborDirection.Left | NeighborDirection.Down | NeighborDirection.UpLeft, prefabs[11]);
		map.Add(NeighborDirection.Left | NeighborDirection.Down | NeighborDirection.UpLeft | NeighborDirection.DownRight, prefabs[11]);
		map.Add(NeighborDirection.DownRight, prefabs[8]);
		map.Add(NeighborDirection.Right | NeighborDirection.Down | NeighborDirection.DownRight, prefabs[9]);
		map.Add(NeighborDirection.Right | NeighborDirection.Down | NeighborDirection.DownLeft | NeighborDirection.DownRight, prefabs[9]);
		map.Add(NeighborDirection.Right | NeighborDirection.Down | NeighborDirection.UpRight | NeighborDirection.DownRight, prefabs[9]);
		map.Add(NeighborDirection.Right | NeighborDirection.Down | NeighborDirection.UpRight | NeighborDirection.DownLeft | NeighborDirection.DownRight, prefabs[9]);
		map.Add(NeighborDirection.Right | NeighborDirection.Down, prefabs[9]);
		map.Add(NeighborDirection.Right | NeighborDirection.Down | NeighborDirection.DownLeft, prefabs[9]);
		map.Add(NeighborDirection.Right | NeighborDirection.Down | NeighborDirection.UpRight, prefabs[9]);
		map.Add(NeighborDirection.Right | NeighborDirection.Down | NeighborDirection.UpRight | NeighborDirection.DownLeft, prefabs[9]);
		map.Add(NeighborDirection.UpLeft, prefabs[6]);
		map.Add(NeighborDirection.Left | NeighborDirection.Up | NeighborDirection.UpLeft, prefabs[7]);
		map.Add(NeighborDirection.Left | NeighborDirection.Up | NeighborDirection.UpLeft | NeighborDirection.UpRight, prefabs[7]);
		map.Add(NeighborDirection.Left | NeighborDirection.Up | NeighborDirection.UpLeft | NeighborDirection.DownLeft, prefabs[7]);
		map.Add(NeighborDirection.Left | NeighborDirection.Up | NeighborDirection.UpLeft | NeighborDirection.UpRight | NeighborDirection.DownLeft, prefabs[7]);
		map.Add(NeighborDirection.Left | NeighborDirection.Up, prefabs[7]);
		map.Add(NeighborDirection.Left | NeighborDirection.Up | NeighborDirection.UpRight, prefabs[7]);
		map.Add(NeighborDirection.Left | NeighborDirection.Up | NeighborDirection.DownLeft, prefabs[7]);
		map.Add(NeighborDirection.Left | NeighborDirection.Up | NeighborDirection.UpRight | NeighborDirection.DownLeft, prefabs[7]);
		map.Add(NeighborDirection.UpRight, prefabs[4]);
		map.Add(NeighborDirection.Right | NeighborDirection.Up | NeighborDirection.UpRight, prefabs[5]);
		map.Add(NeighborDirection.Right | NeighborDirection.Up | NeighborDirection.UpLeft | NeighborDirection.UpRight, prefabs[5]);
		map.Add(NeighborDirection.Right | NeighborDirection.Up | NeighborDirection.UpRight | NeighborDirection.DownRight, prefabs[5]);
		map.Add(NeighborDirection.Right | NeighborDirection.Up | NeighborDirection.UpLeft | NeighborDirection.UpRight | NeighborDirection.DownRight, prefabs[5]);
		map.Add(NeighborDirection.Right | NeighborDirection.Up, prefabs[5]);
		map.Add(NeighborDirection.Right | NeighborDirection.Up | NeighborDirection.UpLeft, prefabs[5]);
		map.Add(NeighborDirection.Right | NeighborDirection.Up | NeighborDirection.DownRight, prefabs[5]);
		map.Add(NeighborDirection.Right | NeighborDirection.Up | NeighborDirection.UpLeft | NeighborDirection.DownRight, prefabs[5]);
	}

	/// <summary>
	/// Empties the spawn lists, the tile list and the room-size index, and reallocates both
	/// per-cell grids to all-zero before a new level is built.
	/// </summary>
	private void Reset()
	{
		_enemySpawnMap.Clear();
		_secondarySpawnMap.Clear();
		tileMap.Clear();
		_roomChoices.Clear();
		tileNeighborMap = new NeighborDirection[MaxMapSize, MaxMapSize];
		tilePathingMap = new PathFinderFlag[MaxMapSize, MaxMapSize];
	}

	/// <summary>
	/// Entry point for a locally generated level. The stage and theme arguments are overwritten
	/// with the CentralHQ values, which then pick the config list by theme key and the entry by
	/// stage index. A theme not handled by the switch keeps the previous config.
	/// </summary>
	public void LetsGoPowerRangersDooDooDooDooDoo(EWorldStage stage, ETheme stageTheme)
	{
		if (!bInitialised)
		{
			Initialise();
		}
		else
		{
			Reset();
			Initialise();
		}
		stage = CentralHQ.WorldStage;
		stageTheme = CentralHQ.WorldTheme;
		switch (stageTheme)
		{
		case ETheme.Jungle:
			config = _allGeneratorConfig["Predator"][(int)stage];
			break;
		case ETheme.Coastal:
			config = _allGeneratorConfig["Commando"][(int)stage];
			break;
		case ETheme.Gameshow:
			config = _allGeneratorConfig["Gameshow"][(int)stage];
			break;
		case ETheme.Ghosts:
			config = _allGeneratorConfig["Ghost"][(int)stage];
			break;
		case ETheme.Foundry:
			config = _allGeneratorConfig["Foundry"][(int)stage];
			break;
		}
		StartCoroutine(PlayTheGenerationGameWithJimDavidson());
	}

	/// <summary>
	/// Entry point on network clients: starts the coroutine that parses the host's message and
	/// rebuilds the same level.
	/// </summary>
	public void EverybodyDoTheDinosaur(string data)
	{
		StartCoroutine(GenerateMapFromNetwork(data));
	}

	/// <summary>
	/// Writes the loading text as "Theme Stage", then the status, then "percent%", each on its own
	/// line. The text mesh is looked up lazily by object name, and the method does nothing while no
	/// such object exists. An empty status clears the text. The stage key is 460 + stage * 10, plus
	/// 1 for stage 0: stage 0 gives 461 and stage 2 gives 480.
	/// </summary>
	private void SetStatus(string status, int percent)
	{
		if (LoadingText == null)
		{
			if (GameObject.Find("LoadingText"))
			{
				LoadingText = GameObject.Find("LoadingText").GetComponent<tk2dTextMesh>();
			}
			else
			{
				return;
			}
		}
		if (status == string.Empty)
		{
			LoadingText.text = string.Empty;
		}
		else
		{
			string themeName = string.Empty;
			string stageName = string.Empty;
			switch (CentralHQ.WorldTheme)
			{
			case ETheme.Coastal:
				themeName = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1300);
				break;
			case ETheme.Jungle:
				themeName = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1360);
				break;
			case ETheme.Gameshow:
				themeName = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1400);
				break;
			case ETheme.Ghosts:
				themeName = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1440);
				break;
			case ETheme.Foundry:
				themeName = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 1480);
				break;
			}
			stageName = GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 460 + (int)CentralHQ.WorldStage * 10 + (((int)CentralHQ.WorldStage == 0) ? 1 : 0));
			LoadingText.text = themeName + " " + stageName + "\n" + status + "\n" + percent + "%";
			LoadingText.Commit();
		}
	}

	/// <summary>
	/// Runs one whole generation: chunk setup, seeding, GenerateLevel, the theme's wall pass, and
	/// then handing the results to the director, camera and pathfinder. The short waits let the
	/// loading text draw between phases. With bNetwork true the seed comes from networkSeed and the
	/// final handover to PathFinder and GoGoGo is left out; GenerateMapFromNetwork does the
	/// client's part of that handover itself.
	/// </summary>
	public IEnumerator PlayTheGenerationGameWithJimDavidson(bool bNetwork = false)
	{
		Debug.Log("Generation Theme: " + CentralHQ.WorldTheme);
		Debug.Log("Generation Stage: " + CentralHQ.WorldStage);
		SetStatus("Preparing Level Generator", 0);
		_roomCentres = new List<Vector2>(100);
		_corridorTiles = new List<Vector2>(150);
		ObjectiveManager.instance.PrepareForNewMap();
		yield return new WaitForSeconds(0.1f);
		// The +1 covers the remainder of the division, so x / ChunkSize stays in range for every x
		// below 568. For example, a chunk size of 32 gives 17 + 1 = 18 chunks per side.
		int chunkCount = MaxMapSize / MapChunk.ChunkSize + 1;
		_groundChunks = new MapChunk[chunkCount, chunkCount];
		for (int x = 0; x < chunkCount; x++)
		{
			for (int y = 0; y < chunkCount; y++)
			{
				_groundChunks[x, y] = new MapChunk();
			}
		}
		ClearLevel();
		float timeStart = Time.realtimeSinceStartup;
		SetStatus("Generating Core Level", 15);
		yield return new WaitForSeconds(0.1f);
		networkData = string.Empty;
		roomNetworkData = string.Empty;
		roomCount = 0;
		if (!bNetwork)
		{
			// Every later layout decision is drawn from UnityEngine.Random, so this seed alone
			// fixes the layout. Boss stages replace it with a fixed per-theme value, so each
			// theme's boss level is generated the same way every time.
			randomSeed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
			if (CentralHQ.WorldStage == EWorldStage.StageBoss)
			{
				switch (CentralHQ.WorldTheme)
				{
				case ETheme.Coastal:
					randomSeed = 1633166399;
					break;
				case ETheme.Jungle:
					randomSeed = -654455408;
					break;
				case ETheme.Gameshow:
					randomSeed = -2029438679;
					break;
				case ETheme.Ghosts:
					randomSeed = 1034708510;
					break;
				case ETheme.Foundry:
					randomSeed = -1422785867;
					break;
				}
			}
			Debug.Log("Generation Seed: " + randomSeed);
			UnityEngine.Random.seed = randomSeed;
			GameDirector.BossLevelSeed = randomSeed.ToString();
		}
		else
		{
			Debug.Log("Network Seed is " + networkSeed);
			randomSeed = networkSeed;
			// Seeding with the host's value reproduces the host's layout, provided the client
			// makes the same sequence of Random calls. The config is also chosen here, because
			// this path does not go through LetsGoPowerRangersDooDooDooDooDoo.
			UnityEngine.Random.seed = networkSeed;
			switch (CentralHQ.WorldTheme)
			{
			case ETheme.Jungle:
				config = _allGeneratorConfig["Predator"][(int)CentralHQ.WorldStage];
				break;
			case ETheme.Coastal:
				config = _allGeneratorConfig["Commando"][(int)CentralHQ.WorldStage];
				break;
			case ETheme.Gameshow:
				config = _allGeneratorConfig["Gameshow"][(int)CentralHQ.WorldStage];
				break;
			case ETheme.Ghosts:
				config = _allGeneratorConfig["Ghost"][(int)CentralHQ.WorldStage];
				break;
			case ETheme.Foundry:
				config = _allGeneratorConfig["Foundry"][(int)CentralHQ.WorldStage];
				break;
			}
		}
		GameDirector.instance.SetBossNameAndSeed(UnityEngine.Random.seed);
		tileNeighborMap = new NeighborDirection[MaxMapSize, MaxMapSize];
		tilePathingMap = new PathFinderFlag[MaxMapSize, MaxMapSize];
		bPlacingCore = true;
		yield return StartCoroutine(GenerateLevel());
		bPlacingCore = false;
		// Only an online host broadcasts the seed. It is sent as the seed followed by '#' and a
		// fixed suffix, and GenerateMapFromNetwork reads back the part before the '#'.
		if (CentralHQ.GameConnectionType == EGameConnection.Online && NetworkHQ.IsHost)
		{
			NetworkHQ.instance.SendMapDataToPeers(randomSeed + "#n89g43ig48g");
		}
		float timeEnd = Time.realtimeSinceStartup;
		Debug.Log("Level of size " + tileCount + "/" + tileMax + " generated in " + (timeEnd - timeStart).ToString("0.00") + " seconds");
		Debug.Log("Total Rooms: " + roomCount);
		// Both ratios are computed only for the log: tiles placed against the target, and recycled
		// placements against tiles placed.
		float pc = (float)tileCount / tileMax;
		float rpc = (float)recycleCount / tileCount;
		rpc *= 100f;
		pc *= 100f;
		Debug.Log(pc.ToString("0.00") + "% Level Generation");
		Debug.Log(rpc.ToString("0.00") + "% Level Recycled");
		GameDirector.instance.SetTileMap(tileNeighborMap);
		// Chooses the wall passes for the theme. Coastal uses the four-pass build; Jungle,
		// Gameshow and Foundry share the single-pass build; Ghosts uses two passes.
		switch (CentralHQ.WorldTheme)
		{
		case ETheme.Jungle:
			bOuterWalls = true;
			yield return StartCoroutine(GenerateJungleWalls());
			break;
		case ETheme.Coastal:
			bOuterWalls = false;
			yield return StartCoroutine(GenerateCommandoWalls());
			break;
		case ETheme.Gameshow:
		case ETheme.Foundry:
			bOuterWalls = true;
			yield return StartCoroutine(GenerateJungleWalls());
			break;
		case ETheme.Ghosts:
			bOuterWalls = true;
			yield return StartCoroutine(GenerateGhostWalls());
			break;
		}
		GameDirector.SetSpawnBase(firstTilePlacedPosition * Tile.TILE_SIZE);
		GameplayLevelStructure structureForCurrentLevel = GameDirector.GameplayMgr.GetStructureForCurrentLevel(GameDirector.DifficultyScalar > 1f);
		// Pre-spawns each enemy type that the current level structure allows, before play begins.
		for (int i = 0; i < structureForCurrentLevel.EnemyPermissions.Count; i++)
		{
			EnemyPermissionData enemyPermissionData = structureForCurrentLevel.EnemyPermissions[i];
			if (enemyPermissionData.EnemyAllowedInLevel)
			{
				IntervalManager.instance.ForcePreSpawn(enemyPermissionData.EnemyConfigID);
			}
		}
		if (!bNetwork)
		{
			if (PathFinder.instance == null)
			{
				PathFinder.instance = (PathFinder)FindObjectOfType(typeof(PathFinder));
			}
			PathFinder.instance.PassNodes(tilePathingMap);
			GameDirector.GameCamera.AppendSpawnPositions(_enemySpawnMap, _secondarySpawnMap);
			GameDirector.GameCamera.SetChunks(_groundChunks, _roomCentres);
			SetStatus(string.Empty, 0);
			// GoGoGo is called by name after half a second, so renaming that method breaks this
			// call.
			Invoke("GoGoGo", 0.5f);
		}
	}

	private void Update()
	{
		// Debug shortcut: pressing R while holding L rebuilds the level with the current stage and
		// theme.
		if (GameSettings.DebugMode && Input.GetKeyDown(KeyCode.R) && Input.GetKey(KeyCode.L))
		{
			LetsGoPowerRangersDooDooDooDooDoo(CentralHQ.WorldStage, CentralHQ.WorldTheme);
		}
	}

	/// <summary>
	/// Client-side rebuild from the host's message. It destroys the old map parent and up to five
	/// more objects named MapParent, creates a fresh parent shared with NetworkHQ and GameDirector,
	/// and takes the seed from the text after the last ':' up to the first '#'. For example,
	/// "map:12345#x" gives 12345. int.Parse throws if that part is not an integer. After
	/// generating, it hands the chunks to the camera and tells the host the map is loaded.
	/// </summary>
	private IEnumerator GenerateMapFromNetwork(string data)
	{
		if (!bInitialised)
		{
			Initialise();
		}
		else
		{
			Reset();
			Initialise();
		}
		switch ((ETheme)CentralHQ.ActiveTFHostData.LevelTheme)
		{
		case ETheme.Jungle:
			_themeData = new ThemeConfig("Jungle", true);
			break;
		case ETheme.Coastal:
			_themeData = new ThemeConfig("Coastal", true);
			break;
		case ETheme.Gameshow:
			_themeData = new ThemeConfig("Gameshow", true);
			break;
		case ETheme.Ghosts:
			_themeData = new ThemeConfig("Ghost", true);
			break;
		case ETheme.Foundry:
			_themeData = new ThemeConfig("Foundry", true);
			break;
		}
		if (NetworkHQ.MapParentReference != null)
		{
			UnityEngine.Object.DestroyImmediate(NetworkHQ.MapParentReference);
		}
		if (GameObject.Find("MapParent") != null)
		{
			Debug.Log("Wipe a Dipe");
			UnityEngine.Object.DestroyImmediate(GameObject.Find("MapParent"));
		}
		if (GameObject.Find("MapParent") != null)
		{
			Debug.Log("Wipe a Dipe");
			UnityEngine.Object.DestroyImmediate(GameObject.Find("MapParent"));
		}
		if (GameObject.Find("MapParent") != null)
		{
			Debug.Log("Wipe a Dipe");
			UnityEngine.Object.DestroyImmediate(GameObject.Find("MapParent"));
		}
		if (GameObject.Find("MapParent") != null)
		{
			Debug.Log("Wipe a Dipe");
			UnityEngine.Object.DestroyImmediate(GameObject.Find("MapParent"));
		}
		if (GameObject.Find("MapParent") != null)
		{
			Debug.Log("Wipe a Dipe");
			UnityEngine.Object.DestroyImmediate(GameObject.Find("MapParent"));
		}
		NetworkHQ.MapParentReference = new GameObject("MapParent");
		GameDirector.MapParentReference = NetworkHQ.MapParentReference;
		mapParent = NetworkHQ.MapParentReference;
		string[] cull = data.Split(":"[0]);
		cull = cull[cull.Length - 1].Split("#"[0]);
		Debug.Log("Received network seed : " + int.Parse(cull[0]));
		networkSeed = int.Parse(cull[0]);
		yield return StartCoroutine(PlayTheGenerationGameWithJimDavidson(true));
		SetStatus("Signalling Mission Control...", 95);
		GameDirector.GameCamera.SetChunks(_groundChunks, _roomCentres);
		NetworkHQ.instance.SendToHost(EGameplayPacketType.ClientMapLoaded);
		SetStatus("Waiting for HQ to give the green light...", 99);
	}

	/// <summary>
	/// Single wall pass: every empty cell whose neighbour pattern matches the border map gets that
	/// border or corner sprite.
	/// </summary>
	private IEnumerator GenerateJungleWalls()
	{
		SetStatus("Performing Wall Generation ", 80);
		float timeStart = Time.realtimeSinceStartup;
		// The pass reads a snapshot because each PlaceWallTile call marks the cells around the new
		// wall. Scanning the live grid would keep finding those newly marked cells and grow walls
		// outward during the same pass.
		NeighborDirection[,] neighborMapCopy = (NeighborDirection[,])tileNeighborMap.Clone();
		yield return StartCoroutine(GenerateWallsWithPrefabMap(neighborMapCopy, neighborToPrefabMap));
		float timeEnd = Time.realtimeSinceStartup;
		Debug.Log("Walls generated in " + (timeEnd - timeStart).ToString("0.00") + " seconds");
	}

	/// <summary>
	/// Builds walls in four growing rings. First come inner borders, then a solid ring of innerTile
	/// around them, then innerTile in any cell whose pattern has no outer border piece, then outer
	/// borders, and finally a solid ring of outerTile. Each ring works because the previous wall
	/// placements marked the next ring of neighbour cells. A fresh snapshot is taken before each
	/// ring.
	/// </summary>
	private IEnumerator GenerateCommandoWalls()
	{
		bOuterWalls = false;
		SetStatus("Performing Wall Generation (1/4)", 30);
		float timeStart = Time.realtimeSinceStartup;
		NeighborDirection[,] neighborMapCopy = (NeighborDirection[,])tileNeighborMap.Clone();
		yield return StartCoroutine(GenerateWallsWithPrefabMap(neighborMapCopy, neighborToPrefabMap));
		SetStatus("Performing Wall Generation (2/4)", 45);
		neighborMapCopy = (NeighborDirection[,])tileNeighborMap.Clone();
		yield return StartCoroutine(GenerateWallsWithPrefab(neighborMapCopy, innerTile));
		SetStatus("Performing Wall Generation (3/4)", 60);
		yield return StartCoroutine(FillInvalidNeighbors(outerNeighborToPrefabMap, innerTile));
		neighborMapCopy = (NeighborDirection[,])tileNeighborMap.Clone();
		yield return StartCoroutine(GenerateWallsWithPrefabMap(neighborMapCopy, outerNeighborToPrefabMap));
		bOuterWalls = true;
		SetStatus("Performing Wall Generation (4/4)", 75);
		neighborMapCopy = (NeighborDirection[,])tileNeighborMap.Clone();
		yield return StartCoroutine(GenerateWallsWithPrefab(neighborMapCopy, outerTile));
		float timeEnd = Time.realtimeSinceStartup;
		SetStatus("Level Complete - Final Preparations", 90);
		Debug.Log("Walls generated in " + (timeEnd - timeStart).ToString("0.00") + " seconds");
	}

	/// <summary>
	/// Two-ring variant: inner borders first, then innerTile filling for cells whose pattern the
	/// outer map cannot draw, then outer borders.
	/// </summary>
	private IEnumerator GenerateGhostWalls()
	{
		SetStatus("Performing Wall Generation (1/2)", 30);
		float timeStart = Time.realtimeSinceStartup;
		NeighborDirection[,] neighborMapCopy = (NeighborDirection[,])tileNeighborMap.Clone();
		yield return StartCoroutine(GenerateWallsWithPrefabMap(neighborMapCopy, neighborToPrefabMap));
		SetStatus("Performing Wall Generation (2/2)", 45);
		yield return StartCoroutine(FillInvalidNeighbors(outerNeighborToPrefabMap, innerTile));
		neighborMapCopy = (NeighborDirection[,])tileNeighborMap.Clone();
		yield return StartCoroutine(GenerateWallsWithPrefabMap(neighborMapCopy, outerNeighborToPrefabMap));
		float timeEnd = Time.realtimeSinceStartup;
		SetStatus("Level Complete - Final Preparations", 90);
		Debug.Log("Walls generated in " + (timeEnd - timeStart).ToString("0.00") + " seconds");
	}

	/// <summary>
	/// Runs half a second after a local build. In an online game it re-registers the map parent and
	/// leaves the game if the host is gone, and in every case it then finishes the game spawn.
	/// </summary>
	private void GoGoGo()
	{
		if (CentralHQ.IsOnlineGame)
		{
			NetworkHQ.MapParentReference = mapParent;
			if (!NetworkHQ.instance.CheckForHost())
			{
				NetworkHQ.instance.LeaveGame("The host has disconnected from the game");
			}
		}
		GameDirector.instance.FinishGameSpawn();
	}

	/// <summary>
	/// Instantiates a floor tile at cell (x, y) unless the cell is outside the 5-cell margin or
	/// already placed. Corridor tiles have a 4% chance (Range(0, 100) &lt; 4 allows 0 to 3) of
	/// becoming an enemy spawn point. Otherwise, if corridor props exist, a 12% chance in Jungle
	/// and 6% elsewhere marks the cell for a prop. A room tile, or a repeat visit to a placed cell,
	/// removes any spawn or prop mark left at that position, so room floors never keep corridor
	/// spawns or props.
	/// </summary>
	private void PlaceTile(int x, int y, bool bCorridor = false)
	{
		Vector2 item = new Vector2(x, y);
		Vector3 spawnItem = new Vector3(x * Tile.TILE_SIZE, y * Tile.TILE_SIZE, 20f);
		if (IsInBounds(x, y) && tileNeighborMap[x, y] != NeighborDirection.TilePlaced)
		{
			Vector3 worldPos = new Vector3(x, y, 0f) * Tile.TILE_SIZE;
			worldPos.z = 20f;
			tk2dSprite tile = (tk2dSprite)UnityEngine.Object.Instantiate(tilePrefab, worldPos, Quaternion.identity);
			tile.transform.parent = mapParent.transform;
			_groundChunks[x / MapChunk.ChunkSize, y / MapChunk.ChunkSize].AddChunk(tile.gameObject);
			if (tileCount == 0)
			{
				firstTilePlacedPosition = new Vector2(x, y);
			}
			if (bCorridor)
			{
				if ((UnityEngine.Random.Range(0, 100) < 4))
				{
					_secondarySpawnMap.Add(worldPos);
					_enemySpawnMap.Add(worldPos);
				}
				else if (_randomProps.Count > 0)
				{
					// jungle 12%, other themes 6% in corridors
					if (UnityEngine.Random.Range(0, 100) < (CentralHQ.WorldTheme == ETheme.Jungle ? 12 : 6))
					{
						_corridorTiles.Add(item);
					}
				}
			}
			else if (!bCorridor)
			{
				if (_corridorTiles.Contains(item))
				{
					_corridorTiles.Remove(item);
				}
				if (_enemySpawnMap.Contains(spawnItem))
				{
					_enemySpawnMap.Remove(spawnItem);
				}
				if (_secondarySpawnMap.Contains(spawnItem))
				{
					_secondarySpawnMap.Remove(spawnItem);
				}
			}
			tileCount++;
			MarkTileNeighborMap(x, y);
		}
		else
		{
			if (_corridorTiles.Contains(item))
			{
				_corridorTiles.Remove(item);
			}
			if (_enemySpawnMap.Contains(spawnItem))
			{
				_enemySpawnMap.Remove(spawnItem);
			}
			if (_secondarySpawnMap.Contains(spawnItem))
			{
				_secondarySpawnMap.Remove(spawnItem);
			}
			recycleCount++;
		}
	}

	/// <summary>
	/// Returns true as soon as any cell in the half-open rectangle [x, x + width) by [y, y +
	/// height) is already claimed in roomMap. The array is not bounds-checked, so callers must keep
	/// the rectangle inside the 568-cell grid.
	/// </summary>
	private bool DoesRoomOverlap(Vector2 key, Vector2 roomSize)
	{
		int x = (int)key.x;
		while (x < (int)(key.x + roomSize.x))
		{
			int y = (int)key.y;
			while (y < (int)(key.y + roomSize.y))
			{
				if (roomMap[x, y])
				{
					return true;
				}
				y++;
			}
			x++;
		}
		return false;
	}

	/// <summary>
	/// Runs alongside GenerateLevel and refreshes the percentage text until tileCount reaches
	/// tileMax. It only gets to run when GenerateLevel yields.
	/// </summary>
	private IEnumerator DisplayProgress()
	{
		while (tileCount < tileMax)
		{
			SetStatus("Generating Core Level\n" + (int)((float)tileCount / tileMax * 100f) + "%", 15);
			yield return new WaitForSeconds(0.0016f);
		}
	}

	/// <summary>
	/// Builds the floor in stages. A walker starting at cell (142, 284), a quarter and a half of
	/// 568, stamps a starting room and then StepSize-square corridor blocks, recording a room
	/// marker every few steps, until tileCount reaches tileMax. Objective rooms are then placed at
	/// far markers, ordinary rooms at the remaining markers, corridor props are spawned, spawn
	/// points are checked, and cells with unmatched neighbour patterns are filled with floor.
	/// </summary>
	private IEnumerator GenerateLevel()
	{
		if (CentralHQ.WorldStage == EWorldStage.StageOne)
		{
			GameDirector.uniqueRoomsUsedInThisWorld = new List<int>();
		}
		// The random tile target is scaled by 2.95; for example, a draw of 1000 gives a target of
		// 2950 tiles.
		tileMax = (int)(UnityEngine.Random.Range(config.MinTiles, config.MaxTiles) * 2.95f);
		pathMap = new Dictionary<Vector3, GridSpace>();
		mapParent = new GameObject("MapParent");
		GameDirector.MapParentReference = mapParent;
		tileCount = 0;
		bool bSpawnTile = true;
		switch (CentralHQ.WorldTheme)
		{
		case ETheme.Jungle:
			_themeData = new ThemeConfig("Jungle", true);
			break;
		case ETheme.Coastal:
			_themeData = new ThemeConfig("Coastal", true);
			break;
		case ETheme.Gameshow:
			_themeData = new ThemeConfig("Gameshow", true);
			break;
		case ETheme.Ghosts:
			_themeData = new ThemeConfig("Ghost", true);
			break;
		case ETheme.Foundry:
			_themeData = new ThemeConfig("Foundry", true);
			break;
		}
		roomMap = new bool[MaxMapSize, MaxMapSize];
		_currentX = MaxMapSize / 4;
		_currentY = MaxMapSize / 2;
		int startX = _currentX;
		int startY = _currentY;
		EDirection direction = EDirection.Right;
		corridorTick = UnityEngine.Random.Range(config.MinCorridorSteps, config.MaxCorridorSteps + 1);
		startPos = new Vector2(startX, startY);
		deadEndTick = UnityEngine.Random.Range(config.DeadEndMin, config.DeadEndMax + 1);
		tileMap = new List<Vector2>();
		roomTiles.Clear();
		objectiveTicker = 0;
		roomTiles = new List<Vector2>();
		List<int> choices = new List<int>();
		// Steps left until the next room marker. The first marker comes after 7 steps, and later
		// gaps are a configured draw scaled by 2.95 and truncated: a draw of 3 gives 8.
		int roomTicker = 7;
		StartCoroutine(DisplayProgress());
		int displayUpdateCount = 0;
		List<Vector2> roomPositions = new List<Vector2>();
		_randomProps = (from p in _themeData.PropChoices
			where p.Value.bCanSpawnInCorridor
			select p.Value).ToList();
		while (tileCount < tileMax)
		{
			roomTicker--;
			choices.Clear();
			if (roomTicker == 0)
			{
				roomPositions.Add(new Vector2(_currentX, _currentY));
				roomTicker = (int)(UnityEngine.Random.Range(config.RoomPlacementMin, config.RoomPlacementMax + 1) * 2.95f);
			}
			// True only on the first pass, so exactly one starting room, taken from tile set 0, is
			// stamped at the walk origin and claimed in roomMap.
			if (bSpawnTile)
			{
				bSpawnTile = false;
				int randChoice = UnityEngine.Random.Range(0, _themeData.ThemeTiles[0].Count);
				TileSetConfig tileSetConfig = _themeData.ThemeTiles[0][randChoice];
				RoomData rd = new RoomData
				{
					PositionX = _currentX,
					PositionY = _currentY,
					RoomSize = new Vector2(tileSetConfig.RoomWidth, tileSetConfig.RoomHeight)
				};
				for (int j = _currentX; j < _currentX + rd.RoomSize.x; j++)
				{
					for (int k = _currentY; k < _currentY + rd.RoomSize.y; k++)
					{
						roomMap[j, k] = true;
					}
				}
				LoadTile(rd, tileSetConfig);
			}
			else
			{
				for (int j = 0; j < config.StepSize; j++)
				{
					for (int k = 0; k < config.StepSize; k++)
					{
						PlaceTile(_currentX + j, _currentY + k, true);
					}
				}
			}
			corridorTick--;
			deadEndTick--;
			// Turn points. A dead end reverses the heading and takes priority when both counters
			// hit zero at once. Otherwise a roll in [0, 1) below TurnNoneWeighting keeps the
			// heading, a roll below TurnNone + TurnLeft turns counter-clockwise, and any higher
			// roll turns clockwise. With weights of 0.5 and 0.25, a roll of 0.6 turns left and 0.8
			// turns right.
			if (corridorTick == 0 || deadEndTick == 0)
			{
				// Yields about once per 250 new tiles, and only at turn points, which gives
				// DisplayProgress a frame to update the text.
				if (tileCount > displayUpdateCount)
				{
					displayUpdateCount += 250;
					GC.Collect();
					yield return true;
				}
				if (corridorTick == 0)
				{
					corridorTick = UnityEngine.Random.Range(config.MinCorridorSteps, config.MaxCorridorSteps + 1);
				}
				dirChanges++;
				if (deadEndTick == 0)
				{
					deadEndCount++;
					deadEndTick = UnityEngine.Random.Range(config.DeadEndMin, config.DeadEndMax + 1);
					switch (direction)
					{
					case EDirection.Up:
						direction = EDirection.Down;
						break;
					case EDirection.Down:
						direction = EDirection.Up;
						break;
					case EDirection.Left:
						direction = EDirection.Right;
						break;
					case EDirection.Right:
						direction = EDirection.Left;
						break;
					}
				}
				else
				{
					float dirChance = UnityEngine.Random.Range(0f, 1f);
					if (dirChance >= config.TurnNoneWeighting)
					{
						if (dirChance < config.TurnLeftWeighting + config.TurnNoneWeighting)
						{
							switch (direction)
							{
							case EDirection.Up:
								direction = EDirection.Left;
								break;
							case EDirection.Down:
								direction = EDirection.Right;
								break;
							case EDirection.Left:
								direction = EDirection.Down;
								break;
							case EDirection.Right:
								direction = EDirection.Up;
								break;
							}
						}
						else
						{
							switch (direction)
							{
							case EDirection.Up:
								direction = EDirection.Right;
								break;
							case EDirection.Down:
								direction = EDirection.Left;
								break;
							case EDirection.Left:
								direction = EDirection.Up;
								break;
							case EDirection.Right:
								direction = EDirection.Down;
								break;
							}
						}
					}
				}
			}
			switch (direction)
			{
			case EDirection.Up:
				_currentY += config.StepSize;
				break;
			case EDirection.Down:
				_currentY -= config.StepSize;
				break;
			case EDirection.Left:
				_currentX -= config.StepSize;
				break;
			case EDirection.Right:
				_currentX += config.StepSize;
				break;
			}
			// Keeps the walk position between 0 and 500, leaving room inside the 568-cell arrays
			// for a step-sized block and a room footprint.
			_currentX = Mathf.Clamp(_currentX, 0, 500);
			_currentY = Mathf.Clamp(_currentY, 0, 500);
		}
		// Indexes every room layout from tile set 1 onward by its size, skipping layouts with a
		// zero dimension, so ordinary rooms can later look up layouts that fit a chosen size
		// exactly.
		for (int i = 1; i < _themeData.ThemeTiles.Count; i++)
		{
			for (int l = 0; l < _themeData.ThemeTiles[i].Count; l++)
			{
				int roomWidth = _themeData.ThemeTiles[i][l].RoomWidth;
				int roomHeight = _themeData.ThemeTiles[i][l].RoomHeight;
				if (roomWidth > 0 && roomHeight > 0)
				{
					Vector2 roomSize = new Vector2(roomWidth, roomHeight);
					if (_roomChoices.ContainsKey(roomSize))
					{
						_roomChoices[roomSize].Add(i + "-" + l);
					}
					else
					{
						_roomChoices.Add(roomSize, new List<string>());
						_roomChoices[roomSize].Add(i + "-" + l);
					}
				}
			}
		}
		for (int m = 0; m < tileMap.Count; m++)
		{
			Vector2 checkPosA = tileMap[m];
			Vector2 checkPosB = tileMap[m];
			for (int n = 1; n < config.MaxGapSize + 2; n++)
			{
				checkPosA.x++;
				if (IsTilePlaced((int)checkPosA.x, (int)checkPosA.y))
				{
					for (int k = 0; k < n; k++)
					{
						PlaceTile((int)tileMap[m].x + k, (int)tileMap[m].y);
					}
				}
				checkPosB.y++;
				if (IsTilePlaced((int)checkPosB.x, (int)checkPosB.y))
				{
					for (int k = 0; k < n; k++)
					{
						PlaceTile((int)tileMap[m].x, (int)tileMap[m].y + k);
					}
				}
			}
		}
		List<Vector2> placedObjectives = new List<Vector2>();
		Vector2 lastObjectivePosition = Vector2.zero;
		List<Vector2> potentialObjectives = new List<Vector2>();
		float distanceCheck = config.ObjectiveMinDistance;
		// Collects room markers farther than distanceCheck from the start, and divides the
		// distance by 1.5 until at least one marker qualifies. For example, a minimum of 60 falls
		// to 40 and then to about 26.7.
		while (potentialObjectives.Count == 0)
		{
			potentialObjectives = (from p in roomPositions
				where Vector2.Distance(startPos, p) > distanceCheck
				select p).ToList();
			distanceCheck /= 1.5f;
		}
		Debug.Log("Found " + potentialObjectives.Count + " potential tiles");
		GameplayLevelStructure settings = GameDirector.GameplayMgr.GetStructureForCurrentLevel(false);
		List<RoomData> roomData = new List<RoomData>();
		float sTime = Time.time;
		// Here i counts attempts, not placements, so the loop ends after at most as many tries as
		// there are candidates, even when placements are rejected for overlap. Each attempt waits
		// one frame.
		for (int i = 0; placedObjectives.Count < settings.MaxObjectives && i < potentialObjectives.Count; i++)
		{
			yield return null;
			// The first objective always goes to the candidate marker farthest from the start,
			// using a random layout from tile set 1. No overlap check is made for it.
			if (i == 0)
			{
				float dist = 0f;
				int roomIndex = 0;
				for (int ii = 0; ii < potentialObjectives.Count; ii++)
				{
					float d = Vector2.Distance(startPos, potentialObjectives[ii]);
					if (d > dist)
					{
						dist = d;
						roomIndex = ii;
					}
				}
				int choice = UnityEngine.Random.Range(0, _themeData.ThemeTiles[1].Count);
				TileSetConfig tc = _themeData.ThemeTiles[1][choice];
				lastObjectivePosition = potentialObjectives[roomIndex];
				roomData.Add(new RoomData
				{
					IsObjectiveRoom = true,
					PositionX = (int)lastObjectivePosition.x,
					PositionY = (int)lastObjectivePosition.y,
					RoomConfig = tc,
					RoomSize = new Vector2(tc.RoomWidth, tc.RoomHeight)
				});
				MarkRoom(lastObjectivePosition, tc.RoomWidth, tc.RoomHeight);
				placedObjectives.Add(lastObjectivePosition);
				potentialObjectives.RemoveAt(roomIndex);
				roomPositions.Remove(lastObjectivePosition);
				continue;
			}
			// Later objectives prefer candidates at least ObjectiveMinDistance from every placed
			// objective. Failing that, they take candidates farther than TrueObjectiveMinDistance
			// from the last objective, and failing that, any candidate. A pick that overlaps a
			// claimed room is dropped and counts as a spent attempt.
			List<Vector2> room = (from p in potentialObjectives
				where CanPlaceObjective(p, ref placedObjectives)
				select p).ToList();
			Vector2 objectivePos = Vector2.zero;
			if (room.Count == 0)
			{
				List<Vector2> newRoom = (from p in potentialObjectives where Vector2.Distance(lastObjectivePosition, p) > config.TrueObjectiveMinDistance
					select p).ToList();
				if (newRoom.Count == 0)
				{
					objectivePos = potentialObjectives[UnityEngine.Random.Range(0, potentialObjectives.Count)];
				}
				else
				{
					objectivePos = newRoom[UnityEngine.Random.Range(0, newRoom.Count)];
				}
			}
			else
			{
				objectivePos = room.ElementAt(UnityEngine.Random.Range(0, room.Count));
			}
			int tileChoice = UnityEngine.Random.Range(0, _themeData.ThemeTiles[1].Count);
			TileSetConfig objectiveTileSet = _themeData.ThemeTiles[1][tileChoice];
			if (!DoesRoomOverlap(objectivePos, new Vector2(objectiveTileSet.RoomWidth, objectiveTileSet.RoomHeight)))
			{
				roomData.Add(new RoomData
				{
					IsObjectiveRoom = true,
					PositionX = (int)objectivePos.x,
					PositionY = (int)objectivePos.y,
					RoomConfig = objectiveTileSet,
					RoomSize = new Vector2(objectiveTileSet.RoomWidth, objectiveTileSet.RoomHeight)
				});
				lastObjectivePosition = objectivePos;
				MarkRoom(objectivePos, objectiveTileSet.RoomWidth, objectiveTileSet.RoomHeight);
				placedObjectives.Add(objectivePos);
				roomPositions.Remove(objectivePos);
				potentialObjectives.Remove(objectivePos);
			}
		}

		Debug.Log("Objectives placed in " + (Time.time - sTime) + " seconds");
		sTime = Time.time;
		List<int> rChoices = new List<int>();
		// Each configured room size joins the allowed set with probability equal to its weighting,
		// and the draw repeats until at least one size is allowed. Every marker then picks
		// uniformly among the allowed sizes, so the weightings decide which sizes a level uses at
		// all, not how often each one appears.
		while (rChoices.Count == 0)
		{
			for (int sizeIndex = 0; sizeIndex < config.RoomWeightings.Count; sizeIndex++)
			{
				if (UnityEngine.Random.Range(0f, 1f) < config.RoomWeightings[sizeIndex])
				{
					rChoices.Add(sizeIndex);
				}
			}
		}
		Debug.Log("There are " + roomPositions.Count + " total room markers");
		for (int i = 0; i < roomPositions.Count; i++)
		{
			int weightedChoice = UnityEngine.Random.Range(0, rChoices.Count);
			int roomSizeIndex = rChoices[weightedChoice];
			Vector2 roomSize = config.RoomSizes[roomSizeIndex];
			if (!DoesRoomOverlap(roomPositions[i], roomSize))
			{
				roomData.Add(new RoomData
				{
					PositionX = (int)roomPositions[i].x,
					PositionY = (int)roomPositions[i].y,
					RoomSize = roomSize
				});
				MarkRoom(roomPositions[i], (int)roomSize.x, (int)roomSize.y);
			}
		}

		Debug.Log("There are " + roomData.Count + " rooms to load");
		// Objective rooms load their own layout. Other rooms load a random layout with exactly the
		// same size, and a size with no matching layout loads no room, although its cells stay
		// claimed in roomMap.
		for (int i = 0; i < roomData.Count; i++)
		{
			if (roomData[i].IsObjectiveRoom)
			{
				LoadTile(roomData[i], roomData[i].RoomConfig);
				continue;
			}
			if (_roomChoices.ContainsKey(roomData[i].RoomSize))
			{
				int choiceIndex = UnityEngine.Random.Range(0, _roomChoices[roomData[i].RoomSize].Count);
				string[] tileSetKey = _roomChoices[roomData[i].RoomSize][choiceIndex].Split("-"[0]);
				LoadTile(roomData[i], _themeData.ThemeTiles[int.Parse(tileSetKey[0])][int.Parse(tileSetKey[1])]);
			}
		}
		yield return null;
		// Spawns one random corridor prop at each cell that PlaceTile marked. _randomProps is
		// never empty here, because cells are marked only when it has entries.
		for (int i = 0; i < _corridorTiles.Count; i++)
		{
			Vector3 sPos = new Vector3(_corridorTiles[i].x, _corridorTiles[i].y) * Tile.TILE_SIZE;
			PropConfig pp = _randomProps[UnityEngine.Random.Range(0, _randomProps.Count)];
			int tileWidth = (int)((float)pp.PropTexture.width / 0.64f) + 1;
			bool bSpawn = true;
			if (bSpawn)
			{
				Tile tt = (Tile)UnityEngine.Object.Instantiate(PropPrefab, sPos, Quaternion.identity);
				tt.transform.parent = mapParent.transform;
				tt.SetConfig(pp, propAnimationCollection, false, false, true);
			}
		}
		ValidateEnemySpawns();
		Debug.Log("Rooms Generated/Placed in " + (Time.time - sTime) + " seconds");
		// Passing no prefab makes FillInvalidNeighbors lay floor tiles, which closes narrow gaps
		// whose neighbour pattern no wall sprite can draw.
		yield return StartCoroutine(FillInvalidNeighbors(neighborToPrefabMap, null));
	}

	/// <summary>
	/// Converts each spawn position back to a cell and drops it when the cell above it is
	/// completely empty, that is, neither placed nor touching a placed cell.
	/// </summary>
	private void ValidateEnemySpawns()
	{
		_enemySpawnMap.RemoveAll(x => (tileNeighborMap[(int)(x.x / Tile.TILE_SIZE), (int)(x.y / Tile.TILE_SIZE) + 1] & NeighborDirection.TilePlaced) == 0);
	}

	/// <summary>
	/// Returns false when start lies closer than ObjectiveMinDistance to any placed objective. With
	/// no placed objectives the nearest distance stays float.MaxValue, so the answer is true.
	/// </summary>
	private bool CanPlaceObjective(Vector2 start, ref List<Vector2> options)
	{
		float nearest = float.MaxValue;
		for (int i = 0; i < options.Count; i++)
		{
			float dist = Vector2.Distance(start, options[i]);
			if (dist < nearest)
			{
				nearest = dist;
			}
		}
		if (nearest < config.ObjectiveMinDistance)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Claims the half-open rectangle [x, x + width) by [y, y + height) in roomMap so that later
	/// rooms cannot overlap it.
	/// </summary>
	private void MarkRoom(Vector2 start, int width, int height)
	{
		for (int i = (int)start.x; i < (int)start.x + width; i++)
		{
			for (int j = (int)start.y; j < (int)start.y + height; j++)
			{
				roomMap[i, j] = true;
			}
		}
	}

	/// <summary>
	/// Equality works because a placed cell always holds every TilePlaced bit; a cell that only
	/// borders tiles has a smaller value.
	/// </summary>
	private bool IsTilePlaced(int x, int y)
	{
		return tileNeighborMap[x, y] == NeighborDirection.TilePlaced;
	}

	/// <summary>
	/// Fills every cell that touches the level but whose neighbour pattern has no entry in
	/// prefabMap. With a null prefab it lays a floor tile; otherwise it places that wall prefab.
	/// Left|Right, a one-cell gap between two tiles, is such a pattern. A full scan is followed by
	/// a worklist of the eight neighbours of each filled cell. The for loop re-reads Count as the
	/// list grows, so the fill spreads until no queued cell is invalid. Filled cells become
	/// TilePlaced and fail the test, which ends the spread and makes duplicate entries harmless.
	/// </summary>
	private IEnumerator FillInvalidNeighbors(Dictionary<NeighborDirection, tk2dSprite> prefabMap, tk2dSprite prefab)
	{
		List<Vector2> modifiedTileList = new List<Vector2>();
		for (int i = 0; i < MaxMapSize; i++)
		{
			for (int j = 0; j < MaxMapSize; j++)
			{
				NeighborDirection loopDirection = tileNeighborMap[i, j];
				if (loopDirection != 0 && loopDirection != NeighborDirection.TilePlaced && !prefabMap.ContainsKey(loopDirection))
				{
					if (prefab == null)
					{
						PlaceTile(i, j);
					}
					else
					{
						PlaceWallTile(i, j, prefab);
					}
					AddNeighborIndicesToList(modifiedTileList, new Vector2(i, j));
				}
			}
		}
		for (int k = 0; k < modifiedTileList.Count; k++)
		{
			Vector2 loopTile = modifiedTileList[k];
			int x = (int)loopTile.x;
			int y = (int)loopTile.y;
			NeighborDirection loopDirection = tileNeighborMap[x, y];
			if (loopDirection != 0 && loopDirection != NeighborDirection.TilePlaced && !prefabMap.ContainsKey(loopDirection))
			{
				if (prefab == null)
				{
					PlaceTile(x, y);
				}
				else
				{
					PlaceWallTile(x, y, prefab);
				}
				AddNeighborIndicesToList(modifiedTileList, loopTile);
			}
		}
		yield return true;
	}

	/// <summary>
	/// Queues all eight surrounding cells, because filling one cell changes the neighbour bits of
	/// each of them.
	/// </summary>
	private void AddNeighborIndicesToList(List<Vector2> list, Vector2 baseTile)
	{
		list.Add(new Vector2(baseTile.x - 1f, baseTile.y));
		list.Add(new Vector2(baseTile.x + 1f, baseTile.y));
		list.Add(new Vector2(baseTile.x, baseTile.y - 1f));
		list.Add(new Vector2(baseTile.x, baseTile.y + 1f));
		list.Add(new Vector2(baseTile.x - 1f, baseTile.y - 1f));
		list.Add(new Vector2(baseTile.x - 1f, baseTile.y + 1f));
		list.Add(new Vector2(baseTile.x + 1f, baseTile.y - 1f));
		list.Add(new Vector2(baseTile.x + 1f, baseTile.y + 1f));
	}

	/// <summary>
	/// Scans a snapshot of the grid. Touching cells with a matching pattern get that wall sprite.
	/// Touching cells without a match are marked as placed without any sprite, so later rings treat
	/// them as filled.
	/// </summary>
	private IEnumerator GenerateWallsWithPrefabMap(NeighborDirection[,] neighborMap, Dictionary<NeighborDirection, tk2dSprite> prefabMap)
	{
		for (int i = 0; i < MaxMapSize; i++)
		{
			for (int j = 0; j < MaxMapSize; j++)
			{
				NeighborDirection loopDirection = neighborMap[i, j];
				if (loopDirection != 0 && loopDirection != NeighborDirection.TilePlaced)
				{
					tk2dSprite loopPrefab;
					if (!prefabMap.TryGetValue(loopDirection, out loopPrefab))
					{
						MarkTileNeighborMap(i, j);
					}
					else
					{
						PlaceWallTile(i, j, loopPrefab);
					}
				}
			}
		}
		yield return true;
	}

	/// <summary>
	/// Places the same prefab in every cell of the snapshot that touches the level, forming one
	/// solid ring around everything placed so far.
	/// </summary>
	private IEnumerator GenerateWallsWithPrefab(NeighborDirection[,] neighborMap, tk2dSprite prefab)
	{
		for (int i = 0; i < MaxMapSize; i++)
		{
			for (int j = 0; j < MaxMapSize; j++)
			{
				NeighborDirection loopDirection = neighborMap[i, j];
				if (loopDirection != 0 && loopDirection != NeighborDirection.TilePlaced)
				{
					PlaceWallTile(i, j, prefab);
				}
			}
		}
		yield return true;
	}

	/// <summary>
	/// Instantiates a wall sprite at the cell, files it in its chunk and marks the cell as a wall
	/// in both grids. The marking also gives the next ring of cells their neighbour bits. In
	/// Jungle, inner filler tiles get a trigger collider, so they produce no physical collisions.
	/// </summary>
	private void PlaceWallTile(int x, int y, tk2dSprite prefab)
	{
		Vector3 position = new Vector3(x * Tile.TILE_SIZE, y * Tile.TILE_SIZE, 20f);
		tk2dSprite wallTile = (tk2dSprite)UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
		wallTile.transform.parent = mapParent.transform;
		if (prefab == innerTile && CentralHQ.WorldTheme == ETheme.Jungle)
		{
			wallTile.collider.isTrigger = true;
		}
		_groundChunks[x / MapChunk.ChunkSize, y / MapChunk.ChunkSize].AddChunk(wallTile.gameObject);
		MarkTileNeighborMap(x, y, true);
	}

	/// <summary>
	/// Stamps a room. Floor tiles cover (RoomWidth + 1) by (RoomHeight + 1) cells from the room's
	/// corner, and each edge cell has a 38% chance of extending the floor 1 or 2 cells outward
	/// (Range(1, 3)), which roughens the outline. The centre is stored in world units: a 10 by 6
	/// room at (100, 200) gives (105, 203) times TILE_SIZE.
	/// </summary>
	private void LoadTile(RoomData roomData, TileSetConfig tConfig)
	{
		roomCount++;
		_roomCentres.Add(new Vector2(roomData.PositionX + tConfig.RoomWidth / 2f, roomData.PositionY + tConfig.RoomHeight / 2f) * Tile.TILE_SIZE);
		Dictionary<string, bool> chancePlacements = new Dictionary<string, bool>();
		int extendChance = 38;
		for (int i = 0; i <= tConfig.RoomWidth; i++)
		{
			for (int j = 0; j <= tConfig.RoomHeight; j++)
			{
				PlaceTile(roomData.PositionX + i, roomData.PositionY + j);
				if (i == 0 && UnityEngine.Random.Range(0, 100) < extendChance)
				{
					int leftExtension = UnityEngine.Random.Range(1, 3);
					for (int k = 1; k <= leftExtension; k++)
					{
						PlaceTile(roomData.PositionX - k, roomData.PositionY + j);
					}
				}
				if (i == tConfig.RoomWidth && UnityEngine.Random.Range(0, 100) < extendChance)
				{
					int rightExtension = UnityEngine.Random.Range(1, 3);
					for (int l = 1; l <= rightExtension; l++)
					{
						PlaceTile(roomData.PositionX + tConfig.RoomWidth + l, roomData.PositionY + j);
					}
				}
				if (j == 0 && UnityEngine.Random.Range(0, 100) < extendChance)
				{
					int bottomExtension = UnityEngine.Random.Range(1, 3);
					for (int m = 1; m <= bottomExtension; m++)
					{
						PlaceTile(roomData.PositionX + i, roomData.PositionY - m);
					}
				}
				if (j == tConfig.RoomHeight && UnityEngine.Random.Range(0, 100) < extendChance)
				{
					int topExtension = UnityEngine.Random.Range(1, 3);
					for (int n = 1; n <= topExtension; n++)
					{
						PlaceTile(roomData.PositionX + i, roomData.PositionY + tConfig.RoomHeight + n);
					}
				}
			}
		}
		Vector3 basePos = new Vector3(roomData.PositionX, roomData.PositionY, 0f) * Tile.TILE_SIZE;
		_tileConfig = tConfig;
		// Layout prop positions are mirrored vertically into world space. With RoomHeight 6, row 0
		// lands (1 - 12) * -0.32 = 3.52 above the room base and row 11 lands on it. Entries with a
		// negative coordinate are skipped, and enemy markers become spawn points instead of props.
		for (int propIndex = 0; propIndex < _tileConfig.TileSet.Count; propIndex++)
		{
			Vector3 propPos = basePos;
			PropConfig propConfig = _themeData.PropChoices[_tileConfig.TileSet[propIndex]];
			if (_tileConfig.TilePositions[propIndex].x >= 0f && _tileConfig.TilePositions[propIndex].y >= 0f)
			{
				if (propConfig.PropName == "enemyMarker")
				{
					propPos.x += (_tileConfig.TilePositions[propIndex].x - 1f) * 0.32f;
					propPos.y -= (_tileConfig.TilePositions[propIndex].y + 1f - tConfig.RoomHeight * 2) * 0.32f;
					_enemySpawnMap.Add(propPos);
				}
				else
				{
					propPos.x += (_tileConfig.TilePositions[propIndex].x - 1f) * 0.32f;
					propPos.y -= (_tileConfig.TilePositions[propIndex].y + 1f - tConfig.RoomHeight * 2) * 0.32f;
					bool bPlace = true;
					// A chance prop is rolled once per prop name per room, so every copy of that
					// prop in the room appears or is left out together.
					if (propConfig.bChanceOfAppearing)
					{
						if (chancePlacements.ContainsKey(propConfig.PropName))
						{
							bPlace = chancePlacements[propConfig.PropName];
						}
						else
						{
							chancePlacements.Add(propConfig.PropName, UnityEngine.Random.Range(0, 100) < propConfig.ChanceOfBeingPlaced);
							bPlace = chancePlacements[propConfig.PropName];
						}
					}
					if (bPlace)
					{
						SpawnProp(propConfig, propPos, propIndex);
					}
				}
			}
		}
	}

	/// <summary>
	/// Instantiates a prop tile and writes its pathing flags. Wall and obstacle flags use the cell
	/// one column right of the spawn point, plus each extra collision offset, with x added and y
	/// subtracted because layout rows run downwards. Offset cells outside the grid edges are
	/// skipped. Cover, destructible and flammable flags use the spawn point's own cell.
	/// </summary>
	private void SpawnProp(PropConfig p, Vector3 spawnPos, int i)
	{
		Tile tile = (Tile)UnityEngine.Object.Instantiate(PropPrefab, spawnPos, Quaternion.identity);
		tile.SetConfig(p, propAnimationCollection, _tileConfig.AllowChancePlacements, _tileConfig.RoomIsUnique, true);
		if (tile == null)
		{
			return;
		}
		tile.transform.parent = mapParent.transform;
		Vector3 cell = spawnPos;
		cell.x = (int)(spawnPos.x / 0.32f);
		cell.y = (int)(spawnPos.y / 0.32f);
		Vector2 tilePos = _tileConfig.TilePositions[i];
		Vector3 tilePos3 = new Vector3(tilePos.x, tilePos.y, 0f);
		cell.x = (int)(spawnPos.x / Tile.TILE_SIZE) + 1;
		cell.y = (int)(spawnPos.y / Tile.TILE_SIZE);

		if (p.bWall || p.bObstacle)
		{
			tilePos = tilePos3;
			if (p.bWall)
			{
				tilePathingMap[(int)cell.x, (int)cell.y] |= PathFinderFlag.Wall;
			}
			if (p.bObstacle)
			{
				tilePathingMap[(int)cell.x, (int)cell.y] |= PathFinderFlag.Obstacle;
			}
			for (int j = 0; j < p.pathFinderCollisions.Count; j++)
			{
				cell.x = (int)(spawnPos.x / Tile.TILE_SIZE) + 1;
				cell.y = (int)(spawnPos.y / Tile.TILE_SIZE);
				cell.x += p.pathFinderCollisions[j].x;
				cell.y -= p.pathFinderCollisions[j].y;
				if (cell.x > 0f && cell.y > 0f && cell.x < MaxMapSize && cell.y < MaxMapSize)
				{
					tilePathingMap[(int)cell.x, (int)cell.y] |= (p.bWall ? PathFinderFlag.Wall : PathFinderFlag.Obstacle);
				}
			}
		}
		cell.x = (int)(spawnPos.x / Tile.TILE_SIZE);
		cell.y = (int)(spawnPos.y / Tile.TILE_SIZE);
		if (p.bCover)
		{
			tilePathingMap[(int)cell.x, (int)cell.y] |= PathFinderFlag.Cover;
		}
		if (p.bDestructable)
		{
			tilePathingMap[(int)cell.x, (int)cell.y] |= PathFinderFlag.Destructable;
		}
		if (p.bFlammable)
		{
			tilePathingMap[(int)cell.x, (int)cell.y] |= PathFinderFlag.Flammable;
		}
	}

	/// <summary>
	/// Valid cells run from 5 to 562 on each axis. The margin keeps MarkTileNeighborMap's neighbour
	/// writes and the outer wall rings inside the arrays.
	/// </summary>
	private bool IsInBounds(int x, int y)
	{
		int limit = MaxMapSize - 5;
		return x >= 5 && y >= 5 && x < limit && y < limit;
	}

	/// <summary>
	/// Sets the cell to TilePlaced and adds the matching direction bit to each of its eight
	/// neighbours, so a neighbour's bits describe where placed tiles lie around it. The ±1 indexing
	/// requires the cell to sit at least one cell inside the array. Walls also get the Wall pathing
	/// flag, and floor tiles placed during the core build get Walkable.
	/// </summary>
	private void MarkTileNeighborMap(int x, int y, bool bWall = false)
	{
		tileNeighborMap[x, y] = NeighborDirection.TilePlaced;
		if (bWall)
		{
			tileNeighborMap[x, y] |= NeighborDirection.Wall;
			tilePathingMap[x, y] |= PathFinderFlag.Wall;
		}
		else if (bPlacingCore)
		{
			tilePathingMap[x, y] |= PathFinderFlag.Walkable;
		}
		tileNeighborMap[x + 1, y] |= NeighborDirection.Left;
		tileNeighborMap[x - 1, y] |= NeighborDirection.Right;
		tileNeighborMap[x, y + 1] |= NeighborDirection.Down;
		tileNeighborMap[x, y - 1] |= NeighborDirection.Up;
		tileNeighborMap[x + 1, y + 1] |= NeighborDirection.DownLeft;
		tileNeighborMap[x - 1, y + 1] |= NeighborDirection.DownRight;
		tileNeighborMap[x + 1, y - 1] |= NeighborDirection.UpLeft;
		tileNeighborMap[x - 1, y - 1] |= NeighborDirection.UpRight;
	}
}
