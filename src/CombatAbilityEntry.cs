/*
 * Shows one item as a row in the combat menu. Setup stores the manager and item, fills in the
 * name, icon and cost, and wires the button so that a click passes the item and this row back to
 * the manager's SelectItem. SetSelected shows or hides the highlight, and Setup always clears it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CombatAbilityEntry : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text costText;
    [SerializeField] private Image iconImage;
    [SerializeField] private GameObject selectionHighlight;

    private ItemData _item;
    private CombatMenuManager _manager;

    public void Setup(CombatMenuManager manager, ItemData item)
    {
        _manager = manager;
        _item = item;

        // Both references are already stored at this point, so a button wired by an earlier Setup
        // would still pass this null item to the manager. The text and icon keep their previous
        // values.
        if (item == null) {
            Debug.LogWarning($"[CombatAbilityEntry] {name}: Setup called with null item.");
            SetSelected(false);
            return;
        }

        if (nameText != null) nameText.text = item.itemName;
        // The sprite is replaced only when the item has an icon; otherwise the previous sprite
        // stays.
        if (iconImage != null && item.icon != null) iconImage.sprite = item.icon;

        if (costText != null)
        {
            if (item.IsAbility)
            {
                costText.text = item.manaCost.ToString();
                // Affordability is checked once, here, and is not updated when magic changes
                // later. With a cost of 5, magic 3 shows red and magic 5 shows black, because the
                // test is >=. Missing stats also show red.
                bool canAfford = CharacterManager.Instance != null 
                                && CharacterManager.Instance.Stats != null
                                && CharacterManager.Instance.Stats.currentMagic >= item.manaCost;
                costText.color = canAfford ? Color.black : Color.red;
            }
            else
            {
                costText.text = string.Empty;
            }
        }

        // Remove existing listeners first so they never accumulate across Setup calls.
        if (button != null) {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClicked);
        } else {
            Debug.LogError($"[CombatAbilityEntry] {name}: button is not assigned.");
        }

        SetSelected(false);
    }

    public void SetSelected(bool selected)
    {
        if (selectionHighlight != null)
            selectionHighlight.SetActive(selected);
    }

    private void OnClicked()
    {
        // If Setup has not run, _manager is null and a click does nothing.
        _manager?.SelectItem(_item, this);
    }
}
