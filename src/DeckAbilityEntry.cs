/*
 * One ability row on the deck page. Setup fills in the name, mana cost and icon and wires the
 * button. A click then reports the ability and whether the row came from the deck to
 * DeckPageManager.SelectAbility. Highlighting is driven externally through SetSelected.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DeckAbilityEntry : MonoBehaviour
{
    [SerializeField] private Button     button;
    [SerializeField] private TMP_Text   nameText;
    [SerializeField] private TMP_Text   costText;
    [SerializeField] private Image      iconImage;
    [SerializeField] private GameObject selectionHighlight;

    public ItemData Ability { get; private set; }
    private DeckPageManager _manager;
    private bool _fromDeck;

    public void Setup(DeckPageManager manager, ItemData ability, bool isInDeck)
    {
        // Stored before the null check, so a null ability still leaves the row holding its manager
        // and its deck flag.
        _manager  = manager;
        Ability   = ability;
        _fromDeck = isInDeck;
        
        if (ability == null)
        {
            Debug.LogWarning($"DeckAbilityEntry: Setup called with null ability on {name}.");
            // Returns before the button is wired, so a row set up with a null ability ignores
            // clicks unless it was wired by an earlier Setup.
            return;
        }
        
        if (nameText != null) nameText.text = ability.itemName;
        if (costText != null) costText.text = ability.manaCost.ToString();
        // A null icon keeps whatever sprite the prefab had.
        if (iconImage != null && ability.icon != null) iconImage.sprite = ability.icon;

        if (button != null)
        {
            // Clearing first lets the row be set up again without stacking click handlers.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClicked);
        }
        else
        {
            Debug.LogWarning($"DeckAbilityEntry: button not assigned on {name}.");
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
        // Does nothing if Setup was never called, since _manager is still null.
        _manager?.SelectAbility(Ability, _fromDeck);
    }
}
