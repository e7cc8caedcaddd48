using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Single primitive for both SFX and music so every call site can play a clip
/// through one code path, with Music / SFX volumes routed through named mixer
/// parameters that are read back from the player's settings at startup.
///
/// It needs an enabled GameObject to subscribe to GameEvents.
///
/// Every sfx* field below is optional: the event hookups silently no-op
/// whenever the matching clip is unassigned.
/// </summary>
public class AudioManager : MonoBehaviour
{
    [Header("Mixer")]
    [SerializeField] private AudioMixer mixer; // exposes "MusicVolume" and "SfxVolume" as dB params

    [Header("Sources")]
    [SerializeField] private AudioSource sfxSource;   // one-shots
    [SerializeField] private AudioSource musicSource; // plays the active playlist track

    [Header("Music Playlist")]
    [SerializeField] private List<AudioClip> playlist = new List<AudioClip>();
    private int _trackIndex;

    [Header("SFX Clips")]
    [SerializeField] private AudioClip sfxAttackHit;
    [SerializeField] private AudioClip sfxAttackMiss;
    [SerializeField] private AudioClip sfxMerge;
    [SerializeField] private AudioClip sfxLoot;
    [SerializeField] private AudioClip sfxPurchase;
    [SerializeField] private AudioClip sfxClick;
    [SerializeField] private AudioClip sfxCancel;
    [SerializeField] private AudioClip sfxDeath;
    [SerializeField] private AudioClip sfxLevelUp;
    [SerializeField] private AudioClip sfxMove;

    public static AudioManager Instance { get; private set; }

    void Awake()
    {
        // Any later instance destroys itself, so Instance stays on the first.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void OnEnable()
    {
        GameEvents.OnShowResult       += HandleShowResult;
        GameEvents.OnItemMerged       += HandleItemMerged;
        GameEvents.OnLootAwarded      += HandleLootAwarded;
        GameEvents.OnPlayerDied       += HandlePlayerDied;
        GameEvents.OnTabChanged       += HandleTabChanged;
        GameEvents.OnFoodConsumed     += HandleFoodConsumed;
    }

    void OnDisable()
    {
        GameEvents.OnShowResult   -= HandleShowResult;
        GameEvents.OnItemMerged   -= HandleItemMerged;
        GameEvents.OnLootAwarded  -= HandleLootAwarded;
        GameEvents.OnPlayerDied   -= HandlePlayerDied;
        GameEvents.OnTabChanged   -= HandleTabChanged;
        GameEvents.OnFoodConsumed -= HandleFoodConsumed;
    }

    // Event handlers. Each delegate signature must match its GameEvents declaration exactly (Action<ItemData,ItemData>, Action<EnemyData,int>, Action).
    void HandleItemMerged(ItemData a, ItemData b) => Play(sfxMerge);
    void HandleLootAwarded(EnemyData enemy, int coins) => Play(sfxLoot);
    void HandlePlayerDied() => Play(sfxDeath);
    void HandleTabChanged(int tabIndex) => PlayClick();
    void HandleFoodConsumed() => Play(sfxLevelUp);

    void Start()
    {
        // Volumes are applied before the first track starts, so it plays at the saved level.
        ApplyVolumes();
        PlayNextTrack();
    }

    // --- SFX --------------------------------------------------------

    void HandleShowResult(bool hit) => Play(hit ? sfxAttackHit : sfxAttackMiss);

    /// <summary>Public for one-off calls not already wired to a GameEvents invoker (e.g. a button's onClick). No-op when the clip is unassigned or the source is missing, consistent with the null-clip contract above.</summary>
    public void Play(AudioClip clip)
    {
        if (clip != null && sfxSource != null)
            sfxSource.PlayOneShot(clip);
    }

    public void PlayClick() => Play(sfxClick);
    public void PlayCancel() => Play(sfxCancel);
    public void PlayPurchase() => Play(sfxPurchase);

    // --- Music ------------------------------------------------------

    void Update()
    {
        // The clip check keeps this from starting music before Start has assigned a track. After
        // that, a finished track stops playing and the next one begins.
        if (musicSource != null && !musicSource.isPlaying && playlist.Count > 0 && musicSource.clip != null)
            PlayNextTrack();
    }

    void PlayNextTrack()
    {
        if (musicSource == null || playlist == null || playlist.Count == 0) return;
        // Resets to the first track if the playlist shrank since the last call.
        if (_trackIndex < 0 || _trackIndex >= playlist.Count) _trackIndex = 0;
        musicSource.clip = playlist[_trackIndex];
        // Looping is off so that the end of a track is seen by Update and advances the playlist.
        musicSource.loop = false;
        musicSource.Play();
        // Wraps after the last track: with 3 tracks the order is 0, 1, 2, 0, and so on.
        _trackIndex = (_trackIndex + 1) % playlist.Count;
    }

    // --- Volume -----------------------------------------------------

    public void ApplyVolumes()
    {
        // With no saved preference both volumes default to 1, which is 0 dB.
        SetMixer("MusicVolume", PlayerPrefs.GetFloat("MusicVolume", 1f));
        SetMixer("SfxVolume",   PlayerPrefs.GetFloat("SfxVolume",   1f));
    }

    public void SetMusicVolume(float v) => SetMixer("MusicVolume", v);
    public void SetSfxVolume(float v)   => SetMixer("SfxVolume", v);

    void SetMixer(string param, float linear)
    {
        if (mixer == null) return;
        // Converts linear volume to decibels: 1 gives 0 dB and 0.5 about -6 dB. The clamp turns 0
        // into 0.0001, which gives -80 dB, because Log10(0) is negative infinity.
        float db = Mathf.Log10(Mathf.Clamp(linear, 0.0001f, 1f)) * 20f;
        mixer.SetFloat(param, db);
    }
}
