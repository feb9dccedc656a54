/*
 * Stores one hero's settings and converts them to and from a single comma-separated line of 35
 * fields. ExportHeroData writes the values in a fixed order with invariant-culture floats, and
 * ImportHeroData reads them back by position. The two orders must match, and no text field may
 * contain a comma. The copy constructor is built on this round trip; ReloadSpeedModifier is not in
 * the line, so it does not survive an import or a copy.
 */
using System.Globalization;
using UnityEngine;

public class HeroConfig
{
    public string HeroName;
    public float SpriteScale;
    public EHeroSpecialAbility SpecialAbility;

    public int PrimaryWeaponIndex;
    public int SecondaryWeaponIndex;
    public int MeleeWeaponIndex;

    public float BaseMaxSpeed;
    public int BaseHealth;
    public float BaseAttackPower;
    public float BaseAttackRange;

    /// <summary>
    /// This default and the one below remain when an imported line has only 33 fields.
    /// </summary>
    public float PickupCollectionRadius = 1.28f;
    public float PickupCollectionSpeed = 8.0f;

    public float BaseAccuracy;
    public float BaseAgility;
    public float BaseLuck;
    public float BaseStamina;


    public float RunAndGunModifier;
    public bool CanSlide;
    public float SlideSpeedThreshold;
    public float RateOfFireMod;
    public float Grit;
    public float MunitionSpeedMod;
    public float Mass;
    public float ExperienceGainMod;
    public float SkillRechargeTime;
    public float ReloadTimeModifier;
    public float ArmourRating;
    public float BackPedallingModifier;
    public float SprintAccelerationMod;
    public int BaseXPRequired;
    public float BootFriction;
    public float ReloadSpeedModifier;
    public int AnimationIndex;
    public string AnimationPrefix;
    public int SoundGroupPrefixIndex;
    public string SoundGroupPrefix;


    public HeroConfig()
    {
        HeroName = "New Hero";
    }

    /// <summary>
    /// Clones a parent through its export string, then appends ' Copy' to the name. Any field the
    /// line does not carry, such as ReloadSpeedModifier, stays at its default on the new instance.
    /// </summary>
    public HeroConfig(HeroConfig parent)
    {
        ImportHeroData(parent.ExportHeroData());
        HeroName += " Copy";
    }

    /// <summary>
    /// Field positions: the name at 0; stats 1 to 20; the ability enum as an integer at 21; slide
    /// and run-and-gun settings 22 to 25; animation 26 and 27; weapon indices 28 to 30; sound
    /// prefix then index 31 and 32; pickup values 33 and 34.
    /// </summary>
    public string ExportHeroData()
    {
        string returnData = HeroName;
        returnData += "," + SpriteScale.ToString(CultureInfo.InvariantCulture);
        returnData += "," + BaseMaxSpeed.ToString(CultureInfo.InvariantCulture);
        returnData += "," + BaseHealth;
        returnData += "," + BaseAttackPower.ToString(CultureInfo.InvariantCulture);
        returnData += "," + BaseAttackRange.ToString(CultureInfo.InvariantCulture);
        returnData += "," + BaseAccuracy.ToString(CultureInfo.InvariantCulture);
        returnData += "," + BaseAgility.ToString(CultureInfo.InvariantCulture);
        returnData += "," + BaseLuck.ToString(CultureInfo.InvariantCulture);
        returnData += "," + BaseStamina.ToString(CultureInfo.InvariantCulture);
        returnData += "," + RateOfFireMod.ToString(CultureInfo.InvariantCulture);
        returnData += "," + Grit.ToString(CultureInfo.InvariantCulture);
        returnData += "," + MunitionSpeedMod.ToString(CultureInfo.InvariantCulture);
        returnData += "," + Mass.ToString(CultureInfo.InvariantCulture);
        returnData += "," + ExperienceGainMod.ToString(CultureInfo.InvariantCulture);
        returnData += "," + SkillRechargeTime.ToString(CultureInfo.InvariantCulture);
        returnData += "," + ReloadTimeModifier.ToString(CultureInfo.InvariantCulture);
        returnData += "," + ArmourRating.ToString(CultureInfo.InvariantCulture);
        returnData += "," + BackPedallingModifier.ToString(CultureInfo.InvariantCulture);
        returnData += "," + SprintAccelerationMod.ToString(CultureInfo.InvariantCulture);
        returnData += "," + BaseXPRequired;
        returnData += "," + (int) SpecialAbility;
        returnData += "," + BootFriction.ToString(CultureInfo.InvariantCulture);
        // Written as 'True' or 'False', the form bool.Parse reads back at index 23.
        returnData += "," + CanSlide;
        returnData += "," + SlideSpeedThreshold.ToString(CultureInfo.InvariantCulture);
        returnData += "," + RunAndGunModifier.ToString(CultureInfo.InvariantCulture);
        returnData += "," + AnimationIndex;
        returnData += "," + AnimationPrefix;
        returnData += "," + PrimaryWeaponIndex;
        returnData += "," + SecondaryWeaponIndex;
        returnData += "," + MeleeWeaponIndex;

        // The sound prefix comes before its index here, the reverse of EnemyConfig's sound fields,
        // and ImportHeroData reads them in this same order.
        returnData += "," + SoundGroupPrefix;
        returnData += "," + SoundGroupPrefixIndex;

        returnData += "," + PickupCollectionRadius.ToString(CultureInfo.InvariantCulture);
        returnData += "," + PickupCollectionSpeed.ToString(CultureInfo.InvariantCulture);
        return returnData;
    }

