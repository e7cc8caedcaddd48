/*
 * Builds the shop list from ShopManager's stock and tracks one selected item. The description,
 * purchase button and money label are kept in step with that selection and with player stats.
 * Enabling the page subscribes to GameEvents.OnStatsChanged, rebuilds the rows and clears the
 * selection. Rows call SelectItem when clicked. A purchase delivers the item, spends money and
 * removes it from stock, then rebuilds the list and clears the selection, so nothing stays
 * selected afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the Shop tab UI: item list, purchase button, money display, and buy logic.
/// </summary>
public class ShopPageManager : MonoBehaviour
{
    [Header("List References")]
    [SerializeField] private Transform contentParent;
    [SerializeField] private ShopItemEntry itemEntryPrefab;
    [SerializeField] private ItemDatabase itemDatabase;

    [Header("Selection UI")]
    [SerializeField] private TMP_Text descriptionText;
    [SerializeField] private Button purchaseButton;

    [Header("Money Display")]
    [SerializeField] private TMP_Text moneyText;
    [SerializeField] private Color affordableColor = Color.black;
    [SerializeField] private Color unaffordableColor = Color.red;

    /// <summary>
    /// _selectedItem and _selectedEntry are set together in SelectItem and cleared together in
    /// ClearSelection.
    /// </summary>
    private ShopItem _selectedItem;
    private ShopItemEntry _selectedEntry;
    /// <summary>
    /// Holds the rows instantiated by RefreshList; ClearEntries destroys them and empties the list.
    /// </summary>
    private readonly List<ShopItemEntry> _entries = new List<ShopItemEntry>();

    /// <summary>
    /// Lightweight view model combining ItemData with UI helpers.
    /// </summary>
    public class ShopItem
    {
        /// <summary>
        /// Every property reads straight through Data on each access, so it assumes Data is
        /// non-null. RefreshList filters out null stock before wrapping.
        /// </summary>
        public ItemData Data { get; }

        public ShopItem(ItemData data)
        {
            Data = data;
        }

        public string DisplayName => Data.itemName;
        public string Description => Data.description;
        public Sprite Icon => Data.icon;
        public int Price => Data.price;
        /// <summary>
        /// This is false when CharacterManager or its Stats is missing. Equality counts as
        /// affordable: a price of 50 with 50 money can be bought.
        /// </summary>
        public bool IsAffordable => CharacterManager.Instance != null
                                     && CharacterManager.Instance.Stats != null
                                     && Data.price <= CharacterManager.Instance.Stats.money;
    }

    private void Awake()
    {
        if (purchaseButton != null)
        {
            purchaseButton.onClick.RemoveAllListeners();
            purchaseButton.onClick.AddListener(PurchaseSelected);
        }
    }

    private void OnEnable()
    {
        GameEvents.OnStatsChanged += HandleStatsChanged;
        RefreshList();
        ClearSelection();
        UpdateMoneyDisplay(null);
    }

    private void OnDisable()
    {
        GameEvents.OnStatsChanged -= HandleStatsChanged;
    }

    /// <summary>
    /// The stats argument is unused. Both calls reread CharacterManager, so earning enough money
    /// turns the purchase button on without reselecting the item.
    /// </summary>
    private void HandleStatsChanged(CharacterStats stats)
    {
        UpdateMoneyDisplay(_selectedItem);
        UpdateSelectionUI();
    }

    public void RefreshList()
    {
        // Old rows are destroyed even when ShopManager is missing, so the list empties rather than
        // showing stale stock.
        ClearEntries();

        if (ShopManager.Instance == null)
        {
            return;
        }

        if (itemEntryPrefab == null || contentParent == null)
        {
            Debug.LogWarning($"ShopPageManager: itemEntryPrefab or contentParent not assigned on {name}. Skipping list refresh.");
            return;
        }

        // Null stock entries are skipped, and each refresh creates fresh ShopItem wrappers.
        foreach (var shopItem in ShopManager.Instance.GetStock()
            .Where(x => x != null)
            .Select(x => new ShopItem(x)))
        {
            var entry = Instantiate(itemEntryPrefab, contentParent);
            entry.Setup(this, shopItem);
            _entries.Add(entry);
        }
    }

    public void SelectItem(ShopItem item, ShopItemEntry entry)
    {
        _selectedItem = item;
        _selectedEntry = entry;
        UpdateSelectionUI();
        UpdateEntrySelection();
        UpdateMoneyDisplay(item);
    }

    private void UpdateEntrySelection()
    {
        foreach (var entry in _entries)
        {
            entry.SetSelected(entry == _selectedEntry);
        }
    }

    private void UpdateSelectionUI()
    {
        if (_selectedItem == null)
        {
            if (descriptionText != null)
            {
                descriptionText.text = string.Empty;
            }

            if (purchaseButton != null)
            {
                purchaseButton.interactable = false;
            }

            return;
        }

        if (descriptionText != null)
        {
            descriptionText.text = _selectedItem.Description ?? string.Empty;
        }

        if (purchaseButton != null)
        {
            purchaseButton.interactable = _selectedItem.IsAffordable;
        }
    }

    private void UpdateMoneyDisplay(ShopItem selected)
    {
        // If any reference is missing, the label keeps its previous text and colour.
        if (moneyText == null || CharacterManager.Instance == null || CharacterManager.Instance.Stats == null)
        {
            return;
        }

        moneyText.text = CharacterManager.Instance.Stats.money.ToString();
        // The label turns to unaffordableColor only when a selection exists that cannot be
        // afforded. No selection uses affordableColor.
        moneyText.color = (selected != null && !selected.IsAffordable) ? unaffordableColor : affordableColor;
    }

    public void ClearSelection()
    {
        _selectedItem = null;
        _selectedEntry = null;
        UpdateSelectionUI();
        UpdateMoneyDisplay(null);
        foreach (var entry in _entries)
        {
            entry.SetSelected(false);
        }
    }

    private void PurchaseSelected()
    {
        // Affordability is rechecked at click time instead of relying on the button's interactable
        // state.
        if (_selectedItem == null || !_selectedItem.IsAffordable)
        {
            return;
        }

        var item = _selectedItem.Data;
        if (item == null)
        {
            return;
        }

        // Abilities go to DeckManager's ability inventory and other items to InventoryManager. If
        // that manager is missing, the delivery step is skipped without error.
        if (item.IsAbility)
        {
            DeckManager.Instance?.AddToAbilityInventory(item);
        }
        else
        {
            InventoryManager.Instance?.AddItem(item);
        }

        // No null check is needed here, because IsAffordable being true above means
        // CharacterManager.Instance exists.
        CharacterManager.Instance.SpendMoney(item.price);
        ShopManager.Instance?.RemoveFromStock(item);
        AudioManager.Instance?.PlayPurchase();
        // Rebuilding after RemoveFromStock drops the bought item from the list. ClearSelection
        // must follow because the rebuild destroyed the row that _selectedEntry pointed to.
        RefreshList();
        ClearSelection();
    }

    private void ClearEntries()
    {
        foreach (var entry in _entries)
        {
            // Rows already destroyed elsewhere compare equal to null under Unity's object equality
            // and are skipped.
            if (entry != null)
                Destroy(entry.gameObject);
        }
        _entries.Clear();
    }
}
