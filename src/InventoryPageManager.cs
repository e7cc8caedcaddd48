/*
 * Builds the Inventory page list from InventoryManager's consumables, weapons and armor. Each
 * ItemData is wrapped in an InventoryItem and gets one spawned InventoryItemEntry, sorted by
 * display name. Selecting an item fills the description and shows the Consume and Equip buttons
 * according to the item's kind. Those actions go through CharacterManager and InventoryManager,
 * then rebuild the list and clear the selection. Because entries are recreated on each rebuild, no
 * selection survives an action.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the Inventory page: builds the item list, handles selection,
/// and routes Consume / Equip / Unequip actions through InventoryManager
/// and CharacterManager.
/// </summary>
public class InventoryPageManager : MonoBehaviour
{
    [Header("List References")]
    [SerializeField] private Transform contentParent;
    [SerializeField] private InventoryItemEntry itemEntryPrefab;

    [Header("Selection UI")]
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private Button consumeButton;
    [SerializeField] private Button equipButton;

    /// <summary>
    /// Entries are compared by reference with _selectedEntry for highlighting, while _selectedItem
    /// drives the description and the buttons.
    /// </summary>
    private readonly List<InventoryItemEntry> _entries = new List<InventoryItemEntry>();
    private InventoryItem _selectedItem;
    private InventoryItemEntry _selectedEntry;

    /// <summary>
    /// Inventory item wrapper exposing combined flags for I/C state.
    /// </summary>
    public class InventoryItem
    {
        /// <summary>
        /// The wrapper copies nothing; every flag and text reads through to Data on each access.
        /// IsEquipped is computed live by reference equality with CharacterManager's slots, so two
        /// wrappers of the same ItemData both report equipped.
        /// </summary>
        public ItemData Data { get; }
        public InventoryItem(ItemData data) { Data = data; }

        /// <summary>
        /// The properties dereference Data without a check. Wrappers built in BuildItemList come
        /// only from non-null items.
        /// </summary>
        public bool IsConsumable => Data.IsConsumable;
        public bool IsWeapon => Data.IsWeapon;
        public bool IsArmor => Data.IsArmor;

        public string DisplayName => Data.itemName;
        public string Description => Data.description;
        public Sprite Icon => Data.icon;
        public bool IsEquipped
        {
            get
            {
                // The weapon slot is checked before the armor slot; either match marks the item
                // equipped.
                if (Data.IsWeapon && CharacterManager.Instance != null && CharacterManager.Instance.EquippedWeapon == Data)
                    return true;
                if (Data.IsArmor && CharacterManager.Instance != null && CharacterManager.Instance.EquippedArmor == Data)
                    return true;
                return false;
            }
        }
    }

    private void Awake()
    {
        if (consumeButton != null)
        {
            // The equip button does both equip and unequip, since EquipSelected toggles based on
            // the current slot.
            consumeButton.onClick.RemoveAllListeners();
            consumeButton.onClick.AddListener(ConsumeSelected);
        }
        if (equipButton != null)
        {
            equipButton.onClick.RemoveAllListeners();
            equipButton.onClick.AddListener(EquipSelected);
        }
    }

    private void OnEnable()
    {
        RefreshList();
        ClearSelection();
    }

    // ---------------------------------------------------------------- List build

    public void RefreshList()
    {
        // Old entries are cleared before the prefab check, so missing references leave an empty
        // list rather than stale rows.
        ClearEntries();

        if (itemEntryPrefab == null || contentParent == null)
        {
            Debug.LogWarning($"InventoryPageManager: itemEntryPrefab or contentParent not assigned on {name}. Skipping list refresh.");
            return;
        }

        var items = BuildItemList();
        foreach (var item in items)
        {
            var entry = Instantiate(itemEntryPrefab, contentParent);
            entry.Setup(this, item);
            _entries.Add(entry);
        }
    }

    private List<InventoryItem> BuildItemList()
    {
        var list = new List<InventoryItem>();

        // Without an InventoryManager the list is empty and no rows are spawned.
        if (InventoryManager.Instance == null)
            return list;

        list.AddRange(InventoryManager.Instance.GetConsumables().Where(x => x != null).Select(x => new InventoryItem(x)));
        list.AddRange(InventoryManager.Instance.GetWeapons().Where(x => x != null).Select(x => new InventoryItem(x)));
        list.AddRange(InventoryManager.Instance.GetArmor().Where(x => x != null).Select(x => new InventoryItem(x)));

        // OrderBy is stable, so items with equal names keep the consumables, weapons, armor order
        // of the AddRange calls. The default string comparer sorts a null name first.
        return list.OrderBy(x => x.DisplayName).ToList();
    }

    // ---------------------------------------------------------------- Selection

    public void SelectItem(InventoryItem item, InventoryItemEntry entry)
    {
        // A public entry point that takes both the item and the row, so highlighting can target
        // the exact row that was clicked.
        _selectedItem = item;
        _selectedEntry = entry;
        UpdateSelectionUI();
        UpdateEntrySelection();
    }

    private void UpdateEntrySelection()
    {
        foreach (var e in _entries)
        {
            e.SetSelected(e == _selectedEntry);
            // Equipped markers are re-read on each selection, since IsEquipped reflects
            // CharacterManager's current slots.
            e.RefreshEquippedMarker();
        }
    }

    private void UpdateSelectionUI()
    {
        if (_selectedItem == null)
        {
            if (descriptionText != null)
                descriptionText.text = string.Empty;
            SetButtonsActive(false, false);
            return;
        }

        if (descriptionText != null)
            descriptionText.text = _selectedItem.Description ?? string.Empty;

        // Consume needs a consumable with a consumeUse other than None, and Equip needs a weapon
        // or armor. An item with both kinds shows both buttons.
        bool showConsume = _selectedItem.IsConsumable && _selectedItem.Data.consumeUse != ItemData.ConsumeUse.None;
        bool showEquip = _selectedItem.IsWeapon || _selectedItem.IsArmor;

        SetButtonsActive(showConsume, showEquip);
    }

    private void SetButtonsActive(bool consumeVisible, bool equipVisible)
    {
        if (consumeButton != null)
            consumeButton.gameObject.SetActive(consumeVisible);
        if (equipButton != null)
            equipButton.gameObject.SetActive(equipVisible);
    }

    public void ClearSelection()
    {
        _selectedItem = null;
        _selectedEntry = null;
        UpdateSelectionUI();
        // Clearing resets only the highlights; equipped markers are left as they are.
        foreach (var e in _entries)
            e.SetSelected(false);
    }

    // ---------------------------------------------------------------- Actions

    private void ConsumeSelected()
    {
        if (_selectedItem == null || !_selectedItem.IsConsumable) return;
        var data = _selectedItem.Data;
        if (data == null) return;

        // Boss-summon path: only usable outside an encounter.
        if (data.consumeUse == ItemData.ConsumeUse.SummonBoss)
        {
            // Summoning works only when an EncounterManager exists and no encounter is running.
            // The item is removed before the boss encounter is triggered.
            if (EncounterManager.Instance == null || EncounterManager.Instance.IsInEncounter) return;
            if (data.bossToSummon == null) return;
            InventoryManager.Instance?.RemoveItem(data);
            EncounterManager.Instance.TriggerBossEncounter(data.bossToSummon);
            RefreshList();
            ClearSelection();
            return;
        }

        if (data.consumeUse == ItemData.ConsumeUse.None) return;

        // Each restore is applied only when positive. For example, hpRestore 20 with manaRestore 0
        // heals 20 and leaves magic alone. The item is still removed even if every amount is zero.
        if (data.hpRestore > 0)      CharacterManager.Instance?.ApplyHeal(data.hpRestore);
        if (data.manaRestore > 0)    CharacterManager.Instance?.RestoreMagic(data.manaRestore);
        if (data.hungerRestore > 0)  CharacterManager.Instance?.RestoreHunger(data.hungerRestore);

        InventoryManager.Instance?.RemoveItem(data);
        RefreshList();
        ClearSelection();
    }

    private void EquipSelected()
    {
        if (_selectedItem == null) return;
        var data = _selectedItem.Data;
        if (data == null || CharacterManager.Instance == null) return;

        // Weapon is checked before armor. Clicking an equipped item unequips it; otherwise the
        // item is equipped into its slot.
        if (data.IsWeapon)
        {
            if (CharacterManager.Instance.EquippedWeapon == data)
                CharacterManager.Instance.UnequipWeapon();
            else
                CharacterManager.Instance.EquipWeapon(data);
        }
        else if (data.IsArmor)
        {
            if (CharacterManager.Instance.EquippedArmor == data)
                CharacterManager.Instance.UnequipArmor();
            else
                CharacterManager.Instance.EquipArmor(data);
        }

        // The list is rebuilt so every row's equipped marker reflects the new slots.
        RefreshList();
        ClearSelection();
    }

    // ---------------------------------------------------------------- Entry cleanup

    private void ClearEntries()
    {
        // Rows already destroyed elsewhere are skipped by Unity's null check, and the list is
        // emptied at once.
        foreach (var e in _entries)
            if (e != null) Destroy(e.gameObject);
        _entries.Clear();
    }
}
