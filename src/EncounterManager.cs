using System.Collections;
using UnityEngine;

/// <summary>
/// Singleton that starts encounters from a timer in Normal mode, or on request in the other modes.
/// It keeps isInEncounter set until EndEncounter clears it.
/// </summary>
public class EncounterManager : MonoBehaviour
{
    [Header("Encounter Timing (minutes)")]
    [SerializeField] private float minEncounterTime = 5f;
    [SerializeField] private float maxEncounterTime = 15f;

    [Header("Encounter Rates")]
    [SerializeField, Range(0f, 1f)] private float combatEncounterRate = 0.9f;
    [SerializeField, Range(0f, 1f)] private float bossChance = 0.05f;

    [Header("References")]
    [SerializeField] private TabManager tabManager;

    [Header("Encounter Tiers")]
    [SerializeField] private EncounterTier[] tiers;

    [Header("Control Board")]
    [SerializeField] private bool isInEncounter = false;

    [Header("Mode")]
    [SerializeField] private GameMode mode;

    /// <summary>
    /// Tab indices passed to TabManager.SetTab. They must match the tab order TabManager uses.
    /// </summary>
    private const int TAB_MONSTER  = 4;
    private const int TAB_MERCHANT = 5;

    private Coroutine _encounterCoroutine;

    public static EncounterManager Instance { get; private set; }
    public bool IsInEncounter => isInEncounter;
    public GameMode Mode => mode;

    public void SetMode(GameMode newMode)
    {
        mode = newMode;

        // Normal and Full Manual modes should always start recovery at max hunger
        if (newMode == GameMode.Normal || newMode == GameMode.FullManual)
        {
            if (CharacterManager.Instance != null)
                CharacterManager.Instance.RestoreHunger(CharacterManager.Instance.Stats.maxHunger);
        }

        // Restarts the loop on every mode change. The loop exits immediately outside Normal, so
        // this also stops the timer in the manual modes.
        StartEncounterLoop();
    }

    [System.Serializable]
    public class EncounterTier
    {
        public int minLevel;
        public int maxLevel;
        public EnemyData[] enemyPool;
        public EnemyData[] bossPool; // rolls this bossChance% of the time instead of enemyPool
    }

