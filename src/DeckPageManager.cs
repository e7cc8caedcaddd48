/*
 * Shows two scrollable lists of abilities from DeckManager, the current deck and the ability
 * inventory, and moves one selected ability between them. The manager keeps a single selection,
 * made of an ability plus the side it came from. Each selection change re-evaluates the two
 * buttons and the entry highlights. The move and remove actions call DeckManager, then rebuild
 * both lists from scratch and clear the selection, so entries are never updated in place. Enabling
 * the component also rebuilds and clears.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the dual-list Deck Management page. Left column shows current deck,
/// right column shows available inventory. Spawns deck entries into either the deck scroll
/// or inventory scroll based on context.
/// </summary>
public class DeckPageManager : MonoBehaviour
{
    [Header("Deck Scroll View")]
    [SerializeField] private Transform deckContentParent;
    /// <summary>
    /// One prefab serves both scroll views. Each refresh instantiates copies under either
    /// deckContentParent or inventoryContentParent.
    /// </summary>
    [SerializeField] private DeckAbilityEntry abilityEntryPrefab;

    [Header("Inventory Scroll View")]
    [SerializeField] private Transform inventoryContentParent;

    [Header("UI References")]
    [SerializeField] private TMP_Text deckCountText;
    [SerializeField] private Button moveToDeckButton;
    [SerializeField] private Button removeFromDeckButton;

    /// <summary>
    /// These lists track only the entries this manager spawned. ClearEntries destroys them and
    /// UpdateEntryHighlights iterates them; the hierarchy under the content parents is never
    /// scanned.
    /// </summary>
    private readonly List<DeckAbilityEntry> _deckEntries = new List<DeckAbilityEntry>();
    private readonly List<DeckAbilityEntry> _inventoryEntries = new List<DeckAbilityEntry>();
    private ItemData _selectedAbility;
    /// <summary>
    /// The side flag matters because the same ItemData can appear in both lists. Highlighting
    /// compares both the ability and the side, so selecting an inventory copy does not light up a
    /// deck copy.
    /// </summary>
    private bool _selectedIsFromDeck;

    private void Awake()
    {
        SetupButton(moveToDeckButton, MoveToDeck, "moveToDeckButton");
        SetupButton(removeFromDeckButton, RemoveFromDeck, "removeFromDeckButton");
    }

    /// <summary>
    /// Lists are rebuilt before the selection is cleared, so the highlight pass runs over the
    /// freshly spawned entries rather than the ones queued for destruction.
    /// </summary>
    private void OnEnable()    { RefreshBothLists(); ClearSelection(); }
    private void OnBecameInvisible() { RefreshBothLists(); ClearSelection(); }

    /// <summary>
    /// Only listeners added at runtime are removed before this action is attached, so the action is
    /// not registered twice. A button is clicked only through a raycast-receiving graphic, so a
    /// missing targetGraphic is filled from an Image on the button or its children.
    /// </summary>
    private void SetupButton(Button button, UnityEngine.Events.UnityAction action, string name)
    {
        if (button == null)
        {
            Debug.LogWarning("DeckPageManager: " + name + " not assigned.");
            return;
        }
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(action);
        if (button.targetGraphic == null)
        {
            var img = button.GetComponent<Image>();
            if (img == null) img = button.GetComponentInChildren<Image>();
            if (img != null) button.targetGraphic = img;
        }
        if (button.targetGraphic != null) button.targetGraphic.raycastTarget = true;
    }

    /// <summary>
    /// Both fields are set before the updates because UpdateButtonStates and UpdateEntryHighlights
    /// read them.
    /// </summary>
    public void SelectAbility(ItemData ability, bool fromDeck)
    {
        _selectedAbility = ability;
        _selectedIsFromDeck = fromDeck;
        UpdateButtonStates();
        UpdateEntryHighlights();
    }

    /// <summary>
    /// _selectedIsFromDeck keeps its old value. With the ability null, both button conditions come
    /// out false and both buttons are hidden.
    /// </summary>
    public void ClearSelection()
    {
        _selectedAbility = null;
        UpdateButtonStates();
        UpdateEntryHighlights();
    }

    private void UpdateEntryHighlights()
    {
        foreach (var entry in _deckEntries)
            entry.SetSelected(entry.Ability == _selectedAbility && _selectedIsFromDeck);
        foreach (var entry in _inventoryEntries)
            entry.SetSelected(entry.Ability == _selectedAbility && !_selectedIsFromDeck);
    }

    private void UpdateButtonStates()
    {
        // Moving also requires DeckManager.CanAddCardToDeck. For example, if an inventory ability
        // is selected but cannot be added, the move button is active (shown) but not interactable.
        bool canMoveToDeck  = _selectedAbility != null && !_selectedIsFromDeck
                              && DeckManager.Instance != null && DeckManager.Instance.CanAddCardToDeck(_selectedAbility);
        bool canRemoveFromDeck = _selectedAbility != null && _selectedIsFromDeck;

        if (moveToDeckButton != null)
        {
            moveToDeckButton.gameObject.SetActive(canMoveToDeck || (_selectedAbility != null && !_selectedIsFromDeck));
            moveToDeckButton.interactable = canMoveToDeck;
        }

        if (removeFromDeckButton != null)
        {
            // With canRemoveFromDeck already covering the second clause, the remove button is
            // shown and enabled together, whenever a deck ability is selected.
            removeFromDeckButton.gameObject.SetActive(canRemoveFromDeck || (_selectedAbility != null && _selectedIsFromDeck));
            removeFromDeckButton.interactable = canRemoveFromDeck;
        }
    }

    private void MoveToDeck()
    {
        // These guards repeat the button conditions, so a stray invocation with no selection or
        // the wrong side does nothing.
        if (_selectedAbility == null || _selectedIsFromDeck) return;
        if (DeckManager.Instance == null) return;
        DeckManager.Instance.AddCardToDeck(_selectedAbility);
        // DeckManager's lists changed, so both views are rebuilt. ClearSelection then runs against
        // the new entries.
        RefreshBothLists();
        ClearSelection();
    }

    private void RemoveFromDeck()
    {
        if (_selectedAbility == null || !_selectedIsFromDeck) return;
        if (DeckManager.Instance == null) return;
        DeckManager.Instance.RemoveCardFromDeck(_selectedAbility);
        RefreshBothLists();
        ClearSelection();
    }

    /// <summary>
    /// Each step checks its own references, so one list skipping its refresh does not stop the
    /// other or the count update.
    /// </summary>
    public void RefreshBothLists()
    {
        RefreshDeckList();
        RefreshInventoryList();
        UpdateDeckCount();
    }

    // ---------------------------------------------------------------- Deck list

    private void RefreshDeckList()
    {
        // The guards return before ClearEntries, so a missing reference leaves the previously
        // spawned entries on screen.
        if (DeckManager.Instance == null) { Debug.LogWarning("DeckPageManager: DeckManager.Instance is null. Skipping deck list refresh."); return; }
        if (abilityEntryPrefab == null) { Debug.LogWarning("DeckPageManager: abilityEntryPrefab not assigned. Skipping deck list refresh."); return; }
        if (deckContentParent == null) { Debug.LogWarning("DeckPageManager: deckContentParent not assigned. Skipping deck list refresh."); return; }

        ClearEntries(_deckEntries, deckContentParent);

        var deck = DeckManager.Instance.GetDeck();
        foreach (var ability in deck)
        {
            // Null deck slots get no entry, while UpdateDeckCount uses GetDeck().Count. For
            // example, 5 slots with one null give 4 entries but show "5".
            if (ability == null) continue;
            var entry = Instantiate(abilityEntryPrefab, deckContentParent);
            // isInDeck tells the entry which side it belongs to for selection.
            entry.Setup(this, ability, isInDeck: true);
            _deckEntries.Add(entry);
        }
    }

    // ---------------------------------------------------------------- Inventory list

    private void RefreshInventoryList()
    {
        if (DeckManager.Instance == null) { Debug.LogWarning("DeckPageManager: DeckManager.Instance is null. Skipping inventory list refresh."); return; }
        if (abilityEntryPrefab == null) { Debug.LogWarning("DeckPageManager: abilityEntryPrefab not assigned. Skipping inventory list refresh."); return; }
        if (inventoryContentParent == null) { Debug.LogWarning("DeckPageManager: inventoryContentParent not assigned. Skipping inventory list refresh."); return; }

        ClearEntries(_inventoryEntries, inventoryContentParent);

        // The inventory list follows the same clear-then-spawn pattern, skipping null abilities.
        var inventory = DeckManager.Instance.GetAbilityInventory();
        foreach (var ability in inventory)
        {
            if (ability == null) continue;
            var entry = Instantiate(abilityEntryPrefab, inventoryContentParent);
            entry.Setup(this, ability, isInDeck: false);
            _inventoryEntries.Add(entry);
        }
    }

    // ---------------------------------------------------------------- Deck count

    private void UpdateDeckCount()
    {
        if (deckCountText != null)
        {
            // The count text falls back to "0" when no DeckManager exists.
            if (DeckManager.Instance != null)
                deckCountText.text = $"{DeckManager.Instance.GetDeck().Count}";
            else
                deckCountText.text = "0";
        }
    }

    // ---------------------------------------------------------------- Entry cleanup

    private void ClearEntries(List<DeckAbilityEntry> entries, Transform parent)
    {
        // Entries already destroyed elsewhere compare equal to null through Unity's overloaded ==,
        // so they are skipped. The list is cleared at once even though Destroy completes at the
        // end of the frame.
        foreach (var entry in entries)
            if (entry != null) Destroy(entry.gameObject);
        entries.Clear();
    }
}
