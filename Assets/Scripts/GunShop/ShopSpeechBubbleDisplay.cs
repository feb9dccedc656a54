/*
 * Shows the selected shop item's details in a speech bubble. UpdateDisplay hides both panels
 * first. Unlocked items then get the large panel with stats, price and a purchase button; locked
 * items get the small panel with unlock-condition text. That text comes from GetPoints, which
 * picks a localized template by weapon and fills its placeholders through LangValue.
 */
using UnityEngine;

public class ShopSpeechBubbleDisplay : MonoBehaviour {



	public tk2dSprite BubbleBackground;			// This background needs to change based on unlocked or locked
	public TFLabel LockedTextLabel;				// Only active when the item is locked
	public GameObject GunDisplay;				// All active if item is unlocked
	public tk2dSprite btnPurchase;				// Purchase sprite (can afford item)
	public tk2dSprite btnCancel;				// Cancel purchase sprite (cannot afford item)
	public tk2dSprite weaponDisplaySprite;
	public TFLabel lblClipSize;
	public TFLabel lblDamage;
	public TFLabel lblPrice;
	public TFLabel lblRange;
	public TFLabel lblRoF;

	public GameObject SmallDisplay;
	public tk2dSprite smlWeaponDisplay;

	void HideAll()
	{
		GunDisplay.SetActive( false );
		SmallDisplay.SetActive( false );
	}

	public void UpdateDisplay(ShopItem newItem)
	{
		// Hiding both panels first means switching from a locked to an unlocked item, or back,
		// does not leave the other panel visible.
		HideAll();
		if( newItem.Unlocked )		// Show big speech bubble design
		{
			BubbleBackground.SetSprite( "speechBubble_weapon" );
			GunDisplay.SetActive( true );
			weaponDisplaySprite.SetSprite( "gunShop_" +  newItem.SpriteName + "_txt" );
			lblClipSize.SetText( newItem.ClipSize,false, 1.2f );
			lblDamage.SetText( newItem.DamageDescription,false, 1.2f );
			// Once the item is bought, PriceDisplay returns the item's stored price text, which
			// the item's SetDisplay sets to 'Purchased', instead of the shop price.
			lblPrice.SetText( newItem.PriceDisplay, false, 1.2f );
			lblRange.SetText( newItem.RangeDescription,false, 1.2f );
			lblRoF.SetText( newItem.ROFDescription,false, 1.2f );



            if (!newItem.Purchased)
            {
                btnPurchase.gameObject.SetActive(true);
                // The button sprite reflects affordability: a price of 5000 with 4000 cash shows
                // the no-money sprite.
                if (newItem.Price <= GameSettings.CashTotal)
                {
                    btnPurchase.SetSprite("speechBubble_weapon_purchase");
                }
                else
                {
                    btnPurchase.SetSprite("speechBubble_weapon_noMoney");
                }

                btnCancel.renderer.enabled = false;
            }
            else
            {
                // Purchased items show no purchase button.
                btnPurchase.gameObject.SetActive(false);
                btnCancel.renderer.enabled = false;
            }
		}

        else
		{
			BubbleBackground.SetSprite( "speechBubble_sml" );
			// Locked items show only the unlock condition, and the small weapon sprite's renderer
			// is turned off.
			LockedTextLabel.SetText( GetPoints( newItem ) , false, 1.2f );
			SmallDisplay.SetActive( true );
			smlWeaponDisplay.renderer.enabled = false;

		}

	}

	string LangValue(int key)
	{
		// Looks up a key in the menu category of the language data.
		return GameSettings.Languages.GetLanguageForKey( ELanguageCategory.Menu, key );
	}


