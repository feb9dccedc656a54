using System.Globalization;
using UnityEngine;



/// <summary>
/// Plain weapon data that round-trips through one comma-separated line. ExportWeapon and
/// ImportWeapon must keep the same field order.
/// </summary>
public class WeaponConfig  {

	
	public string WeaponName;
	
	/// <summary>
	/// The index of the bullet config this weapon should use to create bullets.
	/// </summary>
	public int BulletConfigIndex;
	
	/// <summary>
	/// The name of the bullet config this weapon should use to create bullets.
	public string BulletConfigName;

	
	
	public float WeaponRange;
	public float BaseAccuracy; // 1 = pinpoint accuracy, 0 = spreads 360 degrees, 0.5 would be 180 degree cone
	public float ReloadTime;
	public int ClipSize;
	public int MaxAmmo;
	public EWeaponEffect WeaponEffect; // see EWeaponEffect for types
	public float EnemyKnockback;
	public float PlayerKnockback;
	public float SplashDamageRadius;
	public bool bFullSplashDamage; // if true no reduced splash damage over radius
	
	public int WeaponSoundIndex; // sound to play when this weapon fires
	public string WeaponSoundGroup;
	
	public float ShotInterval;
	public EFiringStyle FiringStyle; // see EFiringStyle for types
	public bool BurstFire;
	public int BulletsPerShot; // fires this many bullets at once
	public float BurstInterval; // after last bullet fired, delay by this long before continuing main fire interval. if zero, will not delay at all.
	public bool SpreadShot; // if true will add some random spread in fire direction for each bullet that spawns. If false, a single bullet means a single pinpoint shot, multiples will scatter.
	public float MaximumSpreadAngle; // only gets used for multiple bullets per shot, limit for scatter of each individual bullet. 0-1 floating point 0 = 360, 1 = no spread on each
	
	public int IdleSoundIndex; // sound this weapon plays when not firing
	public int ActiveSoundIndex; // sound this weapon plays when firing it, layered above the fired sound.
	
	public string IdleSoundGroup;
	public string ActiveSoundGroup;
	
	public EWeapons WeaponEnumGroup;
	
	//weapon shop display strings
	public string ShopDamageDisplay;
	public string ShopPriceDisplay; 
	public string ShopRangeDisplay;
	public string ShopROFDisplay;
	
	public float BeamAmmoPerSecond = 33;
	
	/// <summary>
	/// Only the fields set here get non-zero defaults. The rest keep 0, false or null, apart from
	/// BeamAmmoPerSecond at 33.
	/// </summary>
	public WeaponConfig(string name = "")
	{
		WeaponName = "New Weapon";
		WeaponRange = 1f;
		BaseAccuracy = 1f;
		ReloadTime = 1.4f;
		ClipSize = 12;
		MaxAmmo = 96;
		WeaponEffect = EWeaponEffect.None;
		EnemyKnockback = 2f;
		PlayerKnockback = 0f;
		SplashDamageRadius = 20f;
		bFullSplashDamage = false;
		
	}
	
	/// <summary>
	/// Copies by exporting and re-importing, so only fields in the text line travel this way.
	/// WeaponEnumGroup and BulletConfigName are not in it and are copied by hand, while
	/// BulletConfigIndex is in it.
	/// </summary>
	public WeaponConfig( WeaponConfig parent )
	{
		ImportWeapon( parent.ExportWeapon() );
		WeaponName += " Copy";
		WeaponEnumGroup = parent.WeaponEnumGroup;
		BulletConfigName = parent.BulletConfigName;
	}
	
	/// <summary>
	/// True for these three enum groups only.
	/// </summary>
	public bool IsShotgun
	{
		get
		{
			return WeaponEnumGroup == EWeapons.SawnOff || WeaponEnumGroup == EWeapons.Shotgun12Gauge || WeaponEnumGroup == EWeapons.Woodstock69;
		}
	}
	
