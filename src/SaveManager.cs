/*
 * Saves the character, inventory, deck, encounter mode and face choice as JSON under the
 * persistent data path, and restores them. Save collects state from the singleton managers into a
 * SaveData, writes it to a temp file, moves the previous save to a backup, and then moves the temp
 * file into place. Load reads the main file and falls back to the backup. When neither gives data
 * it generates a new character; otherwise it passes the data to each manager and applies hunger
 * for the time since the save. A save also runs when the app is paused or quits.
 */
using System;
using System.IO;
using UnityEngine;

public class SaveManager : MonoBehaviour
{
    [SerializeField] private ItemDatabase itemDatabase;

    public static SaveManager Instance { get; private set; }


    /// <summary>
    /// The backup and temp paths append a suffix to the full path, for example "save.json.bak".
    /// </summary>
    private string Path => System.IO.Path.Combine(Application.persistentDataPath, "save.json");
    private string BackupPath => Path + ".bak";
    private string TempPath => Path + ".tmp";

    private void Awake()
    {
        // Only the first instance keeps the slot. BuildLookup runs here so that the database can
        // resolve item ids before any Load.
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        if (itemDatabase != null)
            itemDatabase.BuildLookup();
        else
            Debug.LogError($"SaveManager: itemDatabase is not assigned on {name}; saves cannot restore items.");
    }

    // Checks whether a save file or its backup exists.
    public bool HasSave()
    {
        // Counting the backup lets Load reach its backup fallback after the main file is lost.
        return File.Exists(Path) || File.Exists(BackupPath);
    }

    // Writes the current character state to disk. Skipped while combat is active.
    public void Save()
    {
        if (CombatManager.Instance != null && CombatManager.Instance.isCombatActive)
            return;

        // If any one manager is missing, nothing is written, so a partial save is never produced.
        if (CharacterManager.Instance == null || CharacterManager.Instance.Stats == null ||
            InventoryManager.Instance == null || DeckManager.Instance == null ||
            EncounterManager.Instance == null || CharacterFaceController.Instance == null)
        {
            Debug.LogWarning("SaveManager: Save skipped — a required manager instance is null.");
            return;
        }
        

        SaveData data = new SaveData { hasSave = true };

        var stats = CharacterManager.Instance.Stats;
        data.maxHP = stats.maxHP;
        data.currentHP = stats.currentHP;
        data.maxMagic = stats.maxMagic;
        data.currentMagic = stats.currentMagic;
        data.money = stats.money;
        data.level = stats.level;
        data.currentXP = stats.currentXP;
        data.xpToNextLevel = stats.xpToNextLevel;
        data.currentHunger = stats.currentHunger;
        data.maxHunger = stats.maxHunger;
        data.faceIndex = CharacterFaceController.Instance.GetFaceIndex();
        data.attack = CharacterManager.Instance.BaseAttack;
        data.defense = CharacterManager.Instance.BaseDefense;
        // When nothing is equipped, the stored id is null.
        data.equippedWeaponId = CharacterManager.Instance.EquippedWeapon?.id;
        data.equippedArmorId = CharacterManager.Instance.EquippedArmor?.id;

        // Only ids are stored, and null entries are skipped. Duplicate items produce duplicate
        // ids.
        foreach (ItemData item in InventoryManager.Instance.GetConsumables())
            if (item != null) data.consumables.Add(item.id);
        foreach (ItemData item in InventoryManager.Instance.GetWeapons())
            if (item != null) data.weapons.Add(item.id);
        foreach (ItemData item in InventoryManager.Instance.GetArmor())
            if (item != null) data.armor.Add(item.id);
        foreach (ItemData item in DeckManager.Instance.GetDeck())
            if (item != null) data.deck.Add(item.id);
        foreach (ItemData item in DeckManager.Instance.GetAbilityInventory())
            if (item != null) data.abilityInventory.Add(item.id);

        data.encounterMode = (int)EncounterManager.Instance.Mode;
        data.lastSavedUtcTicks = DateTime.UtcNow.Ticks;

        try
        {
            // The existing save stays untouched until the new one is fully written. The backup is
            // deleted first because File.Move throws when the destination exists. If a step fails,
            // the temp file may remain until DeleteSave removes it.
            File.WriteAllText(TempPath, JsonUtility.ToJson(data, true));
            if (File.Exists(Path))
            {
                File.Delete(BackupPath);
                File.Move(Path, BackupPath);
            }
            File.Move(TempPath, Path);
        }
        catch (Exception e)
        {
            Debug.LogError($"SaveManager: failed to write save file at {Path} — {e.Message}");
        }
    }

