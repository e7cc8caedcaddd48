/*
 * Fills two name-and-icon slots whenever GameEvents.OnItemMerged fires while this component is
 * enabled: one slot for the item that went into the merge and one for the item it produced. It
 * also wires the close button to TabManager.CloseMergePopup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Subscribes to GameEvents.OnItemMerged and shows a popup with the details of the merge.
/// </summary>
public class MergePopupManager : MonoBehaviour
{
    [SerializeField] private TMP_Text oldItemNameText;
    [SerializeField] private Image oldItemIcon;
    [SerializeField] private TMP_Text newItemNameText;
    [SerializeField] private Image newItemIcon;
    [SerializeField] private Button closeButton;

    private void OnEnable()
    {
        // The subscription happens before the closeButton check, so merge details still update
        // when the button is unassigned. OnDisable removes the handler again.
        GameEvents.OnItemMerged += ShowMerge;

        if (closeButton == null)
        {
            Debug.LogWarning("MergePopupManager: closeButton is not assigned.", this);
            return;
        }

        // Clearing first stops repeated enable cycles from stacking duplicate close handlers on
        // the button.
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(() =>
        {
            if (TabManager.Instance != null)
            {
                TabManager.Instance.CloseMergePopup();
            }
        });
    }

    private void OnDisable()
    {
        GameEvents.OnItemMerged -= ShowMerge;
    }

    /// <summary>
    /// Each side is filled independently. A null item or an unassigned widget leaves that slot
    /// showing whatever it held before.
    /// </summary>
    private void ShowMerge(ItemData oldItem, ItemData newItem)
    {
        if (oldItem != null)
        {
            if (oldItemNameText != null)
            {
                oldItemNameText.text = oldItem.itemName;
            }

            if (oldItemIcon != null)
            {
                oldItemIcon.sprite = oldItem.icon;
            }
        }

        if (newItem != null)
        {
            if (newItemNameText != null)
            {
                newItemNameText.text = newItem.itemName;
            }

            if (newItemIcon != null)
            {
                newItemIcon.sprite = newItem.icon;
            }
        }
    }
}
