/*
 * Shows the death message and wires the new-character button each time the popup is enabled. The
 * button regenerates the character, resets the deck and the inventory, ends the encounter and
 * switches to tab 0, in that order. A missing manager only skips its own step with a warning, and
 * the remaining steps still run.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DeathPopupManager : MonoBehaviour
{
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private Button newCharacterButton;

    private void OnEnable()
    {
        if (messageText != null) messageText.text = "You have fallen...";
        
        if (newCharacterButton != null)
        {
            // Clearing first stops repeated enables from stacking duplicate OnNewCharacter
            // listeners.
            newCharacterButton.onClick.RemoveAllListeners();
            newCharacterButton.onClick.AddListener(OnNewCharacter);
        }
        else
        {
            Debug.LogError($"[DeathPopupManager] {name}: newCharacterButton is not assigned.");
        }
    }

    private void OnNewCharacter()
    {
        if (CharacterManager.Instance != null)
            CharacterManager.Instance.GenerateNewCharacter();
        else
            Debug.LogWarning($"[DeathPopupManager] {name}: CharacterManager.Instance is null.");

        if (DeckManager.Instance != null)
            DeckManager.Instance.ResetForNewCharacter();
        else
            Debug.LogWarning($"[DeathPopupManager] {name}: DeckManager.Instance is null.");

        if (InventoryManager.Instance != null)
            InventoryManager.Instance.ResetForNewCharacter();
        else
            Debug.LogWarning($"[DeathPopupManager] {name}: InventoryManager.Instance is null.");

        if (EncounterManager.Instance != null)
            EncounterManager.Instance.EndEncounter();
        else
            Debug.LogWarning($"[DeathPopupManager] {name}: EncounterManager.Instance is null.");

        // Tab index 0 is the tab shown after starting over.
        if (TabManager.Instance != null)
            TabManager.Instance.SetTab(0);
        else
            Debug.LogWarning($"[DeathPopupManager] {name}: TabManager.Instance is null.");
    }
}
