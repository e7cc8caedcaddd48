/*
 * Fills the loot popup whenever GameEvents.OnLootAwarded fires. It shows the enemy's XP reward and
 * the coins passed in. It may also pick one random drop and add it to DeckManager's ability
 * inventory or to InventoryManager. Closing ends the encounter, switches to tab 0 and resolves any
 * pending merge.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays loot awarded after combat and closes to HomePage when dismissed.
/// </summary>
public class LootPopupManager : MonoBehaviour
{
    [SerializeField] private TMP_Text xpText;
    [SerializeField] private TMP_Text coinsText;
    [SerializeField] private TMP_Text itemDropText;
    [SerializeField] private Image itemDropIcon;
    [SerializeField] private Button closeButton;

    private void Awake()
    {
        // The subscription is made in Awake and removed in OnDestroy, so it stays active while the
        // popup is disabled.
        GameEvents.OnLootAwarded += HandleLootAwarded;

        if (closeButton != null)
        {
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(OnClose);
        }
        else
        {
            Debug.LogWarning("LootPopupManager: closeButton is not assigned.", this);
        }
    }

    private void OnDestroy()
    {
        GameEvents.OnLootAwarded -= HandleLootAwarded;
    }

    private void HandleLootAwarded(EnemyData enemy, int coins)
    {
        if (enemy == null)
        {
            Debug.LogWarning("LootPopupManager: OnLootAwarded fired with a null enemy.");
            return;
        }

        if (xpText != null) xpText.text = $"{enemy.xpReward}";

        if (coinsText != null) coinsText.text = $"{coins}";

        string dropLabel = "No item drop";
        // Random.value is in [0, 1] inclusive. A dropChance of 0.25 grants a drop when the roll is
        // at most 0.25, and 1 always drops. The integer Random.Range excludes its maximum, so any
        // index is valid.
        if (enemy.possibleDrops != null && enemy.possibleDrops.Count > 0 && Random.value <= enemy.dropChance)
        {
            ItemData drop = enemy.possibleDrops[Random.Range(0, enemy.possibleDrops.Count)];
            if (drop != null)
            {
                dropLabel = drop.itemName + "!";
                // The drop is granted here as well as shown, so each event fired grants at most
                // one item.
                if (drop.IsAbility)
                    DeckManager.Instance?.AddToAbilityInventory(drop);
                else
                    InventoryManager.Instance?.AddItem(drop);

                if (itemDropIcon != null)
                    itemDropIcon.sprite = drop.icon;
            }
        }

        if (itemDropText != null) itemDropText.text = dropLabel;
    }

    private void OnClose()
    {
        // The encounter is ended before switching tabs. ResolvePendingMerge runs only after tab 0
        // is set.
        if (EncounterManager.Instance != null)
            EncounterManager.Instance.EndEncounter();

        if (TabManager.Instance != null)
        {
            TabManager.Instance.SetTab(0);
            TabManager.Instance.ResolvePendingMerge();
        }
    }
}
