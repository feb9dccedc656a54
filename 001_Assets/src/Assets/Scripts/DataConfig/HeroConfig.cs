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

    public HeroConfig(HeroConfig parent)
    {
        ImportHeroData(parent.ExportHeroData());
        HeroName += " Copy";
    }

    public string ExportHeroData()
    {
        string returnData = HeroName;
        returnData += "," + SpriteScale;
        returnData += "," + BaseMaxSpeed;
        returnData += "," + BaseHealth;
        returnData += "," + BaseAttackPower;
        returnData += "," + BaseAttackRange;
        returnData += "," + BaseAccuracy;
        returnData += "," + BaseAgility;
        returnData += "," + BaseLuck;
        returnData += "," + BaseStamina;
        returnData += "," + RateOfFireMod;
        returnData += "," + Grit;
        returnData += "," + MunitionSpeedMod;
        returnData += "," + Mass;
        returnData += "," + ExperienceGainMod;
        returnData += "," + SkillRechargeTime;
        returnData += "," + ReloadTimeModifier;
        returnData += "," + ArmourRating;
        returnData += "," + BackPedallingModifier;
        returnData += "," + SprintAccelerationMod;
        returnData += "," + BaseXPRequired;
        returnData += "," + (int) SpecialAbility;
        returnData += "," + BootFriction;
        returnData += "," + CanSlide;
        returnData += "," + SlideSpeedThreshold;
        returnData += "," + RunAndGunModifier;
        returnData += "," + AnimationIndex;
        returnData += "," + AnimationPrefix;
        returnData += "," + PrimaryWeaponIndex;
        returnData += "," + SecondaryWeaponIndex;
        returnData += "," + MeleeWeaponIndex;

        returnData += "," + SoundGroupPrefix;
        returnData += "," + SoundGroupPrefixIndex;

        returnData += "," + PickupCollectionRadius;
        returnData += "," + PickupCollectionSpeed;
        return returnData;
    }

    public void ImportHeroData(string importData)
    {
        string[] configData = importData.Split(',');

        //Basic Stats
        HeroName = configData[0];
        SpriteScale = float.Parse(configData[1]);
        BaseMaxSpeed = float.Parse(configData[2]);
        BaseHealth = int.Parse(configData[3]);
        BaseAttackPower = float.Parse(configData[4]);
        BaseAttackRange = float.Parse(configData[5]);
        BaseAccuracy = float.Parse(configData[6]);
        BaseAgility = float.Parse(configData[7]);
        BaseLuck = float.Parse(configData[8]);
        BaseStamina = float.Parse(configData[9]);
        RateOfFireMod = float.Parse(configData[10]);
        Grit = float.Parse(configData[11]);
        MunitionSpeedMod = float.Parse(configData[12]);
        Mass = float.Parse(configData[13]);
        ExperienceGainMod = float.Parse(configData[14]);
        SkillRechargeTime = float.Parse(configData[15]);
        ReloadTimeModifier = float.Parse(configData[16]);
        ArmourRating = float.Parse(configData[17]);
        BackPedallingModifier = float.Parse(configData[18]);
        SprintAccelerationMod = float.Parse(configData[19]);
        BaseXPRequired = int.Parse(configData[20]);
        SpecialAbility = (EHeroSpecialAbility)int.Parse(configData[21]);
        BootFriction = float.Parse(configData[22]);
        CanSlide = bool.Parse(configData[23]);
        SlideSpeedThreshold = float.Parse(configData[24]);
        RunAndGunModifier = float.Parse(configData[25]);
        AnimationIndex = int.Parse(configData[26]);
        AnimationPrefix = configData[27];
        PrimaryWeaponIndex = int.Parse(configData[28]);
        SecondaryWeaponIndex = int.Parse(configData[29]);
        MeleeWeaponIndex = int.Parse(configData[30]);

        SoundGroupPrefix = configData[31];
        SoundGroupPrefixIndex = int.Parse(configData[32]);
        if(configData.Length > 33)
        {
            PickupCollectionRadius = float.Parse(configData[33]);
            PickupCollectionSpeed = float.Parse(configData[34]);
        }
    }
}
