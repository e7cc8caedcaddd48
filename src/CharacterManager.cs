/*
 * Keeps the player's stats as a singleton. It builds them fresh or from save data and changes them
 * through clamped methods for damage, healing, magic, hunger, XP, money and equipment. After each
 * change it raises GameEvents.OnStatsChanged and, once ready and outside active combat, asks
 * SaveManager to save. Damage, food and experience events route into the same methods. A coroutine
 * restores hunger over time, and time spent suspended is credited on resume. Saving starts only
 * after MarkReadyAndBroadcast, and most methods do nothing until Stats exists.
 */
using System.Collections;
using UnityEngine;

public class CharacterManager : MonoBehaviour
{
    public static CharacterManager Instance { get; private set; }

    public CharacterStats Stats { get; private set; }
    public ItemData EquippedWeapon { get; private set; }
    public ItemData EquippedArmor { get; private set; }

    public int BaseAttack => _baseAttack;
    public int BaseDefense => _baseDefense;

    [Header("Hunger Settings (minutes)")]
    [SerializeField] private float hungerRestoreTime = 1f; // minutes per +1 hunger

    private bool _isReady;  // saving only starts once the UI has been primed
    private bool _appFocused = true;

    private int _baseAttack;
    private int _baseDefense;

    /// <summary>
    /// UTC time of the last pause; on resume, the time since then is passed to
    /// GrantSuspendedHunger.
    /// </summary>
    private System.DateTime _pausedAtUtc;
    /// <summary>
    /// Set only by a pause, so a resume with no recorded pause credits nothing, and each pause is
    /// credited once.
    /// </summary>
    private bool _pauseTimeValid;
    private bool _isPaused;
    /// <summary>
    /// Seconds left over after granting whole hunger points, kept so that short suspensions still
    /// add up.
    /// </summary>
    private double _suspendCarrySeconds;

    private void Awake()
    {
        // A second instance destroys its whole GameObject, so only the first one receives events
        // and runs the hunger loop.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void OnEnable() {
        GameEvents.OnPlayerDamaged += HandleDamage;
        GameEvents.OnFoodConsumed += HandleFoodConsumed;
        GameEvents.OnExpGained += HandleExpGained;
        // The hunger loop restarts on every enable; StopAllCoroutines in OnDisable ends it, so
        // only one loop runs at a time.
        StartCoroutine(HungerLoop());
    }

    private void OnDisable() {
        GameEvents.OnPlayerDamaged -= HandleDamage;
        GameEvents.OnFoodConsumed -= HandleFoodConsumed;
        GameEvents.OnExpGained -= HandleExpGained;
        StopAllCoroutines();
    }

    /// <summary>
    /// HungerLoop reads this flag: in Work mode hunger only refills while the window lacks focus.
    /// </summary>
    void OnApplicationFocus(bool focused) { _appFocused = focused; }

    void OnApplicationPause(bool paused)
    {
        _isPaused = paused;
        if (paused)
        {
            _pausedAtUtc = System.DateTime.UtcNow;
            _pauseTimeValid = true;
            return;
        }

        if (_pauseTimeValid)
        {
            _pauseTimeValid = false;
            GrantSuspendedHunger((System.DateTime.UtcNow - _pausedAtUtc).TotalSeconds);
        }
    }

    /// <summary>
    /// Restores the hunger that would have been regained while the app was
    /// suspended. Leftover time below one restore interval is carried over
    /// to the next call.
    /// </summary>
    public void GrantSuspendedHunger(double elapsedSeconds)
    {
        // Does nothing when there is no character yet, or when the elapsed time is zero or
        // negative.
        if (Stats == null || elapsedSeconds <= 0d) return;

        float intervalSeconds = hungerRestoreTime * 60f;
        if (intervalSeconds <= 0f) return;

        // With no EncounterManager the mode counts as Self, which grants no hunger here.
        GameMode mode = EncounterManager.Instance != null ? EncounterManager.Instance.Mode : GameMode.Self;
        if (mode != GameMode.ManualHunger && mode != GameMode.Work) return;

        double total = elapsedSeconds + _suspendCarrySeconds;
        // Example with hungerRestoreTime 1 (60 s) and no carry: 150 s gives total 150, so 2 points
        // with 30 s carried. A later 45 s gives total 75, so 1 point with 15 s carried.
        int points = (int)(total / intervalSeconds);
        _suspendCarrySeconds = total - points * intervalSeconds;

        if (points > 0)
            RestoreHunger(points);
    }