    // Reads the save file (falling back to the backup) and restores all character state.
    public void Load()
    {
        // Both the new-character path and the restore path need CharacterManager. The other
        // managers are optional and only produce warnings.
        if (CharacterManager.Instance == null)
        {
            Debug.LogError("SaveManager: CharacterManager.Instance is null in Load; aborting.");
            return;
        }
        if (!HasSave())
        {
            CharacterManager.Instance.GenerateNewCharacter();
            return;
        }

        // A file that is missing, unparseable or has hasSave false gives null, so each of these
        // cases falls through to the backup.
        SaveData data = TryReadSave(Path);
        if (data == null)
        {
            data = TryReadSave(BackupPath);
            if (data != null)
                Debug.LogWarning("SaveManager: main save unreadable; recovered from backup.");
        }
        if (data == null)
        {
            CharacterManager.Instance.GenerateNewCharacter();
            return;
        }

        CharacterManager.Instance.LoadFromSave(data, itemDatabase);
        if (InventoryManager.Instance != null)
            InventoryManager.Instance.LoadFromSave(data, itemDatabase);
        else
            Debug.LogWarning("SaveManager: InventoryManager.Instance is null in Load; inventory not restored.");
        if (DeckManager.Instance != null)
            DeckManager.Instance.LoadFromSave(data, itemDatabase);
        else
            Debug.LogWarning("SaveManager: DeckManager.Instance is null in Load; deck not restored.");
        if (EncounterManager.Instance != null)
            EncounterManager.Instance.SetMode((GameMode)data.encounterMode);
        else
            Debug.LogWarning("SaveManager: EncounterManager.Instance is null in Load; mode not restored.");
        if (CharacterFaceController.Instance != null)
            CharacterFaceController.Instance.SetFaceIndex(data.faceIndex);
        else
            Debug.LogWarning("SaveManager: CharacterFaceController.Instance is null in Load; face not restored.");

        // A tick value of 0 skips hunger. If the save was made two hours ago, 7200 seconds are
        // passed.
        if (data.lastSavedUtcTicks > 0)
        {
            var offline = DateTime.UtcNow - new DateTime(data.lastSavedUtcTicks, DateTimeKind.Utc);
            CharacterManager.Instance.GrantSuspendedHunger(offline.TotalSeconds);
        }
    }

    private SaveData TryReadSave(string path)
    {
        if (!File.Exists(path))
            return null;
        try
        {
            SaveData d = JsonUtility.FromJson<SaveData>(File.ReadAllText(path));
            // JSON without a true hasSave field is treated as unreadable.
            return (d != null && d.hasSave) ? d : null;
        }
        catch (Exception e)
        {
            Debug.LogError($"SaveManager: failed to read/parse save file at {path} — {e.Message}");
            return null;
        }
    }

    // Deletes the main save file, its backup, and any leftover .tmp.
    public void DeleteSave()
    {
        try
        {
            // An exception from one delete skips the deletes after it.
            File.Delete(Path);
            File.Delete(BackupPath);
            File.Delete(TempPath);
        }
        catch (Exception e)
        {
            Debug.LogError($"SaveManager: failed to delete save file at {Path} — {e.Message}");
        }
    }

    private void OnApplicationPause(bool paused)
    {
        // Saves only when the app is pausing, not when it resumes. Save itself skips during
        // combat.
        if (paused) Save();
    }

    private void OnApplicationQuit()
    {
        Save();
    }
}
