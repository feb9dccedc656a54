/*
 * Holds one weapon's store entry and converts it to and from a bracketed comma-separated line such
 * as '[3,Rifle,True,True,Rifle,Long,Med,Low,500,30]'.
 */
using UnityEngine;

public class StoreItemConfig
{
    public int WeaponIndex;

    public string WeaponName;
    public bool Purchased;
    public bool Unlocked;
    public int ItemPrice;
    public string PriceDisplay;
    public string RangeDescription;
    public string DamageDescription;
    public string ROFDescription;
    public int ClipSize;

    public StoreItemConfig()
    {

    }

    /// <summary>
    /// A single flag sets both Purchased and Unlocked. The descriptions default to 'High' and the
    /// clip size to 32, and PriceDisplay shows the plain cost.
    /// </summary>
    public StoreItemConfig(string weaponName, 
                           bool bActive, 
                           int cost, 
                           string rof = "High", 
                           string dmg = "High", 
                           string range = "High",
                           int clipsize = 32)
    {
        WeaponName = weaponName;
        Purchased = bActive;
        Unlocked = bActive;
        ItemPrice = cost;
        PriceDisplay = cost.ToString();
        RangeDescription = range;
        ROFDescription = rof;
        DamageDescription = dmg;
        ClipSize = clipsize;
    }

    public string ExportConfig()
    {
        string importString = "[";
        importString += WeaponIndex;
        importString += "," + WeaponName;
        importString += "," + Purchased.ToString();
        importString += "," + Unlocked.ToString();
        // WeaponName is written twice, at positions 1 and 4; ImportData reads both and keeps the
        // second.
        importString += "," + WeaponName;
        importString += "," + RangeDescription;
        importString += "," + DamageDescription;
        importString += "," + ROFDescription;
        importString += "," + ItemPrice;
        importString += "," + ClipSize;
        return importString + "]";
    }

    /// <summary>
    /// Drops the first and last character (the brackets) before splitting, so the input must carry
    /// both brackets and all ten fields.
    /// </summary>
    public void ImportData(string import)
    {
        import = import.Substring(1, import.Length - 2);
        
        string[] data = import.Split(',');
        
        WeaponIndex = int.Parse(data[0]);
        WeaponName = data[1];
        Purchased = bool.Parse(data[2]);
        Unlocked = bool.Parse(data[3]);
        WeaponName = data[4];
        RangeDescription = data[5];
        DamageDescription = data[6];
        ROFDescription = data[7];
        ItemPrice = int.Parse(data[8]);
        PriceDisplay = Purchased ? "Purchased" : ItemPrice.ToString(); // Don't display '0' for dev test items, display:- Purchased. Could localize "Purchased" if needed.
        ClipSize = int.Parse(data[9]);
    }
}
