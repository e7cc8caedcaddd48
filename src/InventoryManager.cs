/*
 * Keeps the player's item bag as three lists split by item type, and merges copies into an
 * upgraded item. InitializeStartingInventory, LoadFromSave and ResetForNewCharacter share the
 * _initialized flag, so a save load counts as the starting kit already granted. AddItem files an
 * item into its list; CheckMerge then counts copies across all lists, swaps them for the merge
 * result, re-equips it through CharacterManager, queues a popup on TabManager and repeats on the
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InventoryManager : MonoBehaviour
{


    // ---------------- Singleton ----------------
    public static InventoryManager Instance { get; private set; }
    private void Awake()
    {
        // A second copy destroys its own GameObject and returns, so Instance keeps pointing at the
        // first one registered.
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
    }

    [Header("Starting Inventory")]
    [SerializeField] private List<ItemData> startingItems = new List<ItemData>();
    [SerializeField] private int startingMoney = 10;

    private List<ItemData> _consumables = new List<ItemData>();
    private List<ItemData> _weapons = new List<ItemData>();
    private List<ItemData> _armor = new List<ItemData>();

    private bool _initialized = false;

    /// <summary>
    /// Hands out the starting money and the starting items list. Runs only once;
    /// LoadFromSave marks it as done, since it repopulates the inventory itself.
    /// Money goes through CharacterManager.AddMoney.
    /// </summary>
    public void InitializeStartingInventory()
    {
        if (_initialized) return;
        _initialized = true;

        if (CharacterManager.Instance != null)
            CharacterManager.Instance.AddMoney(startingMoney);
        else
            Debug.LogWarning("InventoryManager: CharacterManager.Instance is null; starting money not granted.");

        // Null entries are skipped, and an item of type Ability matches none of the three checks,
        // so it is not stored.
        foreach (ItemData item in startingItems)
        {
            if (item == null) continue;
            if (item.IsConsumable) _consumables.Add(item);
            else if (item.IsWeapon) _weapons.Add(item);
            else if (item.IsArmor) _armor.Add(item);
        }
    }

    /// <summary>
    /// Rebuilds inventory from a SaveData snapshot, so the live bag exactly matches the saved state.
    /// </summary>
    public void LoadFromSave(SaveData data, ItemDatabase db)
    {
        if (data == null || db == null)
        {
            Debug.LogError("InventoryManager.LoadFromSave: data or db is null; keeping current inventory.");
            return;
        }

        _consumables.Clear();
        _weapons.Clear();
        _armor.Clear();

        _initialized = true; // suppress any later starting-kit grants

        // Ids the database cannot resolve come back null and are dropped, so the rebuilt lists can
        // be shorter than the saved ones.
        foreach (string id in data.consumables)
        {
            ItemData item = db.GetById(id);
            if (item != null) _consumables.Add(item);
        }
        foreach (string id in data.weapons)
        {
            ItemData item = db.GetById(id);
            if (item != null) _weapons.Add(item);
        }
        foreach (string id in data.armor)
        {
            ItemData item = db.GetById(id);
            if (item != null) _armor.Add(item);
        }
    }

    public void AddItem(ItemData item)
    {
        if (item == null) return;

        if (item.IsConsumable) _consumables.Add(item);
        else if (item.IsWeapon) _weapons.Add(item);
        else if (item.IsArmor) _armor.Add(item);

        CheckMerge(item);
    }

    public void CheckMerge(ItemData item)
    {
        if (item == null || item.mergeResult == null) return;
        // Negative counts are skipped too; without this guard a count of zero would pass the
        // threshold below every time.
        if (item.mergeCount <= 0) return; // 0 = never auto-merges
        // Copies are counted across all three lists by reference. Example: with mergeCount 3 and
        // two copies of a weapon held, adding a third gives 3 >= 3, so the merge runs.
        if (GetConsumables().Count(x => x == item) + GetWeapons().Count(x => x == item) + GetArmor().Count(x => x == item) >= item.mergeCount)
        {
            for (int i = 0; i < item.mergeCount; i++)
            {
                // Each pass removes one copy from the first list that holds it, checking
                // consumables, then weapons, then armor; the count above guarantees mergeCount
                // copies exist.
                if (!_consumables.Remove(item))
                    if (!_weapons.Remove(item))
                        _armor.Remove(item);
            }

            if (item.IsConsumable) _consumables.Add(item.mergeResult);
            else if (item.IsWeapon) _weapons.Add(item.mergeResult);
            else if (item.IsArmor) _armor.Add(item.mergeResult);

            CharacterManager character = CharacterManager.Instance;
            if (character != null)
            {
                // The equipped copy has just left the bag, so the merge result is equipped in its
                // place.
                if (item.IsWeapon && character.EquippedWeapon == item)
                    character.EquipWeapon(item.mergeResult);
                else if (item.IsArmor && character.EquippedArmor == item)
                    character.EquipArmor(item.mergeResult);
            }

            TriggerMerge(item);

            // Merges can chain: if the result now reaches its own mergeCount, it merges again, and
            // the recursion stops once a count falls short or mergeResult is null.
            CheckMerge(item.mergeResult);
        }
    }

    private void TriggerMerge(ItemData item)
    {
        if (TabManager.Instance == null)
        {
            Debug.LogWarning("InventoryManager: TabManager.Instance is null; merge popup skipped.");
            return;
        }

        TabManager.Instance.EnqueueMerge(item, item.mergeResult);
    }

    /// <summary>
    /// Wipes the inventory and re-hands out the starting kit.
    /// Called from New Character so the old character's items never leak into the new one.
    /// </summary>
    public void ResetForNewCharacter()
    {
        _consumables.Clear();
        _weapons.Clear();
        _armor.Clear();
        // Must be cleared before the call below, or InitializeStartingInventory returns at its
        // guard and grants nothing.
        _initialized = false;    // allow the starting kit to be granted again

        InitializeStartingInventory();
    }

    public bool RemoveItem(ItemData item)
    {   if (item == null) return false;
        if (item.IsConsumable) return _consumables.Remove(item);
        else if (item.IsWeapon) return _weapons.Remove(item);
        else if (item.IsArmor) return _armor.Remove(item);
        return false;
    }

    /// <summary>
    /// Returns the live list, not a copy, so a caller that changes it changes the inventory.
    /// </summary>
    public List<ItemData> GetConsumables() => _consumables;
    public List<ItemData> GetWeapons() => _weapons;
    public List<ItemData> GetArmor() => _armor;
}
