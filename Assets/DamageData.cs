/*
 * Carries one hit's damage details from its source to the receiver: the amount, ammo index, splash
 * radius, instigator, position, and either a locked force direction or a velocity. The
 * constructors choose between those two movement forms. Derived flags classify the hit by ammo
 * index or by weapon.
 */
using UnityEngine;

public class DamageData 
{
	public float Damage;
	public int BulletConfig;
    public EWeaponEffect DamageEffect;
    public float SplashRadius;
    public GamePawn DamageInstigator;
    public Vector3 DamagePosition;
    public Vector3 DamageVelocity;
    public bool CriticalShot;
    public int ForceDirection;
    public EnemyBoss BossInstigator;
    public bool IsPlayer;
    public bool IsBoss;
    public bool UseLockDir;
    public EWeapons WeaponEnum;
    /// <summary>
    /// True only for ammo indices 9, 27, 29 and 34, so the -1 set by the ammo-less constructor is
    /// never melee.
    /// </summary>
    public bool IsMelee { get { return BulletConfig == 9 || BulletConfig == 27 || BulletConfig == 29 || BulletConfig == 34; } }
    public bool IsThrown { get { return WeaponEnum == EWeapons.Molotov || WeaponEnum == EWeapons.Grenade || WeaponEnum == EWeapons.GhostTrap; } }
    /// <summary>
    /// Set only through SetWeapon, so receivers can tell an explicitly assigned weapon from the
    /// enum's default value in WeaponEnum.
    /// </summary>
    public bool WeaponSet = false;
    public GamePawn AffectedTarget;
    public void SetWeapon(EWeapons weapon) { WeaponEnum = weapon; WeaponSet = true; }

    /// <summary>
    /// Copies the parent's values field by field, including WeaponSet, so the copy keeps whether a
    /// weapon was assigned.
    /// </summary>
    public DamageData(DamageData parent) {
        Damage = parent.Damage;
        BulletConfig = parent.BulletConfig;
        DamageEffect = parent.DamageEffect;
        SplashRadius = parent.SplashRadius;
        DamageInstigator = parent.DamageInstigator;
        DamagePosition = parent.DamagePosition;
        DamageVelocity = parent.DamageVelocity;
        CriticalShot = parent.CriticalShot;
        ForceDirection = parent.ForceDirection;
        IsPlayer = parent.IsPlayer;
        IsBoss = parent.IsBoss;
        UseLockDir = parent.UseLockDir;
        WeaponEnum = parent.WeaponEnum;
        WeaponSet = parent.WeaponSet;
    }

    /// <summary>
    /// In the force-direction form, UseLockDir is true and DamageVelocity stays zero. IsPlayer
    /// follows the instigator and is false when there is no instigator.
    /// </summary>
    public DamageData(float damage, int bulletIndex, float radius, GamePawn instigator, Vector3 position, int forceDirection, bool isCritical = false) {
        Damage = damage;
        BulletConfig = bulletIndex;
        SplashRadius = radius;
        ForceDirection = forceDirection;
        DamageInstigator = instigator;
        DamagePosition = position;
        IsPlayer = false;
        if (instigator != null) { IsPlayer = instigator.IsPlayer; }
        CriticalShot = isCritical;
        UseLockDir = true;
    }

    /// <summary>
    /// In the velocity form, UseLockDir is false, so receivers use DamageVelocity instead of
    /// ForceDirection.
    /// </summary>
    public DamageData(float damage, int bulletIndex, float radius, GamePawn instigator, Vector3 position, Vector3 velocity, bool isCritical=false) {
        Damage = damage;
        BulletConfig = bulletIndex;
        SplashRadius = radius;
        DamageInstigator = instigator;
        DamagePosition = position;
        DamageVelocity = velocity;
        CriticalShot = isCritical;
        UseLockDir = false;
        IsPlayer = false;
        if (instigator != null) { IsPlayer = instigator.IsPlayer; }
    }

    /// <summary>
    /// In the ammo-less form, BulletConfig becomes -1 and UseLockDir keeps its default of false.
    /// </summary>
    public DamageData(float damage, float radius, GamePawn instigator, Vector3 position, Vector3 velocity, bool isCritical = false) {
        Damage = damage;
        BulletConfig = -1;
        SplashRadius = radius;
        DamageInstigator = instigator;
        DamagePosition = position;
        DamageVelocity = velocity;
        CriticalShot = isCritical;
        IsPlayer = false;
        if (instigator != null) { IsPlayer = instigator.IsPlayer; }
    }
}
