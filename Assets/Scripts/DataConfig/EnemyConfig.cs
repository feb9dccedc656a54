/*
 * Stores one enemy type's settings and converts them to and from a single comma-separated line of
 * 41 fields. ExportEnemyData writes the fields in a fixed order, using invariant culture for
 * floats. ImportEnemyData reads them back by position, so both methods must change together and no
 * text field may contain a comma. Fields after index 34 are optional on import, which lets shorter
 * lines load while those fields keep their current values. The copy constructor relies on this
 * round trip and then copies the fields the line does not carry.
 */
using System.Globalization;
using UnityEngine;

public class EnemyConfig {

    public string EnemyName;
    public EActiveTheme SpawnEnvironment;
    public EEnemyAttackType AttackType;
    public EBehaviour AlertBehaviour;
    public ETargetMethod TargettingMethod;
    public EIdleMovementStyle IdleMovementStyle;
    public EMovementStyle AlertMovementStyle;
    public int AnimationIndex;
    public string AnimationPrefix;
    public int StartingWeapon = 0;
    public int FilterWeaponIndex = 0;
    public ECombatState InitialCombatState;

    public string WeaponName;
    public float MaxSpeed;
    public float Mass;
    public float Health;
    public float Accuracy;
    public float Agility;
    public float RateOfFire;
    public float Grit;
    public float ShotSpeedScalar;
    public float AccelerationScalar;
    public float ReloadTime;
    public float ArmourRating;
    public float BackPedalScalar;
    public float CollisionCoolDown;
    public int CollisionDamage;
    public float CollisionKnockback;
    public float ClosestAttackRange;
    public int MinimumRoamTileDistance;
    public int MaximumRoamTileDistance;
    public int MinPatrolTileDistance;
    public int MaxPatrolTileDistance;
    public int XPDropped;
    public int CashDropped;

    public float VisionAngle;
    public float VisionRange;
    public float AttackRange;
    public float StandoffRange;
    public float TargetSwitchTimer;
    public bool CanTargetEngagedPlayer;
    public int PlayerCanBeTargettedByThisMany;
    public string WeaponOfChoice;
    public float TargetChangeInterval;
    /// <summary>
    /// Written at index 26 and read back with bool.Parse.
    /// </summary>
    public bool CanSwitchTargets = true;
    public float AttackFrequency = 4.0f;
    public int SoundGroupIndex;
    /// <summary>
    /// Keeps this default when an imported line has 36 or fewer fields.
    /// </summary>
    public string SoundGroupPrefix = "enemy";


    public EnemyConfig()
    {

    }

    /// <summary>
    /// Copies a parent by round-tripping it through its export string. That string always has 40
    /// commas, so it is never shorter than the 30 characters the import requires. The name gets '
    /// Copy' appended, so 'Grunt' becomes 'Grunt Copy'.
    /// </summary>
    public EnemyConfig(EnemyConfig parent)
    {
        ImportEnemyData(parent.ExportEnemyData());
        EnemyName += " Copy";
        // These seven fields are not part of the export string, so they are copied directly from
        // the parent.
        WeaponName = parent.WeaponName;
        ClosestAttackRange = parent.ClosestAttackRange;
        MinimumRoamTileDistance = parent.MinimumRoamTileDistance;
        MaximumRoamTileDistance = parent.MaximumRoamTileDistance;
        MinPatrolTileDistance = parent.MinPatrolTileDistance;
        MaxPatrolTileDistance = parent.MaxPatrolTileDistance;
        TargetChangeInterval = parent.TargetChangeInterval;
    }

    /// <summary>
    /// Builds the line by concatenation, and each value's position is its index in ImportEnemyData:
    /// for example, MaxSpeed is at 7 and CollisionKnockback at 40. Enums are written as their
    /// integer values and bools as 'True' or 'False', which bool.Parse accepts.
    /// </summary>
    public string ExportEnemyData()
    {
        // Parse Enemy data.
        string rval = EnemyName;

        rval       += "," + (int)SpawnEnvironment;
        rval       += "," + (int)AttackType;
        rval       += "," + (int)AlertBehaviour;
        rval       += "," + (int) TargettingMethod;
        rval       += "," + (int) IdleMovementStyle;
        rval       += "," + (int) AlertMovementStyle;
        rval       += "," + MaxSpeed.ToString(CultureInfo.InvariantCulture);
        rval       += "," + Mass.ToString(CultureInfo.InvariantCulture);
        rval       += "," + Health.ToString(CultureInfo.InvariantCulture);
        rval       += "," + Accuracy.ToString(CultureInfo.InvariantCulture);
        rval       += "," + Agility.ToString(CultureInfo.InvariantCulture);
        rval       += "," + RateOfFire.ToString(CultureInfo.InvariantCulture);
        rval       += "," + Grit.ToString(CultureInfo.InvariantCulture);
        rval       += "," + ShotSpeedScalar.ToString(CultureInfo.InvariantCulture);
        rval       += "," + AccelerationScalar.ToString(CultureInfo.InvariantCulture);
        rval       += "," + ReloadTime.ToString(CultureInfo.InvariantCulture);
        rval       += "," + ArmourRating.ToString(CultureInfo.InvariantCulture);
        rval       += "," + BackPedalScalar.ToString(CultureInfo.InvariantCulture);
        rval       += "," + XPDropped;
        rval       += "," + CashDropped;

        rval       += "," + VisionAngle.ToString(CultureInfo.InvariantCulture);
        rval       += "," + VisionRange.ToString(CultureInfo.InvariantCulture);
        rval       += "," + AttackRange.ToString(CultureInfo.InvariantCulture);
        rval       += "," + StandoffRange.ToString(CultureInfo.InvariantCulture);
        rval       += "," + TargetSwitchTimer.ToString(CultureInfo.InvariantCulture);
        rval       += "," + CanSwitchTargets;
        rval       += "," + CanTargetEngagedPlayer;
        rval       += "," + AttackFrequency.ToString(CultureInfo.InvariantCulture);
        rval       += "," + WeaponOfChoice;
        // The combat state is written as its integer at index 30, just before the animation
        // fields.
        rval       += "," + (int) InitialCombatState;

        rval       += "," + AnimationIndex;
        rval       += "," + AnimationPrefix;

        rval       += "," + StartingWeapon;
        rval       += "," + FilterWeaponIndex;

        rval       += "," + PlayerCanBeTargettedByThisMany;

        rval       += "," + SoundGroupIndex;
        // The prefix is lowercased on export, so any config imported or copied from this line
        // holds the lowercase form.
        rval       += "," + SoundGroupPrefix.ToLower();

        //Collision Info
        rval       += "," + CollisionCoolDown.ToString(CultureInfo.InvariantCulture);
        rval       += "," + CollisionDamage;
        rval       += "," + CollisionKnockback.ToString(CultureInfo.InvariantCulture);

        return rval;
    }

