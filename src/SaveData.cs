using System.Collections.Generic;

// Snapshot written to disk and read back. Fields are plain on purpose so JsonUtility can
// serialize them.
[System.Serializable]
public class SaveData
{
    public int maxHP;
    public int currentHP;
    public int maxMagic;
    public int currentMagic;            
    public int attack;
    public int defense;
    public int money;
    public int level;
    public int currentXP;
    public int xpToNextLevel;
    public int currentHunger;
    public int maxHunger;       
    public int faceIndex;
    // Equipped weapon/armor, stored as item ids. Empty (or stale) means none equipped.
    public string equippedWeaponId;
    public string equippedArmorId;

    /// <summary>
    /// Holds the enum as an int so it serializes; cast back with (GameMode)encounterMode.
    /// </summary>
    public int encounterMode;   // (GameMode)encounterMode
    // UTC ticks of the last save.
    public long lastSavedUtcTicks;
    
    /// <summary>
    /// Item ids per category, matching the lists LoadFromSave rebuilds; duplicates stand for extra
    /// copies.
    /// </summary>
    public List<string> consumables = new List<string>();
    public List<string> weapons = new List<string>();
    public List<string> armor = new List<string>();

    public List<string> deck = new List<string>();

    public List<string> abilityInventory = new List<string>();

    /// <summary>
    /// Tells a real save apart from a default-constructed SaveData.
    /// </summary>
    public bool hasSave;
}