    void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
    }

    void Start()
    {
        StartEncounterLoop();
    }

    private void OnDisable()
    {
        StopEncounterLoop();
    }

    private void StartEncounterLoop()
    {
        StopEncounterLoop();
        _encounterCoroutine = StartCoroutine(EncounterLoop());
    }

    private void StopEncounterLoop()
    {
        if (_encounterCoroutine != null)
        {
            StopCoroutine(_encounterCoroutine);
            _encounterCoroutine = null;
        }
    }

    // Uses unscaled time so the timer drains while the battle popup is open
    // (the player's idle time — menu scrolling, merchant prompts, etc. — still
    // counts toward the next encounter instead of being paused).
    //
    // After the wait elapses, the loop blocks until isInEncounter goes false —
    // so a just-triggered encounter's battle can't overlap with a new encounter
    // firing the instant the timer's next interval is up.
    private IEnumerator EncounterLoop()
    {
        while (mode == GameMode.Normal)
        {
            // The timing fields are in minutes. For example, 5 to 15 gives a wait of 300 to 900
            // seconds.
            float waitTime = Random.Range(minEncounterTime * 60, maxEncounterTime * 60);
            double deadline = Time.realtimeSinceStartupAsDouble + waitTime;
            while (Time.realtimeSinceStartupAsDouble < deadline)
                yield return null;

            yield return new WaitUntil(() => !isInEncounter);

            // Mode is checked again because it may have changed during the wait.
            if (mode == GameMode.Normal)
                TriggerEncounter();
        }
    }

    // Direct hook for a manual "Find Encounter" button. In Normal mode the
    // loop drives encounters, so nothing needs to happen here.
    public void ManualTriggerEncounter()
    {
        if (mode == GameMode.Normal) return;

        // Work and ManualHunger are both hunger-gated per attempt; FullManual
        // skips this entirely.
        if (mode == GameMode.Work || mode == GameMode.ManualHunger)
        {
            if (CharacterManager.Instance == null)
            {
                Debug.LogWarning("EncounterManager: CharacterManager.Instance is null; cannot spend hunger.");
                return;
            }
            // An attempt with zero hunger, or during an encounter, does nothing and costs nothing.
            if (isInEncounter || CharacterManager.Instance.Stats.currentHunger <= 0) return;
            CharacterManager.Instance.ConsumeHunger(1);
        }

        if (!isInEncounter) TriggerEncounter();
    }

    public void TriggerEncounter()
    {
        isInEncounter = true;

        // With a rate of 0.9, a roll at or below 0.9 means combat, which is about 90%. A rate of 1
        // always gives combat.
        if (Random.value <= combatEncounterRate)
            TriggerCombatEncounter();
        else
            TriggerMerchantEncounter();
    }

    public void TriggerBossEncounter(EnemyData boss)
    {
        if (boss == null)
        {
            Debug.LogWarning("EncounterManager: TriggerBossEncounter called with a null boss.");
            return;
        }
        // Unlike TriggerEncounter, this refuses to start while another encounter is open.
        if (isInEncounter) return;

        isInEncounter = true;
        GameEvents.OnEnemyEncountered?.Invoke(boss);
        if (tabManager != null)
            tabManager.SetTab(TAB_MONSTER);
        else
            Debug.LogWarning("EncounterManager: tabManager is not assigned.", this);
    }

    public void EndEncounter()
    {
        isInEncounter = false;

        // Battle is over — let the device sleep normally again
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        // Ensure combat is flagged inactive so no inputs leak between battles
        if (CombatManager.Instance != null)
            CombatManager.Instance.isCombatActive = false;

        if (SaveManager.Instance != null)
            SaveManager.Instance.Save();
    }

    public void SetIsEncounter(bool value)
    {
        isInEncounter = value;
    }

    private void TriggerCombatEncounter()
    {
        int level = CharacterManager.Instance != null ? CharacterManager.Instance.Stats.level : 1;
        EncounterTier tier = GetTierForLevel(level);
        // Every early exit clears isInEncounter. Otherwise the loop's WaitUntil would block
        // forever.
        if (tier == null) { Debug.LogWarning("EncounterManager: no tier matched and no fallback."); isInEncounter = false; return; }

        // bossChance% of the time this rolls a boss from the tier's bossPool instead of
        // the regular enemyPool — guarding against a null/empty bossPool so a tier
        // that never authored one just always rolls an ordinary enemy.
        EnemyData[] pool = tier.bossPool != null && tier.bossPool.Length > 0 && Random.value < bossChance
            ? tier.bossPool
            : tier.enemyPool;
        if (pool == null || pool.Length == 0) { Debug.LogWarning("EncounterManager: chosen pool is empty."); isInEncounter = false; return; }

        EnemyData enemy = pool[Random.Range(0, pool.Length)];
        if (enemy == null) { Debug.LogWarning("EncounterManager: picked a null enemy from the pool."); isInEncounter = false; return; }

        GameEvents.OnEnemyEncountered?.Invoke(enemy);
        if (tabManager != null) tabManager.SetTab(TAB_MONSTER);
        else Debug.LogWarning("EncounterManager: tabManager is not assigned.", this);
    }

    // Falls back to the nearest tier (by distance to its range) if the
    // player's level doesn't fall cleanly inside any authored range.
    private EncounterTier GetTierForLevel(int level)
    {
        if (tiers == null || tiers.Length == 0) return null;

        foreach (EncounterTier t in tiers)
            if (level >= t.minLevel && level <= t.maxLevel) return t;

        // Starts from tiers[0], so among tiers at equal distance the earliest listed one wins.
        EncounterTier best = tiers[0];
        int bestDist = int.MaxValue;
        foreach (EncounterTier t in tiers)
        {
            // For example, level 12 against a tier of 5 to 10 gives a distance of 2, and against a
            // tier of 15 to 20 gives 3.
            int dist = level < t.minLevel ? t.minLevel - level : level - t.maxLevel;
            if (dist < bestDist) { bestDist = dist; best = t; }
        }
        return best;
    }

    private void TriggerMerchantEncounter()
    {
        GameEvents.OnShopEncountered?.Invoke();
        if (tabManager != null) tabManager.SetTab(TAB_MERCHANT);
        else Debug.LogWarning("EncounterManager: tabManager is not assigned.", this);
    }

    public void DebugTriggerEncounter() => TriggerEncounter();
}
