using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row in the Inventory page's item list.
/// Click to select. Selection visual is up to the prefab (highlight child
/// disabled by default; manager enables it when this entry is selected).
/// </summary>
public class InventoryItemEntry : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private Image iconImage;
    [SerializeField] private TMP_Text equippedMarker;
    [SerializeField] private GameObject selectionHighlight;

    /// <summary>
    /// Kept so the click can hand the same wrapper back to the manager, which compares by reference
    /// when picking the entry to highlight.
    /// </summary>
    private InventoryPageManager.InventoryItem _item;
    private InventoryPageManager _manager;

    public void Setup(InventoryPageManager manager, InventoryPageManager.InventoryItem item)
    {
        _manager = manager;
        _item = item;

        // The manager is still stored with a null item, but no listener is added, so the row
        // cannot be clicked.
        if (_item == null)
        {
            Debug.LogWarning($"InventoryItemEntry: Setup called with null item on {name}.");
            return;
        }

        if (nameText     != null) nameText.text = _item.DisplayName;
        if (iconImage    != null) iconImage.sprite = _item.Icon;
        RefreshEquippedMarker();

        if (button != null)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClicked);
        }
    }

    public void SetSelected(bool selected)
    {
        if (selectionHighlight != null)
            selectionHighlight.SetActive(selected);
    }

    /// <summary>
    /// The equipped state is read live from CharacterManager, so the manager calls this after
    /// selection changes to keep markers current.
    /// </summary>
    public void RefreshEquippedMarker()
    {
        if (equippedMarker != null)
            equippedMarker.gameObject.SetActive(_item != null && _item.IsEquipped);
    }

    private void OnClicked()
    {
        _manager?.SelectItem(_item, this);
    }
}