    private void BroadcastStats()
    {
        GameEvents.OnStatsChanged?.Invoke(Stats);

        // Listeners always hear the change, but a save needs readiness and a SaveManager.
        if (_isReady && SaveManager.Instance != null)
        {
            // No save is made while combat is active, so mid-fight states are not written.
            if (CombatManager.Instance == null || !CombatManager.Instance.isCombatActive)
            {
                SaveManager.Instance.Save();
            }
        }
    }

    /// <summary>
    /// Marks the manager as ready and primes listeners with the current stat
    /// snapshot regardless of whether the stats came from
    /// <see cref="GenerateNewCharacter"/> or <see cref="LoadFromSave"/>.
    /// </summary>
    public void MarkReadyAndBroadcast()
    {
        // Setting the flag before broadcasting means this first broadcast can also trigger a save.
        _isReady = true;
        BroadcastStats();
    }

    public void GenerateNewCharacter()
    {
        // The maxima come from the CharacterStats defaults, so a new character starts with full
        // HP, magic and hunger.
        Stats = new CharacterStats();
        Stats.currentHP     = Stats.maxHP;
        Stats.currentMagic  = Stats.maxMagic;
        Stats.currentHunger = Stats.maxHunger;
        Stats.currentXP     = 0;
        Stats.attack        = 1;
        Stats.defense       = 0;

        // Stores the base values that RecalculateStats adds equipment bonuses to.
        _baseAttack  = Stats.attack;
        _baseDefense = Stats.defense;

        EquippedWeapon = null;
        EquippedArmor  = null;

        if (InventoryManager.Instance != null)
        {
            InventoryManager.Instance.InitializeStartingInventory();
        }
        else
        {
            Debug.LogWarning("CharacterManager: InventoryManager.Instance is null in GenerateNewCharacter; starting inventory not initialized.");
        }

        // Before readiness, no event or save is sent here; MarkReadyAndBroadcast does that later.
        if (_isReady)
        {
            BroadcastStats();
        }

        // Raised after the starting inventory exists, so listeners such as the face picker act on
        // a complete new character.
        GameEvents.OnGenerateCharacter?.Invoke();
    }

    /// <summary>
    /// Restores character state from a previous session's save. Falls back to
    /// a new character when no data is given; equipment is only restored when
    /// an item database is available.
    /// </summary>
    public void LoadFromSave(SaveData data, ItemDatabase db)
    {
        if (data == null)
        {
            Debug.LogError("CharacterManager: LoadFromSave called with null data; generating new character instead.");
            GenerateNewCharacter();
            return;
        }

        // Attack and defense are not copied into Stats; RecalculateStats rebuilds them from the
        // saved bases plus the restored equipment.
        Stats = new CharacterStats
        {
            maxHP         = data.maxHP,
            currentHP     = data.currentHP,
            maxMagic      = data.maxMagic,
            currentMagic  = data.currentMagic,
            money         = data.money,
            level         = data.level,
            currentXP     = data.currentXP,
            xpToNextLevel = data.xpToNextLevel,
            currentHunger = data.currentHunger,
            maxHunger     = data.maxHunger,
        };

        _baseAttack  = data.attack;
        _baseDefense = data.defense;

        if (db != null)
        {
            EquippedWeapon = db.GetById(data.equippedWeaponId);
            EquippedArmor  = db.GetById(data.equippedArmorId);
        }
        else
        {
            Debug.LogWarning("CharacterManager: itemDatabase is null in LoadFromSave; equipment not restored.");
            EquippedWeapon = null;
            EquippedArmor  = null;
        }

        RecalculateStats();

        if (_isReady)
        {
            BroadcastStats();
        }
    }

    // ------------------------------------------------------------------
    // GameEvents glue
    // ------------------------------------------------------------------