	string GetPoints( ShopItem item )
	{
		// Stays empty for any weapon not listed in the switch, so such a locked item shows a blank
		// label.
		string lblReturn = string.Empty;

		switch(item.globalIndex)
		{
			// Sawn Off [2240]
			// Kill Buffalo [2230]
			// Mac N Cheese[2220]
			// Hongkong84[2210]
			// HongKong 83CANCER mode 25000 pts [2010]
			// Oozy 8mm C50,000		[2010]
			// VCR MIN 500,000		[2010]
			// MolotovHighest Combo 100 [2030]

			// Burner [2300]
			// Shocker[2330]
			// Chainsaw[2310]
			// Dr Frosty[2290]
			// Ghost Trap[2340]
			// Neutron Napsack[2260]
			// Rocket Launcher[2350]
			// Puppy[2420]
			// Steel Auger[2010]	MIN 100,000
			// Sludge Goo[2030]	Highest Combo 100
			// Matrix80MIN [2010] 600,000
			// Woodstock69 MIN 200,000
			// Cobra Cleaner MIN 300,000

			case EWeapons.SawnOff:
				// Each case picks a template by key and replaces its placeholders. '[character
				// name]' gets a localized name, '[x]' gets a literal number string, and '[weapon
				// name]' gets a localized weapon name.
				lblReturn = LangValue( 2000 );
				lblReturn = lblReturn.Replace( "[character name]", LangValue( 2240 ));
				break;
			case EWeapons.Manuel:
				lblReturn = LangValue( 2000 );
				lblReturn = lblReturn.Replace( "[character name]", LangValue( 2230 ));
				break;
			case EWeapons.MacNCheese:
				lblReturn = LangValue( 2000 );
				lblReturn = lblReturn.Replace( "[character name]", LangValue( 2220 ));
				break;
			case EWeapons.HongKong83:
				lblReturn = LangValue( 2010 );
				// The thresholds are fixed text with commas, so they are not reformatted per
				// language.
				lblReturn = lblReturn.Replace( "[x]", "25,000");
				break;
			case EWeapons.HongKong84:
				lblReturn = LangValue( 2000 );
				lblReturn = lblReturn.Replace( "[character name]", LangValue( 2210 ));
				break;
			case EWeapons.Oozy8mm:
				lblReturn = LangValue( 2010 );
				lblReturn = lblReturn.Replace( "[x]", "50,000");
				break;
			case EWeapons.VCR:
				lblReturn = LangValue( 2010 );
				lblReturn = lblReturn.Replace( "[x]", "500,000");
				break;
			case EWeapons.SteelAuger:
				lblReturn = LangValue( 2010 );
				lblReturn = lblReturn.Replace( "[x]", "100,000");
				break;
			case EWeapons.Matrix80:
				lblReturn = LangValue( 2010 );
				lblReturn = lblReturn.Replace( "[x]", "600,000");
				break;
			case EWeapons.Woodstock69:
				lblReturn = LangValue( 2010 );
				lblReturn = lblReturn.Replace( "[x]", "200,000");
				break;
			case EWeapons.CobraCleaner:
				lblReturn = LangValue( 2010 );
				lblReturn = lblReturn.Replace( "[x]", "300,000");
				break;
			case EWeapons.Molotov: 
				// Combo templates fill two placeholders: the count '100' and the weapon's
				// localized name.
				lblReturn = LangValue( 2030 );
				lblReturn = lblReturn.Replace( "[x]", "100");
				lblReturn = lblReturn.Replace( "[weapon name]", LangValue( 2520 ));
				break;
			case EWeapons.Burner:
				lblReturn = LangValue( 2020 );
				lblReturn = lblReturn.Replace( "[character name]", LangValue( 2300 ));
				break;
			case EWeapons.Shocker:
				lblReturn = LangValue( 2020 );
				lblReturn = lblReturn.Replace( "[character name]", LangValue( 2330 ));
				break;
			case EWeapons.Chainsaw:
				lblReturn = LangValue( 2020 );
				lblReturn = lblReturn.Replace( "[character name]", LangValue( 2310 ));
				break;
			case EWeapons.DrFrosty:
				lblReturn = LangValue( 2020 );
				lblReturn = lblReturn.Replace( "[character name]", LangValue( 2290 ));
				break;
			case EWeapons.GhostTrap:
				lblReturn = LangValue( 2020 );
				lblReturn = lblReturn.Replace( "[character name]", LangValue( 2340 ));
				break;
			case EWeapons.NeutronNapsack:
				lblReturn = LangValue( 2000 );
				lblReturn = lblReturn.Replace( "[character name]", LangValue( 2260 ));
				break;
			case EWeapons.RocketLauncher:
				lblReturn = LangValue( 2020 );
				lblReturn = lblReturn.Replace( "[character name]", LangValue( 2350 ));
				break;
			case EWeapons.MuzzleTightPuppy:
				lblReturn = LangValue( 2030 );
				lblReturn = lblReturn.Replace( "[x]", "100");
				lblReturn = lblReturn.Replace( "[weapon name]", LangValue( 2420 ));
				break;
			case EWeapons.SludgeGrenade:
				lblReturn = LangValue( 2030 );
				lblReturn = lblReturn.Replace( "[x]", "100");
				lblReturn = lblReturn.Replace( "[weapon name]", LangValue( 2400 ));
				break;
		}

		return lblReturn;
	}

}
