/*
 * Shows the current enemy's portrait and stats and builds a list of selectable entries for the
 * combat menu. The list holds the dealt hand followed by the healing consumables. Enemy updates
 * arrive through GameEvents subscribed in Awake, and OnEnable also pulls the enemy and its HP from
 * CombatManager. While combat is active, each enable deals a fresh hand, rebuilds the list and
 * clears the selection. Selecting an entry forwards its item to CombatManager.SetSelectedItem, and
 * the attack button calls ConfirmAttack.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class CombatMenuManager : MonoBehaviour
{
    [Header("Enemy Display")]
    [SerializeField] private Image enemyPortrait;
    [SerializeField] private TMP_Text enemyNameText;
    [SerializeField] private TMP_Text enemyHPText;
    [SerializeField] private TMP_Text enemyAttackText;
    [SerializeField] private TMP_Text enemyDefenseText;

    [Header("Ability List")]
    [SerializeField] private Transform contentParent;
    [SerializeField] private CombatAbilityEntry abilityEntryPrefab;

    [Header("Buttons")]
    [SerializeField] private Button attackButton;

    /// <summary>
    /// Rows created by BuildList; _selectedEntry is one of them or null.
    /// </summary>
    private readonly List<CombatAbilityEntry> _entries = new List<CombatAbilityEntry>();
    private CombatAbilityEntry _selectedEntry;

    private EnemyData _currentEnemy;
    private int _currentEnemyHP;

    private void Awake()
    {
        if (attackButton != null)
        {
            // Clearing first keeps exactly one OnAttackPressed listener on the button.
            attackButton.onClick.RemoveAllListeners();
            attackButton.onClick.AddListener(OnAttackPressed);
        }
        else
        {
            Debug.LogError($"[CombatMenuManager] {name}: attackButton is not assigned.");
        }

        // Subscribed in Awake and removed in OnDestroy rather than per enable, so HP and enemy
        // changes are tracked even while the menu is hidden.
        GameEvents.OnCombatStarted += HandleCombatStarted;
        GameEvents.OnEnemyDamaged  += HandleEnemyDamaged;
    }
    
    private void OnEnable()
    {
        if (CombatManager.Instance == null)
            return;

        _currentEnemy   = CombatManager.Instance._currentEnemy;
        _currentEnemyHP = CombatManager.Instance._enemyCurrentHP;
        UpdateEnemyDisplay();
        
        if (CombatManager.Instance.isCombatActive)
        {
            if (DeckManager.Instance == null)
            {
                Debug.LogWarning($"[CombatMenuManager] {name}: DeckManager.Instance is null, cannot deal hand.");
                return;
            }

            // DealHand is called on every enable during active combat, so reopening the menu
            // replaces the hand shown.
            List<ItemData> hand = DeckManager.Instance.DealHand();
            BuildList(hand);
            ClearSelection();
        }
    }

    private void OnDestroy()
    {
        GameEvents.OnCombatStarted -= HandleCombatStarted;
        GameEvents.OnEnemyDamaged  -= HandleEnemyDamaged;
    }

    private void HandleCombatStarted(EnemyData enemy)
    {
        if (enemy == null)
        {
            Debug.LogWarning($"[CombatMenuManager] {name}: OnCombatStarted fired with null enemy.");
            return;
        }

        _currentEnemy = enemy;
        // HP starts at maxHP; later values come only from OnEnemyDamaged or from CombatManager on
        // enable.
        _currentEnemyHP = enemy.maxHP;
        UpdateEnemyDisplay();
    }

    private void HandleEnemyDamaged(int currentHP)
    {
        _currentEnemyHP = currentHP;
        UpdateEnemyDisplay();
    }

    private void UpdateEnemyDisplay()
    {
        // Nothing is shown until an enemy is known from either CombatManager or OnCombatStarted.
        if (_currentEnemy == null) return;

        if (enemyPortrait != null)    enemyPortrait.sprite      = _currentEnemy.portrait;
        if (enemyNameText != null)    enemyNameText.text        = _currentEnemy.enemyName;
        if (enemyHPText != null)      enemyHPText.text          = $"{_currentEnemyHP}";
        if (enemyAttackText != null)  enemyAttackText.text      = $"{_currentEnemy.attack}";
        if (enemyDefenseText != null) enemyDefenseText.text     = $"{_currentEnemy.defense}";
    }

    private void BuildList(List<ItemData> hand)
    {
        // Old rows are destroyed before the assignment check, so a missing prefab or parent leaves
        // the list empty.
        ClearEntries();

        if (abilityEntryPrefab == null || contentParent == null)
        {
            Debug.LogError($"[CombatMenuManager] {name}: abilityEntryPrefab or contentParent is not assigned.");
            return;
        }

        // A null hand is treated as empty so the consumables are still listed.
        if (hand == null)
            hand = new List<ItemData>();

        // The player's dealt hand.
        foreach (ItemData item in hand)
        {
            if (item == null) continue;
            CombatAbilityEntry entry = Instantiate(abilityEntryPrefab, contentParent);
            entry.Setup(this, item);
            _entries.Add(entry);
        }

        // Appended after the dealt hand, so they read visually as a separate
        // group at the bottom.
        if (InventoryManager.Instance != null)
        {
            List<ItemData> consumables = InventoryManager.Instance.GetConsumables();
            foreach (ItemData consumable in consumables)
            {
                if (consumable == null) continue;
                // Only the healing consumables are offered here, since ApplyConsumable restores.
                if (consumable.consumeUse != ItemData.ConsumeUse.Heal) continue;
                
                CombatAbilityEntry entry = Instantiate(abilityEntryPrefab, contentParent);
                entry.Setup(this, consumable);
                _entries.Add(entry);
            }
        }
    }

    /// <summary>Toggles the selection of an item.</summary>
    public void SelectItem(ItemData item, CombatAbilityEntry entry)
    {
        // An ability costing more than the current magic is ignored and the selection stays
        // unchanged; for example, manaCost 5 with currentMagic 3 does nothing. Clicking the
        // already selected entry clears the selection.
        if (item == null) return;
        
        if (item.IsAbility && CharacterManager.Instance != null && CharacterManager.Instance.Stats != null)
        {
            if (CharacterManager.Instance.Stats.currentMagic < item.manaCost)
                return;
        }
        
        if (_selectedEntry == entry)
        {
            ClearSelection();
            return;
        }

        _selectedEntry = entry;
        if (CombatManager.Instance != null)
            CombatManager.Instance.SetSelectedItem(item);

        UpdateEntryHighlights();
    }

    public void ClearSelection()
    {
        // Also sends null to CombatManager so its selected item matches the cleared highlight.
        _selectedEntry = null;
        if (CombatManager.Instance != null)
            CombatManager.Instance.SetSelectedItem(null);

        UpdateEntryHighlights();
    }

    private void UpdateEntryHighlights()
    {
        // Exactly the selected row is highlighted, or none when _selectedEntry is null.
        foreach (CombatAbilityEntry entry in _entries)
        {
            if (entry != null)
                entry.SetSelected(entry == _selectedEntry);
        }
    }

    private void OnAttackPressed()
    {
        if (CombatManager.Instance == null)
        {
            Debug.LogWarning($"[CombatMenuManager] {name}: CombatManager.Instance is null, cannot confirm attack.");
            return;
        }

        // Confirms whatever item CombatManager last received through SetSelectedItem.
        CombatManager.Instance.ConfirmAttack();
    }

    private void ClearEntries()
    {
        foreach (CombatAbilityEntry entry in _entries)
        {
            if (entry != null)
                Destroy(entry.gameObject);
        }

        // Destroy removes the objects at the end of the frame, but the list is emptied at once so
        // new rows are tracked separately.
        _entries.Clear();
    }
}
