/*
 * Binds one shop item to a row's name, icon and price widgets. Clicks are reported back to the
 * ShopPageManager that created the row, and that manager then drives the highlight through
 * SetSelected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Single row in the shop item list.
/// </summary>
public class ShopItemEntry : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private Image iconImage;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private GameObject selectionHighlight;

    private ShopPageManager.ShopItem _item;
    private ShopPageManager _manager;

    public void Setup(ShopPageManager manager, ShopPageManager.ShopItem item)
    {
        // Manager and item are stored before the null check. With a null item, the widgets and the
        // click listener are left as they were.
        _manager = manager;
        _item = item;

        if (_item == null)
        {
            Debug.LogWarning($"ShopItemEntry: Setup called with null item on {name}.");
            return;
        }

        if (nameText != null)
        {
            nameText.text = _item.DisplayName;
        }

        if (iconImage != null)
        {
            iconImage.sprite = _item.Icon;
        }

        if (priceText != null)
        {
            priceText.text = _item.Price.ToString();
        }

        if (button != null)
        {
            // Clearing first means a row that is set up twice still calls SelectItem once per
            // click.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClicked);
        }
    }

    public void SetSelected(bool selected)
    {
        if (selectionHighlight != null)
        {
            selectionHighlight.SetActive(selected);
        }
    }

    private void OnClicked()
    {
        // The row passes itself so the manager can highlight this row and unhighlight the others.
        _manager?.SelectItem(_item, this);
    }
}
