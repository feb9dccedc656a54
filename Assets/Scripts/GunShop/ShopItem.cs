using UnityEngine;

/// <summary>
/// Shop entry for one weapon: unlock and purchase state come from the shared StoreItemData entry,
/// and stats and price from the weapon's WeaponConfig.
/// </summary>
public class ShopItem : MonoBehaviour 
{
	public GameObject newFlag;

	private tk2dSprite mySprite;			// The weapon's sprite

	public string SpriteName;				// The sprite in the atlas that needs to be switched depending on unlock status 
	public string AudioReference;
	public EWeapons globalIndex;			// The weapon's global index

	WeaponConfig weaponConfig;
	StoreItemConfig config;					// The weapon's stored settings
	public bool bPurchased;
	public bool bUnlocked;
	
	// Locked/unlocked states
	public bool Unlocked
	{
		get{ return config.Unlocked; }
	}
	
	public bool Purchased
	{
		get{ return config.Purchased; }
	}
	
	public string DisplayName
	{
		get{ return config.WeaponName; }
	}
	
    public string RangeDescription
    {
		get{ return weaponConfig.ShopRangeDisplay; }
    }
	
    public string DamageDescription
    {
		get{ return weaponConfig.ShopDamageDisplay; }
    }
	
    public string ROFDescription
    {
		get{ return weaponConfig.ShopROFDisplay; }
    }

    public int Price
    {
		// ShopPriceDisplay must hold plain integer text, or int.Parse throws FormatException.
		// ItemPurchased also reads this value.
		get{ return int.Parse(weaponConfig.ShopPriceDisplay); }
    }
	
	public string PriceDisplay
	{
		// After purchase, SetDisplay overwrites config.PriceDisplay with "Purchased", so that
		// label shows instead of the price.
		get{ return config.Purchased ? config.PriceDisplay : weaponConfig.ShopPriceDisplay; }
	}

    public string ClipSize
    {
		get{ return weaponConfig.ClipSize.ToString(); }
    }

    void Start()
    {
		mySprite = gameObject.GetComponent<tk2dSprite>();					// The sprite will be constant from here on out
		config = GameSettings.StoreItemData[(int)globalIndex];				// Setup up the weapon's config
		// The prefab path is built from the enum name, so a prefab with exactly that name must
		// exist. Otherwise Load returns null and the next line throws.
		Weapon globalWeapon = (Weapon)Resources.Load( "Prefabs/Combat/Weapons/PlayerWeapons/" + globalIndex.ToString(), typeof(Weapon) );

		weaponConfig = CentralHQ.WeaponData[(int)globalWeapon.ConfigID];

		
		
		SetDisplay();
    }
	
	// Use this during shop initialization & and during buy events
	public void SetDisplay()
	{
		// Outside the GunShop scene, the sprite and the new flag are left untouched.
		if( Application.loadedLevelName != "GunShop" )
			return;

		if( config.Unlocked == false )
			mySprite.SetSprite("gunShop_" + SpriteName + "_locked" );
		else
			mySprite.SetSprite("gunShop_" + SpriteName + "_unlocked" );
		
		if( config.Purchased == true )
			config.PriceDisplay = "Purchased";

		// The new flag marks items that are unlocked but not yet bought.
		newFlag.SetActive( config.Unlocked && !config.Purchased );

	}

    public void SetConfig(StoreItemConfig newConfig)
    {
		config = newConfig;
		
    }

    public string SaveOutput()
    {
        return config.ExportConfig();
    }

	public void StopAudio()
	{
		MasterAudio.StopAllOfSound(AudioReference);
	}

	public void Selected()
	{
		if( config.Unlocked == true )
			MasterAudio.PlaySound(AudioReference);
	}
	
	public void ItemPurchased()
	{
		MasterAudio.PlaySound("shop_pleasure");
		MasterAudio.PlaySound("menu_buy");
		config.Purchased = true;
		GameSettings.CashTotal -= Price;

		// Granted only for weapons priced above 50000, and only if not already earned.
		if( Price > 50000 && !GameSettings.Achievements.GetAchievement( eAchievementID.THE_PRICE ))
		{
			GameSettings.Achievements.SetAchievement( eAchievementID.THE_PRICE );			// Earn 'The Price' achievement
		}

		SetDisplay();
	}


	
}