    /// <summary>
    /// There is no length guard, unlike the enemy import. The line must hold at least 33 fields
    /// (indices 0 to 32), and only the pickup pair at 33 and 34 is optional.
    /// </summary>
    public void ImportHeroData(string importData)
    {
        string[] configData = importData.Split(',');

        //Basic Stats
        HeroName = configData[0];
        SpriteScale = float.Parse(configData[1], CultureInfo.InvariantCulture);
        BaseMaxSpeed = float.Parse(configData[2], CultureInfo.InvariantCulture);
        BaseHealth = int.Parse(configData[3]);
        BaseAttackPower = float.Parse(configData[4], CultureInfo.InvariantCulture);
        BaseAttackRange = float.Parse(configData[5], CultureInfo.InvariantCulture);
        BaseAccuracy = float.Parse(configData[6], CultureInfo.InvariantCulture);
        BaseAgility = float.Parse(configData[7], CultureInfo.InvariantCulture);
        BaseLuck = float.Parse(configData[8], CultureInfo.InvariantCulture);
        BaseStamina = float.Parse(configData[9], CultureInfo.InvariantCulture);
        RateOfFireMod = float.Parse(configData[10], CultureInfo.InvariantCulture);
        Grit = float.Parse(configData[11], CultureInfo.InvariantCulture);
        MunitionSpeedMod = float.Parse(configData[12], CultureInfo.InvariantCulture);
        Mass = float.Parse(configData[13], CultureInfo.InvariantCulture);
        ExperienceGainMod = float.Parse(configData[14], CultureInfo.InvariantCulture);
        SkillRechargeTime = float.Parse(configData[15], CultureInfo.InvariantCulture);
        ReloadTimeModifier = float.Parse(configData[16], CultureInfo.InvariantCulture);
        ArmourRating = float.Parse(configData[17], CultureInfo.InvariantCulture);
        BackPedallingModifier = float.Parse(configData[18], CultureInfo.InvariantCulture);
        SprintAccelerationMod = float.Parse(configData[19], CultureInfo.InvariantCulture);
        BaseXPRequired = int.Parse(configData[20]);
        SpecialAbility = (EHeroSpecialAbility)int.Parse(configData[21]);
        BootFriction = float.Parse(configData[22], CultureInfo.InvariantCulture);
        CanSlide = bool.Parse(configData[23]);
        SlideSpeedThreshold = float.Parse(configData[24], CultureInfo.InvariantCulture);
        RunAndGunModifier = float.Parse(configData[25], CultureInfo.InvariantCulture);
        AnimationIndex = int.Parse(configData[26]);
        AnimationPrefix = configData[27];
        PrimaryWeaponIndex = int.Parse(configData[28]);
        SecondaryWeaponIndex = int.Parse(configData[29]);
        MeleeWeaponIndex = int.Parse(configData[30]);

        SoundGroupPrefix = configData[31];
        SoundGroupPrefixIndex = int.Parse(configData[32]);
        // A 33-field line leaves the pickup radius and speed at their current values, which are
        // 1.28 and 8.0 on a new instance.
        if(configData.Length > 33)
        {
            PickupCollectionRadius = float.Parse(configData[33], CultureInfo.InvariantCulture);
            PickupCollectionSpeed = float.Parse(configData[34], CultureInfo.InvariantCulture);
        }
    }
}