	/// <summary>
	/// Field position is the format, so new fields go at the end here and in ImportWeapon. Floats
	/// use the invariant culture so a comma decimal separator cannot add fields. For the same
	/// reason, names, sound groups and shop strings must not contain commas. Bools are written as
	/// "True"/"False", which bool.Parse reads back.
	/// </summary>
	public string ExportWeapon()
	{
		string exportString = string.Empty;
	
		exportString += WeaponName;
		exportString += "," + WeaponRange.ToString(CultureInfo.InvariantCulture);
		exportString += "," + BaseAccuracy.ToString(CultureInfo.InvariantCulture);
		exportString += "," + ReloadTime.ToString(CultureInfo.InvariantCulture);
		exportString += "," + ClipSize;
		exportString += "," + MaxAmmo;
		exportString += "," + (int)WeaponEffect;
		exportString += "," + EnemyKnockback.ToString(CultureInfo.InvariantCulture);
		exportString += "," + PlayerKnockback.ToString(CultureInfo.InvariantCulture);
		exportString += "," + SplashDamageRadius.ToString(CultureInfo.InvariantCulture);
		exportString += "," + bFullSplashDamage;
		exportString += "," + ShotInterval.ToString(CultureInfo.InvariantCulture);
		exportString += "," + (int)FiringStyle;
		exportString += "," + BulletsPerShot;
		exportString += "," + BurstInterval.ToString(CultureInfo.InvariantCulture);
		exportString += "," + SpreadShot;
		exportString += "," + MaximumSpreadAngle.ToString(CultureInfo.InvariantCulture);
		exportString += "," + BurstFire;
		exportString += "," + BulletConfigIndex;
		exportString += "," + WeaponSoundIndex;
		exportString += "," + WeaponSoundGroup;
		exportString += "," + IdleSoundIndex;
		exportString += "," + IdleSoundGroup;
		exportString += "," + ActiveSoundIndex;
		exportString += "," + ActiveSoundGroup;
		exportString += "," + BeamAmmoPerSecond.ToString(CultureInfo.InvariantCulture);
		exportString += "," + ShopDamageDisplay;
		exportString += "," + ShopPriceDisplay;
		exportString += "," + ShopRangeDisplay;
		exportString += "," + ShopROFDisplay;
		
		return exportString;
	}
	
	public void ImportWeapon( string loadData )
	{
		// Needs at least 26 fields (indices 0 to 25). Fewer throws IndexOutOfRangeException, and a
		// bad number throws FormatException.
		string[] lines = loadData.Split(',');
		
		WeaponName = lines[ 0 ];
		WeaponRange = float.Parse( lines[ 1 ], CultureInfo.InvariantCulture );
		BaseAccuracy = float.Parse( lines[ 2 ], CultureInfo.InvariantCulture );
		ReloadTime = float.Parse( lines[ 3 ], CultureInfo.InvariantCulture );
		ClipSize = int.Parse( lines[ 4 ] );
		MaxAmmo = int.Parse( lines[ 5 ] );
		WeaponEffect = (EWeaponEffect)int.Parse( lines[ 6 ] );
		EnemyKnockback = float.Parse( lines[ 7 ], CultureInfo.InvariantCulture );
		PlayerKnockback = float.Parse( lines[ 8 ], CultureInfo.InvariantCulture );
		SplashDamageRadius = float.Parse( lines[ 9 ], CultureInfo.InvariantCulture );
		bFullSplashDamage = bool.Parse( lines[ 10 ] );
		ShotInterval = float.Parse( lines[ 11 ], CultureInfo.InvariantCulture );
		FiringStyle = (EFiringStyle)int.Parse( lines[ 12 ] );
		// These offsets resolve to 13 through 18 (15 - 2 = 13), matching the export order, and
		// index 19 follows directly.
		BulletsPerShot = int.Parse( lines[15 -2] );
		BurstInterval = float.Parse( lines[16 -2], CultureInfo.InvariantCulture );
		SpreadShot = bool.Parse( lines[17 - 2 ] );
		MaximumSpreadAngle = float.Parse( lines[18 - 2], CultureInfo.InvariantCulture );
		BurstFire = bool.Parse( lines[19 - 2 ] );
		BulletConfigIndex = int.Parse( lines[20 - 2 ] );

		WeaponSoundIndex = int.Parse( lines[ 19 ] );
		WeaponSoundGroup = lines[ 20 ];
		
		IdleSoundIndex = int.Parse( lines[ 21 ] );
		IdleSoundGroup = lines[ 22 ];
		
		ActiveSoundIndex = int.Parse( lines[ 23 ] );
		ActiveSoundGroup = lines[ 24 ];
		
		BeamAmmoPerSecond = float.Parse( lines[ 25 ], CultureInfo.InvariantCulture );
		
		// A line with exactly 26 fields leaves the shop strings as they were. With more than 26,
		// all four fields up to index 29 must be present.
		if( lines.Length > 26 )
		{
			ShopDamageDisplay = lines[ 26 ];
			ShopPriceDisplay = lines[ 27 ];
			ShopRangeDisplay = lines[ 28 ];
			ShopROFDisplay = lines[ 29 ];
		}
		
	}
}
