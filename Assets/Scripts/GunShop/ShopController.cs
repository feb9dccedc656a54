/*
 * Runs the gun shop screen. It groups the inspector-assigned item rows into two four-row pages and
 * moves a selection across them, either from navigation buttons or from row-col strings. The
 * chosen item is shown in the speech bubble with a marker around it. Update drives browsing, plus
 * a purchase-confirmation mode that blocks navigation until the overlay is confirmed or cancelled;
 * ConfirmSelection offers the same actions by name. ShopItems points at the active page's list and
 * is switched only by ChangePages, so that method must run whenever currentPage changes. A
 * purchase deducts cash through the item, refreshes the labels and writes every store entry to
 * disk.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopController : MonoBehaviour 
{
	public ShopSpeechBubbleDisplay SpeechBubble;
	public TFLabel CashDisplay;
	public TFLabel SteamUsername;
	public tk2dSprite PaginationIndex;

	/// <summary>
	/// Page-one rows. Start lists them in order A to D as rows 0 to 3, and the clamps allow three
	/// items in each row.
	/// </summary>
	public ShopItem[] RowAOne;
	public ShopItem[] RowBOne;
	public ShopItem[] RowCOne;
	public ShopItem[] RowDOne;

	/// <summary>
	/// Page-two rows, in the same order. The clamps allow 3, 3, 4 and 2 items for rows 0 to 3, so
	/// shorter arrays would be indexed out of range.
	/// </summary>
	public ShopItem[] RowATwo;
	public ShopItem[] RowBTwo;
	public ShopItem[] RowCTwo;
	public ShopItem[] RowDTwo;


	public int currentPage;
	public int maxPages;					// We can only have a maximum amount of pages per shop
	
	private List<ShopItem[]> ShopItemsA;
	private List<ShopItem[]> ShopItemsB;
	/// <summary>
	/// Points at ShopItemsA or ShopItemsB for the visible page; every [row][col] lookup goes
	/// through it.
	/// </summary>
	private List<ShopItem[]> ShopItems;

	int currentRow;				// The currently selected lane
	int currentCol;				// The currently selected item in the lane

	ShopItem activeShopItem;	// The currently selected inventory item
	
	public Transform SelectionMarker;

	bool bBrowsing;
	
	/// <summary>
	/// Both start false and are set true at the end of every Update, so navigation input is ignored
	/// on the first frame only.
	/// </summary>
	bool bCanHorizontal;
	bool bCanVertical;

	/// <summary>
	/// The last selection Update applied. When currentCol or currentRow differ from these, clamping
	/// and reselection run; ChangePages sets them to -1 to force that on the next pass.
	/// </summary>
	int oldCol;
	int oldRow;
	
	bool bPurchaseConfirmation;
	public ShopPurchaseOverlay _purchaseDisplay;

	List<int> defaultPrices;
	List<bool> defaultLocks;

	public GameObject PageOneObject;
	public GameObject PageTwoObject;

	string lastSoundPlayed;
	
	void Start () 
	{
	    currentCol = 0;
		oldCol = -1;
		currentRow = 0;
		PageOneObject.SetActive(true);
		PageTwoObject.SetActive(false);

		ShopItemsA = new List<ShopItem[]>();
		ShopItemsB = new List<ShopItem[]>();
		
		ShopItemsA.Add( RowAOne );
		ShopItemsA.Add( RowBOne );
		ShopItemsA.Add( RowCOne );
		ShopItemsA.Add( RowDOne );

		ShopItemsB.Add( RowATwo );
		ShopItemsB.Add( RowBTwo );
		ShopItemsB.Add( RowCTwo );
		ShopItemsB.Add( RowDTwo );

		ShopItems = ShopItemsA;

		// Seeded with [0][1] while currentCol is 0 and oldCol is -1. The first browsing Update
		// then finds a different item at [0][0] and runs the full selection (bubble, audio,
		// marker).
		activeShopItem = ShopItems[0][1];


		bBrowsing = true;
		GameSettings.StoreItemData[(int)EWeapons.Molotov].ItemPrice = 49000;

		CashDisplay.SetText(GameSettings.CashTotal.ToString(), false, 0.7f);
    }

	void ChangeSelection( string doubleIndex )
	{
		if( bPurchaseConfirmation )	return;		// Can't switch selection during purchase confirmation

		// The text is 'row-col': '3-5' gives row 3 and column 5. Row 3 then clamps that column to
		// 1 on page two and to 2 on page one.
		string[] indexes = doubleIndex.Split('-');
		int newCol = int.Parse(indexes[1]);
		int newRow = int.Parse(indexes[0]);

		if( currentCol != newCol || currentRow != newRow )
		{
			currentCol = newCol;
			currentRow = newRow;

			currentRow = Mathf.Clamp( currentRow, 0, 3 );

			if( currentPage == 1 )
			{
				if( currentRow == 3 )
				{
					currentCol = Mathf.Clamp( currentCol, 0, 1 );
				}
				else if( currentRow == 2 )
				{
					currentCol = Mathf.Clamp( currentCol, 0, 3 );
				}
				else
				{
					currentCol = Mathf.Clamp( currentCol, 0, 2 );
				}
			}
			else
			{
				currentCol = Mathf.Clamp( currentCol, 0, 2 );
			}

			// Recording the applied selection here keeps Update from reprocessing the same move on
			// the next frame.
			oldCol = currentCol;
			oldRow = currentRow;

			if( activeShopItem )
			{
				activeShopItem.StopAudio();
			}
			activeShopItem = ShopItems[currentRow][currentCol];
			SpeechBubble.UpdateDisplay(activeShopItem);
			MasterAudio.PlaySound("menu_move");
			activeShopItem.Selected();

			MoveSelectorToActive();
		}
	}
	
	void ConfirmSelection( string action )
	{
		// Named actions return early. An empty string means select the current item, which opens
		// the confirmation overlay if the item is unlocked, unpurchased and affordable.
		if( action.Length > 0 )
		{
			switch(action)
			{
			case "Purchase":
				PurchaseItem();
				break;
			case "CancelPurchase":
				CancelPurchase();
				break;

			case "PageRight":
				// Wraps across two pages: page 1 becomes 2 % 2 = 0.
				currentPage++;
				currentPage %= 2;
				ChangePages();
				break;

			case "PageLeft":
				// Page 0 minus 1 wraps back to page 1.
				currentPage--;
				if( currentPage == -1 )
					currentPage = 1;
				ChangePages();
				break;
			}

			return;
		}

		if( activeShopItem != null && activeShopItem.Unlocked && !activeShopItem.Purchased )
		{
			if( activeShopItem.Price <= GameSettings.CashTotal )
			{
				bPurchaseConfirmation = true;
				_purchaseDisplay.gameObject.SetActive(true);
				_purchaseDisplay.SetOverlayInfo( activeShopItem );
			}
			else
			{
				MasterAudio.PlaySound("shop_no_cash");
			}
		}
	}
	
	void LateUpdate()
	{
		// Each debug key writes every store entry and then redraws both pages, so the sprites and
		// new flags follow the change.
		if( GameSettings.DebugMode )
		{
			if( Input.GetKeyDown(KeyCode.Z ) )	// Reset all locks
			{
				for( int i = 0; i < GameSettings.StoreItemData.Count; i++)
			    {
			        StoreItemConfig updateData = GameSettings.StoreItemData[i];
			        updateData.Unlocked = true;
			        updateData.Purchased = true;
					GameSettings.StoreItemData[i] = updateData;
			    }

				foreach( ShopItem[] shopArray in ShopItemsA )
				{
					for( int i = 0; i < shopArray.Length; i++ )
						shopArray[i].SetDisplay();
				}

				foreach( ShopItem[] shopArray in ShopItemsB )
				{
					for( int i = 0; i < shopArray.Length; i++ )
						shopArray[i].SetDisplay();
				}
				MasterAudio.PlaySound("menu_buy");
				MasterAudio.PlaySound("shop_pleasure");
			}

			if( Input.GetKeyDown(KeyCode.X ) )	// Unlock all
			{
				for( int i = 0; i < GameSettings.StoreItemData.Count; i++)
			    {
			        StoreItemConfig updateData = GameSettings.StoreItemData[i];
			        updateData.Unlocked = true;
					GameSettings.StoreItemData[i] = updateData;
			    }

				foreach( ShopItem[] shopArray in ShopItemsA )
				{
					for( int i = 0; i < shopArray.Length; i++ )
						shopArray[i].SetDisplay();
				}

				foreach( ShopItem[] shopArray in ShopItemsB )
				{
					for( int i = 0; i < shopArray.Length; i++ )
						shopArray[i].SetDisplay();
				}
				MasterAudio.PlaySound("menu_buy");
				MasterAudio.PlaySound("shop_pleasure");
			}

			if( Input.GetKeyDown(KeyCode.D ) )	// Cash cheat
			{
				GameSettings.CashTotal += 400000;
				CashDisplay.SetText(GameSettings.CashTotal.ToString(), false, 0.7f);
			}

			if( Input.GetKeyDown (KeyCode.R ) )
			{
				GameSettings.ResetWeapons();
			}
		}
	}

	void Awake()
	{
	}
	
	void MoveSelectorToActive( )
	{
		// Centers the marker on the item and spreads its first two children to the sprite's edges:
		// a width of 1.6 puts them at -0.8 and +0.8.
		SelectionMarker.transform.position = activeShopItem.transform.position;
		float spriteWidth = activeShopItem.renderer.bounds.size.x;
		spriteWidth /= 2;
		SelectionMarker.GetChild(0).localPosition = new Vector3( -spriteWidth, 0, 0 );
		SelectionMarker.GetChild(1).localPosition = new Vector3(spriteWidth, 0,0);
	}

	void Save()
	{
		// Exports one line per store entry in index order, so line i of the file holds entry i.
		List<string> saveData = new List<string>();

		for( int i = 0; i < GameSettings.StoreItemData.Count; i++ )
		{
			saveData.Add( GameSettings.StoreItemData[i].ExportConfig() );
		}	
		GameSettings.SaveFile( "weaponprogress.cfg", saveData.ToArray() );
	}

	void Load()
	{
		
	}
	
	void PurchaseItem(  )
	{
		// ItemPurchased deducts the price before the cash label is redrawn. The bubble is
		// refreshed after the purchase so it shows the purchased state, and saving comes last.
		activeShopItem.ItemPurchased();
		CashDisplay.SetText(GameSettings.CashTotal.ToString(), false, 0.7f);
		bPurchaseConfirmation = false;
		_purchaseDisplay.gameObject.SetActive(false);
		SpeechBubble.UpdateDisplay( activeShopItem );
		Save ();
	}

	void CancelPurchase()
	{
		bPurchaseConfirmation = false;
		_purchaseDisplay.gameObject.SetActive(false);
	}


	void ChangePages()
	{
		// Setting oldCol and oldRow to -1 makes the next Update pass treat the selection as
		// changed, so it reselects from the new page.
		currentRow = 0;
		oldCol = -1;
		oldRow = -1;
		MasterAudio.PlaySound("shop_transition");

		switch( currentPage )
		{
		case 0:
		PageOneObject.SetActive(true);
		PageTwoObject.SetActive(false);
		ShopItems = ShopItemsA;
			break;
		case 1:
		PageOneObject.SetActive(false);
		PageTwoObject.SetActive(true);
		ShopItems = ShopItemsB;
			break;
		}

		// Pages 0 and 1 show the sprites 'gunShop_page1' and 'gunShop_page2'.
		PaginationIndex.SetSprite( "gunShop_page" + (currentPage+1) );
	}

	void ClickChangePage(int direction)
	{
		// Steps to the other page (1 becomes 0) and resets the cursor to row 0, column 0.
		currentPage++;
		currentPage %= 2;
	
		ChangePages();
		currentRow = 0;
		currentCol = 0;
	}
	
	void Update()
	{
		// While the overlay is open, only confirm and back are read, so the cursor cannot move.
		if( bPurchaseConfirmation )			// Confirmation input 
		{
			if( CentralHQ.SystemInput.GetButtonDown("SelectOption"))
			{
				PurchaseItem();
			}
				
			if( InputManager.MenuAction(EMenuAction.Back))
			{
				CancelPurchase();
			}
		}

		else if ( bBrowsing )
		{
			// Back leaves the shop for the MainMenu scene.
			if( InputManager.MenuAction(EMenuAction.Back) == true )
				Application.LoadLevel("MainMenu");
			if( bCanHorizontal)
			{
				if( CentralHQ.SystemInput.GetButtonDown("NavRight") )
				{
					currentCol++;
				}
				else if(CentralHQ.SystemInput.GetButtonDown("NavLeft") )
				{
					currentCol--;
				}
			}
			
			if( bCanVertical )
			{
				if( CentralHQ.SystemInput.GetButtonDown("NavDown"))
				{
					currentRow++;
				}
				else if(CentralHQ.SystemInput.GetButtonDown("NavUp"))
				{
					currentRow--;
				}
			}


			// Clamping and page changes run only when the cursor has moved since the last applied
			// selection.
			if( currentCol != oldCol || currentRow != oldRow )
			{
				int outerCol;
			
				if( currentPage == 0 ) // Limit to 12 elements
				{
					currentRow = Mathf.Clamp( currentRow, 0, 3);
					
					// On page one, stepping right past column 2 or left past column 0 both move to
					// page two, at its top-left item.
					if( currentCol > 2 )
					{
						currentPage ++;
						currentCol = 0;
						ChangePages();
						currentRow = 0;
						currentCol = 0;
					}
					
					if( currentCol < 0 )
					{
						currentPage ++;
						currentCol = 2;
						ChangePages();
						currentRow = 0; 
						currentCol = 0;
					}
					
					currentCol = Mathf.Clamp( currentCol, 0, 2);
				}
				
				else if (currentPage == 1)
				{
					currentRow = Mathf.Clamp( currentRow, 0, 3);
					
					if( currentCol < 0 )
					{
						currentPage -- ;
						currentCol = 2;
						ChangePages();
						currentRow = 0; 
						currentCol = 0;
					}

					// Index of the last item in the current row, e.g. 3 for a four-item row.
					outerCol = ShopItems[currentRow].Length - 1;
					
					// On page two, changing rows snaps the column to that row's last item: moving
					// down from row 1 to row 2 puts it at column 3.
					if( currentRow != oldRow )
					{
						currentCol = outerCol;
					}

					// Stepping right past that last item returns to page one, at its top-left
					// item.
					if( currentCol > outerCol )
					{
						currentPage --;
						currentCol = 0; 
						ChangePages();
						currentRow = 0;
						currentCol = 0;
					}

					// Per-row limits on page two, matching rows of 3, 3, 4 and 2 items.
					switch(currentRow)
					{
					case 0:
						currentCol = Mathf.Clamp( currentCol, 0, 2);
						outerCol = 2;
						break;

					case 1:
						currentCol = Mathf.Clamp( currentCol, 0, 2);
						outerCol = 2;
						break;

					case 2:
						currentCol = Mathf.Clamp( currentCol, 0, 3);
						outerCol = 3;
						break;

					case 3:
						currentCol = Mathf.Clamp( currentCol, 0, 1);
						outerCol = 1;
						break;
					}
				
				}

				
				oldCol = currentCol;
				oldRow = currentRow;

				

				// Switching items stops the previous item's audio before the new one plays its own
				// sound.
				if( activeShopItem != ShopItems[currentRow][currentCol] )
				{
					activeShopItem.StopAudio();
					activeShopItem = ShopItems[currentRow][currentCol];
					SpeechBubble.UpdateDisplay( activeShopItem );
					MasterAudio.PlaySound("menu_move");
					activeShopItem.Selected();
					MoveSelectorToActive();
				}

			}

			// Uses the same affordability check as ConfirmSelection: an item priced above
			// CashTotal plays the no-cash sound instead of opening the overlay.
			if( activeShopItem != null && CentralHQ.SystemInput.GetButtonDown("SelectOption"))
			{
				if( activeShopItem.Unlocked && !activeShopItem.Purchased )
				{
					if( activeShopItem.Price <= GameSettings.CashTotal )
					{
						bPurchaseConfirmation = true;
						_purchaseDisplay.gameObject.SetActive(true);
						_purchaseDisplay.SetOverlayInfo( activeShopItem );
					}
					else
					{
						MasterAudio.PlaySound("shop_no_cash");
					}
				}
			}

			
		}
		
		// REset input booleans
		bCanHorizontal = true;
		bCanVertical = true;
		

	}
    
}
