/*
 * Runs the settings panel. It stores music, sound-effect volume, window alpha, encounter mode and
 * two checkbox flags in PlayerPrefs, and applies them to AudioManager, the UniWindowController
 * window and EncounterManager. Slider listeners are added in OnEnable and removed in OnDisable.
 * Start restores saved values with SetValueWithoutNotify so that loading them does not trigger the
 * handlers and save them again. The final boss button follows the player's level through the
 * stats-changed event. The remaining public methods are button targets: start a new character,
 * open the readme tab, and trigger a debug encounter.
 */
using Kirurobo;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem.UI;

public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// The stored value is the integer of a GameMode. SetModeSlider and OnModeChanged both use this
    /// key.
    /// </summary>
    const string modeKey = "Setting_Mode"; // Stores the selected game mode index.
    [Header("Sliders")]
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;
    [SerializeField] private Slider xraySlider; // Slider to control the window alpha.
    [SerializeField] private Slider modeSlider;
    [SerializeField] private Button finalBossButton;
    [SerializeField] private UniWindowController uniWindowController; // Reference to the UniWindowController component on the main window.
    [Header("Checkboxes")]
    [SerializeField] private Image checkboxAImage;
    [SerializeField] private Image checkboxBImage;
    [SerializeField] private Image checkboxCImage;
    [SerializeField] private Sprite checkedSprite;
    [SerializeField] private Sprite uncheckedSprite;
    const string checkboxAKey = "Setting_CheckboxA"; //Always on top - On/Off
    const string checkboxBKey = "Setting_CheckboxB"; //On/Off

    [Header("Buttons")]
    [SerializeField] private int readmeTabIndex; // Index of the tab that displays the readme/info page.

    /// <summary>
    /// These true defaults match the default of 1 that Start reads from PlayerPrefs.
    /// </summary>
    private bool _checkboxA = true;
    private bool _checkboxB = true;

    //Singleton
    public static SettingsManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
    }

    private void OnEnable()
    {
        // OnEnable also calls TurnOnBossButton directly below, so the button matches the current
        // level when the panel opens, not only after the next stats change.
        GameEvents.OnStatsChanged += TurnOnBossButton;

        if (musicSlider != null)
            musicSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
        if (sfxSlider != null)
            sfxSlider.onValueChanged.AddListener(OnSfxVolumeChanged);
        if (xraySlider != null)
            xraySlider.onValueChanged.AddListener(OnXrayChanged);
        if (modeSlider != null)
            modeSlider.onValueChanged.AddListener(OnModeChanged);
        if (CharacterManager.Instance != null)
            TurnOnBossButton(CharacterManager.Instance.Stats);
    }

    private void OnDisable()
    {
        GameEvents.OnStatsChanged -= TurnOnBossButton;

        if (musicSlider != null)
            musicSlider.onValueChanged.RemoveListener(OnMusicVolumeChanged);
        if (sfxSlider != null)
            sfxSlider.onValueChanged.RemoveListener(OnSfxVolumeChanged);
        if (xraySlider != null)
            xraySlider.onValueChanged.RemoveListener(OnXrayChanged);
        if (modeSlider != null)
            modeSlider.onValueChanged.RemoveListener(OnModeChanged);
    }

    //Start

    private void Start()
    {
        // Sliders
        if (musicSlider != null)
            musicSlider.SetValueWithoutNotify(PlayerPrefs.GetFloat("MusicVolume", 1f));

        // Music and sound-effect values are only shown on their sliders here. AudioManager
        // receives a volume only when a slider changes.
        if (sfxSlider != null)
            sfxSlider.SetValueWithoutNotify(PlayerPrefs.GetFloat("SfxVolume", 1f));

        if (xraySlider != null)
        {
            float savedAlpha = PlayerPrefs.GetFloat("XrayAlpha", 1f);
            xraySlider.SetValueWithoutNotify(savedAlpha);
            ApplyXrayAlpha(savedAlpha);
        }

        //Checkboxes

        _checkboxA = PlayerPrefs.GetInt(checkboxAKey, 1) == 1;
        // The stored choice is applied to the window, as the x-ray alpha is above.
        if (uniWindowController != null)
            uniWindowController.isTopmost = _checkboxA;
        // Flag B is only stored and shown; no other code in this class reads it.
        _checkboxB = PlayerPrefs.GetInt(checkboxBKey, 1) == 1;

        UpdateCheckboxImage(checkboxAImage, _checkboxA);
        UpdateCheckboxImage(checkboxBImage, _checkboxB);
    }

        //NewCharacter Buttons

    public void NewCharacter() // no parameters, target the GM with a button. 
    {
        // PlayerPrefs settings are kept. Only the save files go, so a later Load finds no file and
        // generates a new character. The active scene is then reloaded.
        if (SaveManager.Instance != null)
            SaveManager.Instance.DeleteSave();
        else
            Debug.LogWarning("SettingsManager: SaveManager.Instance is null in NewCharacter; save file not deleted.");
        PlayerPrefs.Save();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

        //Slider Functions

    // Syncs the mode slider's displayed value with the saved mode without firing its
    // onValueChanged, and applies that mode to the EncounterManager.
    public void SetModeSlider()
    {
        if (modeSlider != null)
        {
            // With no stored mode, mode 0 is used. Start does not call this method, so the mode is
            // applied only when this method is invoked.
            int savedMode = PlayerPrefs.GetInt(modeKey, 0);
            modeSlider.SetValueWithoutNotify(savedMode);
            if (EncounterManager.Instance != null)
                EncounterManager.Instance.SetMode((GameMode)savedMode);
            else
                Debug.LogWarning("SettingsManager: EncounterManager.Instance is null in SetModeSlider.");
        }
    }

    public void TurnOnBossButton(CharacterStats stats)
    {
        if (stats == null) return;
        if (finalBossButton == null)
        {
            Debug.LogWarning($"SettingsManager: finalBossButton is not assigned on {name}.");
            return;
        }
        // The button is checked again on every stats change, so it can be disabled again. For
        // example, level 9 gives disabled and level 10 gives enabled.
        if (stats.level >= 10)
            finalBossButton.interactable = true;
        else
            finalBossButton.interactable = false;
    }

    public void OnMusicVolumeChanged(float value)
    {
        // Each slider change writes PlayerPrefs to disk at once, so dragging a slider writes many
        // times.
        PlayerPrefs.SetFloat("MusicVolume", value);
        PlayerPrefs.Save();
        if (AudioManager.Instance != null)
            AudioManager.Instance.SetMusicVolume(value);
    }

    public void OnSfxVolumeChanged(float value)
    {
        PlayerPrefs.SetFloat("SfxVolume", value);
        PlayerPrefs.Save();
        if (AudioManager.Instance != null)
            AudioManager.Instance.SetSfxVolume(value);
    }

    public void OnXrayChanged(float value)
    {
        // The stored and applied alpha stays within 0 to 1. For example, 1.3 is stored as 1.
        value = Mathf.Clamp01(value);
        PlayerPrefs.SetFloat("XrayAlpha", value);
        PlayerPrefs.Save();
        ApplyXrayAlpha(value);
    }


    private void ApplyXrayAlpha(float value)
    {
        if (uniWindowController == null)
        {
            Debug.LogWarning("SettingsManager: uniWindowController is null in ApplyXrayAlpha");
                return;
        }
        uniWindowController.alphaValue = value;
    }

    public void OnModeChanged(float value)
    {
        // A slider value of 1.6 becomes mode 2. The integer is cast to GameMode without a range
        // check.
        int modeIndex = Mathf.RoundToInt(value);
        PlayerPrefs.SetInt(modeKey, modeIndex);
        PlayerPrefs.Save();
        if (EncounterManager.Instance != null)
            EncounterManager.Instance.SetMode((GameMode)modeIndex);
        else
            Debug.LogWarning("SettingsManager: EncounterManager.Instance is null in OnModeChanged.");
    }

    //Checkboxes

    public void ToggleCheckboxA()
    {
        _checkboxA = !_checkboxA;
        // Storing 1 or 0 matches Start's "== 1" read.
        PlayerPrefs.SetInt(checkboxAKey, _checkboxA ? 1 : 0);
        PlayerPrefs.Save();

        // Apply window change.
        if (uniWindowController != null)
            uniWindowController.isTopmost = _checkboxA;
        
        UpdateCheckboxImage(checkboxAImage, _checkboxA);
    }

    public void ToggleCheckboxB()
    {
        _checkboxB = !_checkboxB;
        PlayerPrefs.SetInt(checkboxBKey, _checkboxB ? 1 : 0);
        PlayerPrefs.Save();
        
        UpdateCheckboxImage(checkboxBImage, _checkboxB);
    }

    private void UpdateCheckboxImage(Image img, bool state)
    {
        if (img == null) return;
        // If either sprite is unassigned, the image is left unchanged.
        if (checkedSprite == null || uncheckedSprite == null) return;
        
        img.sprite = state? checkedSprite : uncheckedSprite;
    }

    //Buttons

    public void OpenReadme()
    {
        // SetTab switches the page and raises OnTabChanged itself.
        TabManager.Instance.SetTab(readmeTabIndex);
    }

    //Debug Buttons

    public void DebugTriggerEncounter()
    {
        // Starts an encounter on demand, outside the normal trigger.
        if (EncounterManager.Instance != null)
            EncounterManager.Instance.TriggerEncounter();
        else
            Debug.LogWarning("SettingsManager: EncounterManager.Instance is null in DebugTriggerEncounter.");
    }





}