    private void HandleDamage(int amount) => ApplyDamage(amount);

    private void HandleFoodConsumed() => RestoreHunger(1);

    private void HandleExpGained(int amount) => GainXP(amount);

    // ------------------------------------------------------------------
    // Damage / healing
    // ------------------------------------------------------------------

    public void ApplyDamage(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        // Clamped at zero, so HP never goes negative however large the hit.
        Stats.currentHP = Mathf.Max(0, Stats.currentHP - amount);
        BroadcastStats();
    }

    public void ApplyHeal(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        // Healing never raises HP above maxHP.
        Stats.currentHP = Mathf.Min(Stats.maxHP, Stats.currentHP + amount);
        BroadcastStats();
    }

    // ------------------------------------------------------------------
    // Magic
    // ------------------------------------------------------------------

    public void ConsumeMagic(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        Stats.currentMagic = Mathf.Max(0, Stats.currentMagic - amount);
        BroadcastStats();
    }

    public void RestoreMagic(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        Stats.currentMagic = Mathf.Min(Stats.maxMagic, Stats.currentMagic + amount);
        BroadcastStats();
    }

    // ------------------------------------------------------------------
    // Hunger
    // ------------------------------------------------------------------

    public void ConsumeHunger(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        Stats.currentHunger = Mathf.Max(0, Stats.currentHunger - amount);
        BroadcastStats();
    }

    IEnumerator HungerLoop()
    {
        while (true)
        {
            // The interval is read again on each pass, so a change to hungerRestoreTime applies
            // from the next wait.
            float waitSeconds = hungerRestoreTime * 60f;
            yield return new WaitForSeconds(waitSeconds);

            // Ticks that fall while paused grant nothing; time spent suspended is credited through
            // GrantSuspendedHunger.
            if (_isPaused) continue;

            GameMode mode = EncounterManager.Instance != null ? EncounterManager.Instance.Mode : GameMode.Self;
            // In Work mode one point is restored per interval only while unfocused; ManualHunger
            // restores on every interval; other modes never refill.
            if (mode == GameMode.Work)
            {
                if (!_appFocused)
                    RestoreHunger(1);
            }
            else if (mode == GameMode.ManualHunger)
            {
                RestoreHunger(1);
            }
        }
    }

    public void RestoreHunger(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        Stats.currentHunger = Mathf.Min(Stats.maxHunger, Stats.currentHunger + amount);
        BroadcastStats();
    }

    // ------------------------------------------------------------------
    // XP / leveling
    // ------------------------------------------------------------------

    public void GainXP(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        Stats.currentXP += amount;
        // Level-ups run before the single broadcast, so listeners and the save see the final level
        // once.
        LevelUpIfReady();
        BroadcastStats();
    }

    // ------------------------------------------------------------------
    // Money
    // ------------------------------------------------------------------

    public void AddMoney(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        Stats.money += amount;
        BroadcastStats();
    }

    /// <summary>
    /// Returns true if there was enough money and the deduction was made.
    /// </summary>
    public bool SpendMoney(int amount)
    {
        if (amount <= 0 || Stats == null) return false;
        // A failed purchase changes nothing and sends no event.
        if (Stats.money < amount) return false;

        Stats.money -= amount;
        BroadcastStats();
        return true;
    }

    // ------------------------------------------------------------------
    // Health / magic / damage bonuses
    //
    // Max health and max magic are raised directly on the stats. Attack and
    // defense increases go into the _base* fields so RecalculateStats can
    // keep adding equipment bonuses on top of them.
    // ------------------------------------------------------------------

    public void IncreaseMaxHealth(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        // Only the cap grows; current HP stays where it was, so a larger max does not heal.
        Stats.maxHP = Mathf.Max(1, Stats.maxHP + amount);
        Stats.currentHP = Mathf.Min(Stats.currentHP, Stats.maxHP);
        BroadcastStats();
    }

    public void IncreaseMaxMagic(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        Stats.maxMagic = Mathf.Max(1, Stats.maxMagic + amount);
        Stats.currentMagic = Mathf.Min(Stats.currentMagic, Stats.maxMagic);
        BroadcastStats();
    }

