/*
 * Starts a session in Start: when SaveManager and CharacterManager exist, it loads a save if there
 * is one or else generates a new character, then marks the character ready and sets the mode
 * slider.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }

    /// <summary>
    /// Assigned unconditionally, so a later GameManager's Awake replaces the reference.
    /// </summary>
    void Awake() { Instance = this; }

    void Start()
    {
        if (SaveManager.Instance == null || CharacterManager.Instance == null)
        {
            Debug.LogError("GameManager: SaveManager or CharacterManager instance is null in Start; cannot initialize game.");
            return;
        }

        if (SaveManager.Instance.HasSave())
        {
            SaveManager.Instance.Load();
        }
        else
        {
            CharacterManager.Instance.GenerateNewCharacter();
        }

        CharacterManager.Instance.MarkReadyAndBroadcast();

        if (SettingsManager.Instance != null)
        {
            SettingsManager.Instance.SetModeSlider();
        }
        else
        {
            Debug.LogWarning("GameManager: SettingsManager.Instance is null in Start; mode slider not initialized.");
        }
    }
}
