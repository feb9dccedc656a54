using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Builds a vertical list of WorkshopItem rows from CommunityItems and tracks which row is
/// selected.
/// </summary>
public class WorkshopTable : MonoBehaviour 
{
	// table position / spacing
	public float baseY, spacingY;

	public WorkshopItem WorkshopPrefab;
	private List<WorkshopItem> _currentWorkshopTable;

	private WorkshopUIManager uiManager;

	private int _selectionIndex, _oldSelectionIndex;
	private int startIndex, endIndex;

	public void InitialiseTable(WorkshopUIManager owner, List<CommunityItem> newTable) 
	{// this adds new items to the table, destroying old ones
		uiManager = owner;

		
		if (_currentWorkshopTable != null) 
		{// we have an existing table to delete
			for (int i = 0; i < _currentWorkshopTable.Count; i++) 
			{// destroy them all
				// DestroyImmediate removes the old rows within this call, before the new rows are
				// added under the same parent.
				DestroyImmediate(_currentWorkshopTable[i].gameObject);
			}
			// empty our datastructure
			_currentWorkshopTable.Clear();
		}

		// populate our new set with a prefab
		_currentWorkshopTable = new List<WorkshopItem>();
		// populate our table with new copies
		for (int i = 0; i < newTable.Count; ++i) 
		{// add one of em
			WorkshopItem go = (WorkshopItem)Instantiate(WorkshopPrefab);
			go.SetInformation(this, newTable[i], i);
			go.transform.parent = transform;
			go.transform.localScale = new Vector3(1, 0.5f, 0.5f);
			// vertical distribution
			go.transform.localPosition = new Vector3(0f, baseY - (i * spacingY), -0.5f); 
			_currentWorkshopTable.Add(go);
		}
		// set our active selection to the top
		_selectionIndex = 0;
		// With an empty list nothing is selected. Confirm checks Count before indexing.
		if (_currentWorkshopTable.Count > 0)
			SetActiveSelection(0);
	}

	private void ChangeSelection(int index) 
	{
		SetActiveSelection(index);
	}

	// ui input manager events
	private void ConfirmSelection(string key) 
	{ // called by the input listener
		Debug.Log("Processing " + key);
		if (key == "SelectItem") 
		{
            uiManager.ProceedWithItem(_currentWorkshopTable[_selectionIndex].CommItem);
		}
	}

	/// <summary>
	/// Rather than routing the message through the input manager, we can just call confirm directly. 
	/// </summary>
	internal void Confirm() 
	{
		if (_currentWorkshopTable.Count > 0)
			uiManager.ProceedWithItem(_currentWorkshopTable[_selectionIndex].CommItem);
    }

    public void SetActiveSelection(int index) 
    {/// tell the workshop to select the active control
        Debug.Log("Changing Selection to " + index);
        MasterAudio.PlaySound("menu_move");
        _oldSelectionIndex = _selectionIndex;
        _selectionIndex = index;
        // The old row is deselected before the new one is selected. Both indices must be valid for
        // the current list.
        _currentWorkshopTable[_oldSelectionIndex].Deselect();
        _currentWorkshopTable[_selectionIndex].Select();
        endIndex = _selectionIndex;
        // Rows are laid out from startIndex. Selecting row 12 gives startIndex 3, while rows 0 to
        // 9 keep startIndex 0.
        startIndex = endIndex - 9;
        // make a small buffer so we start to scroll sooner
        if (startIndex < 0) {
            startIndex = 0;
        }

        for (int i = 0; i < _currentWorkshopTable.Count; ++i) {
            _currentWorkshopTable[i].Reposition(startIndex, baseY, spacingY);
        }
	}
}