    /// <summary>
    /// Raises the character's base attack (subject to stat floors) through
    /// the existing <see cref="_baseAttack"/>/RecalculateStats path so
    /// equipment bonuses keep stacking correctly on top of the permanent
    /// increase instead of being overwritten.
    /// </summary>
    public void IncreaseAttack(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        if (Stats.attack <= 1) Stats.attack = 1;
        // The permanent gain goes into the base value; RecalculateStats then rebuilds Stats.attack
        // with the weapon bonus on top.
        _baseAttack = Mathf.Max(1, _baseAttack + amount);
        RecalculateStats();
        BroadcastStats();
    }

    public void IncreaseDefense(int amount)
    {
        if (amount <= 0 || Stats == null) return;

        if (Stats.defense <= 0) Stats.defense = 0;
        // The defense floor is zero, not one, unlike attack.
        _baseDefense = Mathf.Max(0, _baseDefense + amount);
        RecalculateStats();
        BroadcastStats();
    }

    // ------------------------------------------------------------------
    // Equipment
    // ------------------------------------------------------------------

    public void EquipWeapon(ItemData weapon)
    {
        if (weapon == null || !weapon.IsWeapon) return;

        // Unequipping first broadcasts, and may save, a state with no weapon before the new one is
        // set.
        UnequipWeapon();

        EquippedWeapon = weapon;
        RecalculateStats();
        BroadcastStats();
    }

    public void UnequipWeapon()
    {
        EquippedWeapon = null;
        RecalculateStats();
        BroadcastStats();
    }

    public void EquipArmor(ItemData armor)
    {
        if (armor == null || !armor.IsArmor) return;

        // As with weapons, a state with no armor is broadcast before the new armor is set.
        UnequipArmor();

        EquippedArmor = armor;
        RecalculateStats();
        BroadcastStats();
    }

    public void UnequipArmor()
    {
        EquippedArmor = null;
        RecalculateStats();
        BroadcastStats();
    }

    // ------------------------------------------------------------------
    // Internal helpers
    //
    // Attack and defense are rebuilt from the _base* fields plus the current
    // equipment bonuses, so repeated equips are idempotent.
    // ------------------------------------------------------------------

    private void RecalculateStats()
    {
        if (Stats == null) return;

        // Example: base attack 1 with a weapon attackBonus of 2 gives 3. Base defense 0 with
        // weapon defenseBonus 1 and armor defenseBonus 2 gives 3. The armor's attack bonus is not
        // read.
        Stats.attack  = _baseAttack  + (EquippedWeapon?.attackBonus  ?? 0);
        Stats.defense = _baseDefense + (EquippedWeapon?.defenseBonus ?? 0)
                                     + (EquippedArmor?.defenseBonus  ?? 0);

        // Raising the event here means listeners update even when no broadcast follows, as in
        // LoadFromSave before readiness.
        GameEvents.OnStatsChanged?.Invoke(Stats);
    }

    private void LevelUpIfReady()
    {
        // A loop handles large XP gains that cross several thresholds. Example: level 1 with a
        // threshold of 10 and 25 XP gives level 2 with 15 XP and a threshold of 15. Then it gives
        // level 3 with 0 XP and a threshold of 22, since RoundToInt takes 22.5 to the even 22.
        while (Stats.level < 10 && Stats.currentXP >= Stats.xpToNextLevel)
        {
            Stats.currentXP -= Stats.xpToNextLevel;
            Stats.level++;

            // Simple scaling rule; adjust to taste
            Stats.xpToNextLevel = Mathf.Max(1, Mathf.RoundToInt(Stats.xpToNextLevel * 1.5f));

            // Each level adds one to max HP and max magic, and one to the current values up to the
            // new max.
            Stats.maxHP++;
            Stats.maxMagic++;
            Stats.currentHP = Mathf.Min(Stats.currentHP + 1, Stats.maxHP);
            Stats.currentMagic = Mathf.Min(Stats.currentMagic + 1, Stats.maxMagic);
        }

        // At the level-10 cap, XP is thrown away instead of building up.
        if (Stats.level >= 10) Stats.currentXP = 0;
    }
}
