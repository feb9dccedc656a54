/*
 * Fills the purchase confirmation panel for one item. It sets three sprites built from the item's
 * SpriteName with the _unlocked, _shadow and _txt suffixes, and shows its price text prefixed with
 * '$'.
 */
using UnityEngine;

public class ShopPurchaseOverlay : MonoBehaviour 
{
	public tk2dSprite weaponSprite;
	public tk2dSprite weaponName;
	public tk2dSprite weaponShadow;
	public TFLabel weaponPrice;
	public ShopController shopParent;

	public void SetOverlayInfo( ShopItem purchaseItem )
	{
		weaponSprite.SetSprite( "gunShop_" + purchaseItem.SpriteName + "_unlocked");
		weaponShadow.SetSprite( "gunShop_" + purchaseItem.SpriteName + "_shadow" );
		weaponName.SetSprite( "gunShop_" + purchaseItem.SpriteName + "_txt" );
		weaponPrice.SetText( "$" + purchaseItem.PriceDisplay, false, 1.0f );
	}

}
