/*
 * Describes one placeable prop and converts it to and from a comma-separated line of 37 fields:
 * flags, damage and movement modifiers, explosion, spawn and sound settings, plus pathfinder
 * collision cells. ExportPropConfig writes the first field from the texture's name, and
 * ImportPropConfig reads that field back into PropName. Collision points are packed into the
 * single field 20 as 'x|y#' pairs. Floats use the current culture both ways, unlike the
 * invariant-culture hero and enemy lines. The sound and corridor fields at the end are optional on
 * import.
 */
using UnityEngine;
using System.Collections.Generic;

public class PropConfig
{
    public int PropIndex;
    public string PropName;
    public Texture PropTexture;
    public Vector2 ExportOffset;
    public bool bWall;
    public bool bDamager;
    public bool bSlower;
    public bool bFriction;
    public bool bAccuracyMod;
    public bool bObstacle;
    public bool bCover;
    public bool bLevelBorder;
    public bool bFlammable;
    public bool bDestructable;
    public bool bRespawn;
    public bool bExplosive;
    public bool bCanSpawnInCorridor;
    public bool bBackgroundTile;

    public int ExplosionAmmoConfig;
    public int ExplosionEffectIndex;
    public string ExplosionEffect;
    public float ExplosiveDamageScalar = 1;
    public float BulletDamageScalar = 1;

    public float ChanceToSpreadFire;
    public float RespawnTimer;
    public float Health;
    public float DamageDealt;
    public float DamageTickDuration;
    public float MovementModifier;
    public float FrictionModifier;
    public float AccuracyModifier;
    public bool bChanceOfAppearing;
    public float ChanceOfBeingPlaced;
    //New in 1.6
    public List<Vector2> pathFinderCollisions;

    //New in 1.9
    public int HitSoundIndex;
    public string HitSound;
    public int TraversalSoundIndex;
    public string TraversalSound;
    public int DestroyedSoundIndex;
    public string DestroyedSound;

    public PropConfig()
    {

    }

    /// <summary>
    /// PropTexture must be set, since its name starts the line.
    /// </summary>
    public string ExportPropConfig()
    {
        // Parse Est data.
        string rval    = PropTexture.name;
        rval    += "," + bWall;
        rval    += "," + bDamager;
        rval    += "," + bSlower;
        rval    += "," + bFriction;
        rval    += "," + bAccuracyMod;
        rval    += "," + bObstacle;
        rval    += "," + bCover;
        rval    += "," + bLevelBorder;
        rval    += "," + bFlammable;
        rval    += "," + bDestructable;
        rval    += "," + bRespawn;
        rval    += "," + RespawnTimer;
        rval    += "," + Health;
        rval    += "," + DamageDealt;
        rval    += "," + DamageTickDuration;
        rval    += "," + MovementModifier;
        rval    += "," + FrictionModifier;
        rval    += "," + AccuracyModifier;
        rval    += "," + PropIndex;
        //Collisions
        string collisions = string.Empty;
        if(pathFinderCollisions != null)
        {
            foreach(Vector2 pathCollision in pathFinderCollisions)
            {
                // Each point becomes 'x|y#', so the points (3,4) and (5,6) give '3|4#5|6#'.
                collisions += pathCollision.x + "|" + pathCollision.y + "#";
            }
            rval += "," + collisions;
        }
        else
        {
            // Keeps field 20 present but empty so that the later fields stay at their positions.
            rval += ",";
        }
        rval    += "," + bExplosive;
        rval    += "," + ExplosionAmmoConfig;
        rval    += "," + ExplosionEffect;
        rval    += "," + bChanceOfAppearing;
        rval    += "," + ChanceOfBeingPlaced;
        rval    += "," + ExplosionEffectIndex;
        rval    += "," + ExplosiveDamageScalar;
        rval    += "," + BulletDamageScalar;
        rval    += "," + bBackgroundTile;
        //New in Build 1.9
        rval    += "," + HitSound;
        rval    += "," + HitSoundIndex;
        rval    += "," + TraversalSound;
        rval    += "," + TraversalSoundIndex;
        rval    += "," + DestroyedSound;
        rval    += "," + DestroyedSoundIndex;
        //New for 1.91
        rval    += "," + bCanSpawnInCorridor;
        return rval;
    }

    public void ImportPropConfig(string import)
    {
        // Input under 20 characters is ignored. Otherwise the collision list is replaced with a
        // new empty one before parsing.
        if(import.Length < 20) return;

        pathFinderCollisions = new List<Vector2>();

        // Split Est data by comma 
        string[] data = import.Split(',');

        PropName = data[0];
        bWall = bool.Parse(data[1]);
        bDamager = bool.Parse(data[2]);
        bSlower = bool.Parse(data[3]);
        bFriction = bool.Parse(data[4]);
        bAccuracyMod = bool.Parse(data[5]);
        bObstacle = bool.Parse(data[6]);
        bCover = bool.Parse(data[7]);
        bLevelBorder = bool.Parse(data[8]);
        bFlammable = bool.Parse(data[9]);
        bDestructable = bool.Parse(data[10]);
        bRespawn = bool.Parse(data[11]);
        RespawnTimer = float.Parse(data[12]);
        Health = float.Parse(data[13]);
        DamageDealt = float.Parse(data[14]);
        DamageTickDuration = float.Parse(data[15]);
        MovementModifier = float.Parse(data[16]);
        FrictionModifier = float.Parse(data[17]);
        AccuracyModifier = float.Parse(data[18]);
        PropIndex = int.Parse(data[19]);
        // Try to get any collisions if specified in the metadata
        if(data.Length > 20)
        {
            // A collision field of two characters or fewer is treated as having no points.
            if(data[20].Length > 2)
            {
                string importCollisions = data[20];
                string[] collDataTemp = importCollisions.Split('#');
                if(collDataTemp.Length > 0)
                {
                    // The trailing '#' leaves an empty last element, so the loop stops one short:
                    // '3|4#5|6#' splits into three parts and yields two points. Coordinates are
                    // parsed as integers.
                    for(int i = 0; i < collDataTemp.Length - 1; i++)
                    {
                        string[] collDataSectionTemp = collDataTemp[i].Split('|');
                        pathFinderCollisions.Add(new Vector2(int.Parse(collDataSectionTemp[0]), int.Parse(collDataSectionTemp[1])));
                    }
                }
            }
        }
        
        bExplosive = bool.Parse(data[21]);
        ExplosionAmmoConfig = int.Parse(data[22]);
        ExplosionEffect = data[23];
        bChanceOfAppearing = bool.Parse(data[24]);
        ChanceOfBeingPlaced = float.Parse(data[25]);
        ExplosionEffectIndex = int.Parse(data[26]);
        // TryParse sets the scalar to 0 instead of throwing when the text does not parse.
        float.TryParse(data[27], out ExplosiveDamageScalar);
        float.TryParse(data[28], out BulletDamageScalar);
        bBackgroundTile = bool.Parse(data[29]);
        //Build 1.9
        if(data.Length > 30)
        {
            // Read only on lines with more than 30 fields; each sound name is followed by its
            // index.
            HitSound = data[30];
            HitSoundIndex = int.Parse(data[31]);
            TraversalSound = data[32];
            TraversalSoundIndex = int.Parse(data[33]);
            DestroyedSound = data[34];
            DestroyedSoundIndex = int.Parse(data[35]);
        }
        //Build 1.91
        if(data.Length > 36)
        {
            // Read only when a 37th field exists; otherwise the flag keeps its current value.
            bCanSpawnInCorridor = bool.Parse(data[36]);
        }
    }
}
