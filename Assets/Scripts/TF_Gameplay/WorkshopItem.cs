/*
 * Shows one row in a workshop item list: SetInformation fills it from a CommunityItem and ties its
 * mouse UI to the owning table, and Reposition places it relative to the table's scroll position.
 */
using System;
using UnityEngine;

public class WorkshopItem : MonoBehaviour
{
	public CommunityItem CommItem;
	public tk2dTextMesh WorkshopTitle;
	public GameObject WorkshopWarningIcons;
	private WorkshopTable _ownerTable;
    
	public MouseUI uiObject;
	
	private int positionIndex;
	
	public void SetInformation(WorkshopTable owner, CommunityItem item, int index)
	{
		_ownerTable = owner;
		CommItem = item;
		
		Debug.Log("Setting name as ["+CommItem.WorkshopTitle+"]");
		// An empty title falls back to a localised menu string.
		WorkshopTitle.text = String.IsNullOrEmpty(CommItem.WorkshopTitle) ? GameSettings.Languages.GetLanguageForKey(ELanguageCategory.Menu, 2760) : CommItem.WorkshopTitle;
		
		uiObject.LinkedObject = owner.gameObject;
		uiObject.ItemIndex = index;
		positionIndex = index;
		
		// Warning icons are only ever hidden here; a row for an invalid item keeps whatever state
		// the icons already had.
		if (item.IsValid == true)
		{
			WorkshopWarningIcons.SetActive(false);
		}
	}
	
	/// <summary>
	/// index is the first row to show. The ten rows from that one on sit at x 0, stepping down by
	/// spacingY; all other rows move to x 150. Example: positionIndex 12 and index 5 give row 7,
	/// placed at baseY - 7 * spacingY.
	/// </summary>
	public void Reposition(int index, float baseY, float spacingY)
	{
		int positionValue = positionIndex - index;
		float xPos = 0;
		
		if (positionValue < 0 || positionValue > 9) xPos = 150f;
		
		transform.localPosition = new Vector3(xPos,baseY - (positionValue * spacingY), -.5f);
	}
	
	internal void Select()
	{
		uiObject.ShowHighlight(true);
	}
	
	internal void Deselect()
	{
		uiObject.ShowHighlight(false);
	}
}
