using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Generator settings kept as one comma-separated line. The room list is packed into a single field
/// using '#', '|' and ':'.
/// </summary>
public class GeneratorConfig
{
    //Generator reference Name
    public string ReferenceName = "New Generator";

    //Theme To use for this generator
    public string Theme = "Commando";

    //The Current World Stage For this Generator
    public int ThemeIndex;
    public int WorldStage;


    //Sizes in tiles to try and walk.
    public int StepSize; //Try to always grab difference or partially towards the objective 
    public int MinTiles;
    public int MaxTiles;
    public int MinCorridorSteps;
    public int MaxCorridorSteps;

    //Allow for how many dead ends happen in this world
    public int DeadEndMin; 
    public int DeadEndMax;

    //Distance between each room based on tile count
    public List<Vector2> RoomSizes;
    public List<float> RoomWeightings;
    public int RoomPlacementMin;
    public int RoomPlacementMax;
    public float RoomChance = 0.1f; //percentage chance.
    
    //Maximum distance between the enclosed corridors and the room borders. 
    public int MaxGapSize;
    public int ObjectiveMinDistance = 15;
    /// <summary>
    /// The stored value is scaled by 25, so the default 15 gives 375.
    /// </summary>
    public int TrueObjectiveMinDistance {
        get{ return ObjectiveMinDistance * 25; }
    }

    //Set the Maximum map size -- can get to this size but not go any larger in either dimension.
    public int MaxMapSize = 768;

    //The Weighting Factors for each turn direction
    public float TurnNoneWeighting;
    public float TurnLeftWeighting;
    public float TurnRightWeighting;

    public GeneratorConfig()
    {
        RoomSizes = new List<Vector2>();
        RoomWeightings = new List<float>();
    }


    /// <summary>
    /// The room lists are never null after this, because ImportGenConfig always assigns both.
    /// </summary>
    public GeneratorConfig(string import)
    {
        //Import Data
        ImportGenConfig(import);
    }

    public string ExportGeneratorConfig()
    {
        string returnString = Theme;
        returnString += "," + StepSize;
        returnString += "," + MinTiles;
        returnString += "," + MaxTiles;
        returnString += "," + DeadEndMin;
        returnString += "," + DeadEndMax;
        returnString += "," + MaxGapSize;
        // These floats and the room values use the current culture on both export and import, so
        // the decimal separator follows the machine's locale.
        returnString += "," + TurnNoneWeighting;
        returnString += "," + TurnLeftWeighting;
        returnString += "," + TurnRightWeighting;
        returnString += "," + MinCorridorSteps;
        returnString += "," + MaxCorridorSteps;

        returnString += "," + ThemeIndex;
        returnString += "," + WorldStage;

        // ReferenceName must not contain a comma, or the fields after it shift.
        returnString += "," + ReferenceName;
        returnString += "," + RoomPlacementMin;
        returnString += "," + RoomPlacementMax;
        // Each room is written as "x:y|weight#", so a 5x3 room weighted 0.5 gives "5:3|0.5#".
        // RoomWeightings must hold at least as many items as RoomSizes.
        returnString += ",";
        for(int i = 0; i < RoomSizes.Count; i++)
        {
            returnString += RoomSizes[i].x + ":" + RoomSizes[i].y + "|" + RoomWeightings[i] + "#";
        }

        returnString += "," + ObjectiveMinDistance;

        return returnString;
    }

    public void ImportGenConfig(string import)
    {
        string[] configData = import.Split(',');

        Theme = configData[0];
        StepSize = int.Parse(configData[1]);
        MinTiles = int.Parse(configData[2]);
        MaxTiles = int.Parse(configData[3]);
        DeadEndMin = int.Parse(configData[4]);
        DeadEndMax = int.Parse(configData[5]);
        MaxGapSize = int.Parse(configData[6]);
        TurnNoneWeighting = float.Parse(configData[7]);
        TurnLeftWeighting = float.Parse(configData[8]);
        TurnRightWeighting = float.Parse(configData[9]);
        MinCorridorSteps = int.Parse(configData[10]);
        MaxCorridorSteps = int.Parse(configData[11]);

        ThemeIndex = int.Parse(configData[12]);
        WorldStage = int.Parse(configData[13]);
        ReferenceName = configData[14];
        RoomPlacementMin = int.Parse(configData[15]);
        RoomPlacementMax = int.Parse(configData[16]);

        // Split always yields at least one piece, so both lists are always replaced. The empty
        // piece after the final '#' has no '|' and is skipped.
        string[] roomData = configData[17].Split('#');
        if(roomData.Length > 0)
        {
            RoomWeightings = new List<float>();
            RoomSizes = new List<Vector2>();
            for(int i = 0; i < roomData.Length; i++)
            {
                string[] roomEntry = roomData[i].Split('|');
                if(roomEntry.Length == 2)
                {
                    string[] sizeTemp = roomEntry[0].Split(':');
                    RoomWeightings.Add(float.Parse(roomEntry[1]));
                    RoomSizes.Add(new Vector2(float.Parse(sizeTemp[0]), float.Parse(sizeTemp[1])));
                }
            }
        }
        // Index 18 is required. A line without it throws after the rooms have already been loaded.
        ObjectiveMinDistance = int.Parse(configData[18]);
    }
}