    public void ImportEnemyData(string import)
    {

        // Split Data by comma 
        if(import.Length < 30)
        {
            return;
        }

        // Splitting on commas gives one array slot per exported value, so a text field containing
        // a comma would shift every later index.
        string[] data = import.Split(',');

        EnemyName = data[0];
        SpawnEnvironment = (EActiveTheme)int.Parse(data[1]);
        AttackType = (EEnemyAttackType)int.Parse(data[2]);
        AlertBehaviour = (EBehaviour)int.Parse(data[3]);
        TargettingMethod = (ETargetMethod)int.Parse(data[4]);
        IdleMovementStyle = (EIdleMovementStyle)int.Parse(data[5]);
        AlertMovementStyle = (EMovementStyle)int.Parse(data[6]);
        MaxSpeed = float.Parse(data[7], CultureInfo.InvariantCulture);
        Mass = float.Parse(data[8], CultureInfo.InvariantCulture);
        Health = float.Parse(data[9], CultureInfo.InvariantCulture);
        Accuracy = float.Parse(data[10], CultureInfo.InvariantCulture);
        Agility = float.Parse(data[11], CultureInfo.InvariantCulture);
        RateOfFire = float.Parse(data[12], CultureInfo.InvariantCulture);
        Grit = float.Parse(data[13], CultureInfo.InvariantCulture);
        ShotSpeedScalar = float.Parse(data[14], CultureInfo.InvariantCulture);
        AccelerationScalar = float.Parse(data[15], CultureInfo.InvariantCulture);
        ReloadTime = float.Parse(data[16], CultureInfo.InvariantCulture);
        ArmourRating = float.Parse(data[17], CultureInfo.InvariantCulture);
        BackPedalScalar = float.Parse(data[18], CultureInfo.InvariantCulture);
        XPDropped = int.Parse(data[19]);
        CashDropped = int.Parse(data[20]);

        VisionAngle = float.Parse(data[21], CultureInfo.InvariantCulture);
        VisionRange = float.Parse(data[22], CultureInfo.InvariantCulture);
        AttackRange = float.Parse(data[23], CultureInfo.InvariantCulture);
        StandoffRange = float.Parse(data[24], CultureInfo.InvariantCulture);
        TargetSwitchTimer = float.Parse(data[25], CultureInfo.InvariantCulture);
        CanSwitchTargets = bool.Parse(data[26]);
        CanTargetEngagedPlayer = bool.Parse(data[27]);
        AttackFrequency = float.Parse(data[28], CultureInfo.InvariantCulture);
        WeaponOfChoice = data[29];
        InitialCombatState = (ECombatState)int.Parse(data[30]);

        AnimationIndex = int.Parse(data[31]);
        AnimationPrefix = data[32];

        StartingWeapon = int.Parse(data[33]);
        FilterWeaponIndex = int.Parse(data[34]);

        // Fields from index 35 on are optional. Index 35 gives the target cap, 36 and 37 the sound
        // group, and 38 to 40 the collision values; each missing group keeps the field's current
        // value.
        if(data.Length > 35)
        {
            PlayerCanBeTargettedByThisMany = int.Parse(data[35]);
        }

        if(data.Length > 36)
        {
            SoundGroupIndex = int.Parse(data[36]);
            SoundGroupPrefix = data[37];
        }

        if(data.Length > 38)
        {
            CollisionCoolDown = float.Parse(data[38], CultureInfo.InvariantCulture);
            CollisionDamage = int.Parse(data[39]);
            CollisionKnockback = float.Parse(data[40], CultureInfo.InvariantCulture);
        }
    }
}
