/*
 * Runs turn-based combat on a 3x3 grid as a single MonoBehaviour driven by game events and
 * coroutines. An encounter stores the enemy and shows the monster tab. ConfirmFight and then
 * ConfirmAttack lead into a timed player turn, which resolves when the timer runs out or when fire
 * is pressed, followed by a timed enemy turn. Each hit or miss is shown for resultDuration before
 * its callback moves on to the next phase, a new hand, the loot tab or the death tab.
 * _combatCoroutine tracks the running coroutine so it can be stopped, and the _playerResolved and
 * _resolved flags stop a phase from resolving twice.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CombatManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; any later copy destroys itself, so this refers to the first instance.
    /// </summary>
    public static CombatManager Instance { get; private set; }

    [Header("Settings")]
    [SerializeField] private float turnDuration = 5f;
    [SerializeField] private float countdownDuration = 3f;
    [SerializeField] private float resultDuration = 1.5f;

    [Header("Tab Indices")]
    [SerializeField] private int tabMonster    = 4;
    [SerializeField] private int tabCombatMenu = 6;
    [SerializeField] private int tabCombatGrid = 7;
    [SerializeField] private int tabLoot       = 11;
    [SerializeField] private int tabDeath      = 12;

    [HideInInspector] public EnemyData _currentEnemy;
    [HideInInspector] public int       _enemyCurrentHP;
    /// <summary>
    /// Offsets around _enemyReticlePos, replaced at the start of every enemy phase; an empty list
    /// means only the reticle cell is attacked.
    /// </summary>
    [HideInInspector] private List<Vector2Int> _enemyAttackPattern = new List<Vector2Int>();

    // Minefield mechanic (used only when CombatStyle == Minefield)
    [SerializeField] private float _blinkInterval = 1f;
    /// <summary>
    /// When a pattern is chosen, SetupMinefield copies its blink groups and overwrites
    /// _blinkInterval with the pattern's value.
    /// </summary>
    private List<Vector2Int> _blinkA = new List<Vector2Int>();
    private List<Vector2Int> _blinkB = new List<Vector2Int>();
    /// <summary>
    /// Tested once per enemy phase as Random.value &lt; chance, so 0 disables minefield turns.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float bossMinefieldChance = 0.5f;

    private CombatPhase _currentPhase;
    private ItemData    _selectedItem;

    // Grid positions
    private Vector2Int _playerCursorPos = new Vector2Int(1, 1);
    /// <summary>
    /// The cell the player's pattern must contain to hit; it is reset to the centre on each
    /// ConfirmAttack and moved by UpdateEnemyPosition.
    /// </summary>
    private Vector2Int _enemyPos        = new Vector2Int(1, 1);
    /// <summary>
    /// Centre of the enemy's attack pattern; the offsets are added to it with wrap-around.
    /// </summary>
    private Vector2Int _enemyReticlePos = new Vector2Int(1, 1);

    /// <summary>
    /// Holds whichever phase or result coroutine is current, so HandleFirePressed and EndCombat can
    /// stop it.
    /// </summary>
    private Coroutine _combatCoroutine;
    /// <summary>
    /// Cells that are armed for the whole minefield turn, whatever the blink state.
    /// </summary>
    private List<Vector2Int> _activeMines = new List<Vector2Int>();
    private bool _isMinefieldTurn;

    // Blink state (true = Group A armed, B disarmed)
    private bool _groupAArmed;

    // Resolution guards
    private bool _resolved;
    /// <summary>
    /// _playerResolved guards the player turn and _resolved guards the enemy turn; each is cleared
    /// when its phase begins.
    /// </summary>
    private bool _playerResolved;

    // Goal cell for minefield escape condition
    private Vector2Int _mineGoal;

    // ------------------------------------------------------------------ //
    //  Unity lifecycle
    // ------------------------------------------------------------------ //

    void Awake()
    {
        // A second manager destroys its own GameObject and keeps the first as Instance.
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
    }

    void OnEnable()
    {
        GameEvents.OnEnemyEncountered += StartCombat;
        GameEvents.OnFirePressed      += HandleFirePressed;
    }

    void OnDisable()
    {
        GameEvents.OnEnemyEncountered -= StartCombat;
        GameEvents.OnFirePressed      -= HandleFirePressed;
        // Restores the normal sleep timeout that ConfirmFight switched off.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    // ------------------------------------------------------------------ //
    //  Combat flow
    // ------------------------------------------------------------------ //

    private void StartCombat(EnemyData enemy)
    {
        // A null enemy would break every later read of _currentEnemy, so the encounter is dropped.
        if (enemy == null)
        {
            Debug.LogError("CombatManager: StartCombat received a null EnemyData, ignoring encounter");
            return;
        }

        _currentEnemy    = enemy;
        _enemyCurrentHP  = enemy.maxHP;
        _selectedItem    = null;
        // Combat counts as active from the encounter screen onward, before ConfirmFight is called.
        isCombatActive   = true;
        TabManager.Instance.SetTab(tabMonster);
    }

    public void ConfirmFight()
    {
        // Keeps the screen awake during the fight; EndCombat and OnDisable restore it.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        GameEvents.OnCombatStarted?.Invoke(_currentEnemy);
        TabManager.Instance.SetTab(tabCombatMenu);
    }

    public void SetSelectedItem(ItemData item) { _selectedItem = item; }
    public ItemData GetSelectedItem()           { return _selectedItem; }

    public void ConfirmAttack()
    {
        // A consumable is used up here, before the grid opens; clearing the selection means the
        // attack then aims at only the cursor cell.
        if (_selectedItem != null && _selectedItem.IsConsumable)
        {
            ApplyConsumable(_selectedItem);
            InventoryManager.Instance.RemoveItem(_selectedItem);
            _selectedItem = null;
        }
        // Each round starts with the cursor and the enemy at the grid centre.
        _playerCursorPos = new Vector2Int(1, 1);
        _enemyPos        = new Vector2Int(1, 1);
        TabManager.Instance.SetTab(tabCombatGrid);
        _combatCoroutine = StartCoroutine(PlayerAttackPhase());
    }

    private IEnumerator PlayerAttackPhase()
    {
        _currentPhase    = CombatPhase.PlayerAttack;
        _playerResolved  = false;
        GameEvents.OnPhaseChanged?.Invoke(_currentPhase);

        yield return StartCoroutine(Countdown());
        // Sent once the countdown ends so the grid can show where the attack will land.
        GameEvents.OnPatternUpdated?.Invoke(GetCurrentPattern());

        float timer = turnDuration;
        while (timer > 0f)
        {
            timer -= Time.deltaTime;
            // Sends the fraction of time left, e.g. with turnDuration 5 and 2 seconds gone, 3/5 =
            // 0.6.
            GameEvents.OnTimerUpdated?.Invoke(timer / turnDuration);
            yield return null;
        }

        ResolvePlayerAttack();
    }

    private void HandleFirePressed()
    {
        if (_currentPhase != CombatPhase.PlayerAttack) return;
        if (_playerResolved) return;
        // Stops the timer loop so it can't call ResolvePlayerAttack a second time.
        if (_combatCoroutine != null) StopCoroutine(_combatCoroutine);
        ResolvePlayerAttack();
    }

    private void ResolvePlayerAttack()
    {
        if (_playerResolved) return;
        _playerResolved = true;

        // An ability's mana cost and card discard are charged whether it hits or misses.
        if (_selectedItem != null && _selectedItem.IsAbility)
        {
            CharacterManager.Instance.ConsumeMagic(_selectedItem.manaCost);
            DeckManager.Instance.DiscardUsedCard(_selectedItem);
        }

        bool hit = IsEnemyInPattern();
        // The follow-up is chosen now and runs after the result has been shown.
        _combatCoroutine = StartCoroutine(ShowResultThenContinue(hit, hit ? OnPlayerHit : OnPlayerMiss));
    }

    private void OnPlayerHit()
    {
        int damage = CalculatePlayerDamage();
        // HP never goes below 0, e.g. 3 HP hit for 5 ends at 0 and the combat is won.
        _enemyCurrentHP = Mathf.Max(0, _enemyCurrentHP - damage);
        GameEvents.OnEnemyDamaged?.Invoke(_enemyCurrentHP);
        if (_enemyCurrentHP <= 0) { EndCombat(true); return; }
        _combatCoroutine = StartCoroutine(EnemyAttackPhase());
    }

    private void OnPlayerMiss()
    {
        _combatCoroutine = StartCoroutine(EnemyAttackPhase());
    }

    private IEnumerator EnemyAttackPhase()
    {
        if (_currentEnemy == null)
        {
            Debug.LogError("CombatManager: EnemyAttackPhase started with no current enemy, aborting turn");
            yield break;
        }

        _currentPhase = CombatPhase.EnemyAttack;
        _resolved     = false;

        // Picks one of the enemy's patterns at random; an enemy with none attacks only the reticle
        // cell.
        if (_currentEnemy.attackPatterns != null && _currentEnemy.attackPatterns.Count > 0)
            _enemyAttackPattern = _currentEnemy.attackPatterns[Random.Range(0, _currentEnemy.attackPatterns.Count)].offsets;
        else
            _enemyAttackPattern = new List<Vector2Int>();

        // Minefield turns happen only for minefield-style enemies, by chance
        bool hasMinefield = _currentEnemy.combatStyle == CombatStyle.Minefield &&
                             Random.value < bossMinefieldChance;
        _isMinefieldTurn = hasMinefield;

        if (hasMinefield)
        {
            SetupMinefield();
        }
        else
        {
            // Non-minefield turns start the reticle and the player at the centre, where the grid
            // shows them; minefield turns instead move the player to the pattern's start.
            _enemyReticlePos = new Vector2Int(1, 1);
            CharacterManager.Instance.Stats.gridPosition = new Vector2Int(1, 1);
        }

        GameEvents.OnPhaseChanged?.Invoke(_currentPhase);

        // Blinking happens only on minefield turns whose pattern has a cell in either blink group.
        bool hasBlink = false;
        if (hasMinefield)
        {
            GameEvents.OnMinefieldUpdated?.Invoke(_activeMines,
                CharacterManager.Instance.Stats.gridPosition, _mineGoal);
            hasBlink = _blinkA.Count > 0 || _blinkB.Count > 0;
            if (hasBlink)
            {
                GameEvents.OnMinefieldBlinkSetup?.Invoke(_blinkA, _blinkB);
                // Group A starts armed when the turn is shown.
                _groupAArmed = true;
                GameEvents.OnMinefieldBlink?.Invoke(_groupAArmed);
            }
        }

        yield return StartCoroutine(Countdown());

        float   timer      = turnDuration;
        // Because blinkTimer starts at 0, the groups flip on the first frame after the countdown
        // and then once per _blinkInterval, e.g. at about 0, 1, 2, 3 and 4 seconds for an interval
        // of 1.
        float blinkTimer = 0f;

        while (timer > 0f && !_resolved)
        {
            timer -= Time.deltaTime;
            GameEvents.OnTimerUpdated?.Invoke(timer / turnDuration);

            if (hasBlink)
            {
                blinkTimer -= Time.deltaTime;
                if (blinkTimer <= 0f)
                {
                    // Adding the interval instead of resetting to it keeps the rhythm steady even
                    // when a frame overshoots.
                    blinkTimer += _blinkInterval;
                    _groupAArmed = !_groupAArmed;
                    GameEvents.OnMinefieldBlink?.Invoke(_groupAArmed);
                    // Standing on a cell that just armed triggers the explosion immediately
                    if (IsArmed(CharacterManager.Instance.Stats.gridPosition))
                    {
                        ResolveEnemyAttack();
                        break;
                    }
                }
            }

            yield return null;
        }

        // A timeout resolves the turn; the guard skips this if a step or a blink already resolved
        // it.
        if (!_resolved) ResolveEnemyAttack();
    }

    private void SetupMinefield()
    {
        // With no patterns, the player stands on the goal at the centre with no mines, so the turn
        // misses unless the player moves off it.
        if (MinePatterns.All == null || MinePatterns.All.Length == 0)
        {
            _activeMines = new List<Vector2Int>();
            _blinkA      = new List<Vector2Int>();
            _blinkB      = new List<Vector2Int>();
            _mineGoal    = new Vector2Int(1, 1);
            CharacterManager.Instance.Stats.gridPosition = new Vector2Int(1, 1);
            return;
        }

        MinePattern selected;
        var ids = _currentEnemy.minePatternIds;
        if (ids != null && ids.Length > 0)
        {
            // Ids are clamped into range, e.g. id 9 with 4 patterns picks index 3.
            int idx = Mathf.Clamp(ids[Random.Range(0, ids.Length)], 0, MinePatterns.All.Length - 1);
            selected = MinePatterns.All[idx];
        }
        else
        {
            selected = MinePatterns.All[Random.Range(0, MinePatterns.All.Length)];
        }

        // The lists are copied, with null lists becoming empty, so the chosen pattern's own lists
        // are not changed.
        _activeMines = new List<Vector2Int>(selected.mines ?? new List<Vector2Int>());
        _blinkA      = new List<Vector2Int>(selected.blinkGroupA ?? new List<Vector2Int>());
        _blinkB      = new List<Vector2Int>(selected.blinkGroupB ?? new List<Vector2Int>());
        _mineGoal        = selected.goal;
        _blinkInterval   = selected.blinkInterval;
        // The player starts at the pattern's start cell, not at the centre.
        CharacterManager.Instance.Stats.gridPosition = selected.start;
    }

    /// <summary>
    /// A cell is armed if it holds a fixed mine or belongs to the blink group that is armed now.
    /// </summary>
    private bool IsArmed(Vector2Int cell)
    {
        if (_activeMines.Contains(cell)) return true;
        if ( _groupAArmed && _blinkA.Contains(cell)) return true;
        if (!_groupAArmed && _blinkB.Contains(cell)) return true;
        return false;
    }

    public List<Vector2Int> GetEnemyPattern()
    {
        if (_enemyAttackPattern == null || _enemyAttackPattern.Count == 0)
        {
            var single = new List<Vector2Int>();
            single.Add(_enemyReticlePos);
            return single;
        }

        // Offsets wrap around the grid, e.g. reticle (0,1) with offset (-1,0) gives ((0-1+3)%3, 1)
        // = (2,1).
        return _enemyAttackPattern
            .Select(offset => new Vector2Int(
                (_enemyReticlePos.x + offset.x + 3) % 3,
                (_enemyReticlePos.y + offset.y + 3) % 3))
            .ToList();
    }

    private void ResolveEnemyAttack()
    {
        if (_resolved) return;
        _resolved = true;

        bool hit;

        if (_isMinefieldTurn)
        {
            Vector2Int playerPos = CharacterManager.Instance.Stats.gridPosition;
            // In a minefield the player is hit unless they end on the goal and it is not armed, so
            // running out of time anywhere else counts as a hit.
            hit = IsArmed(playerPos) || playerPos != _mineGoal;
        }
        else if (_enemyAttackPattern.Count == 0)
        {
            hit = _enemyReticlePos == CharacterManager.Instance.Stats.gridPosition;
        }
        else
        {
            // Uses the same wrap as GetEnemyPattern, so the cells shown are the cells checked.
            var hitCells = _enemyAttackPattern
                .Select(offset => new Vector2Int(
                    (_enemyReticlePos.x + offset.x + 3) % 3,
                    (_enemyReticlePos.y + offset.y + 3) % 3))
                .ToList();
            hit = hitCells.Contains(CharacterManager.Instance.Stats.gridPosition);
        }

        _combatCoroutine = StartCoroutine(ShowResultThenContinue(hit, hit ? OnEnemyHit : OnEnemyMiss));
    }

    private void OnEnemyHit()
    {
        // Deals at least 1, e.g. attack 4 against defense 6 gives 1. This method changes no HP
        // itself; it raises OnPlayerDamaged and then reads IsAlive.
        int damage = Mathf.Max(1, _currentEnemy.attack - CharacterManager.Instance.Stats.defense);
        GameEvents.OnPlayerDamaged?.Invoke(damage);

        if (!CharacterManager.Instance.Stats.IsAlive) { EndCombat(false); return; }

        StartNewRound();
    }

    private void OnEnemyMiss()
    {
        StartNewRound();
    }

    /// <summary>
    /// Clears the selection, deals a fresh hand and goes back to the menu, where ConfirmAttack
    /// starts the next round.
    /// </summary>
    private void StartNewRound()
    {
        _selectedItem = null;
        var hand = DeckManager.Instance.DealHand();
        GameEvents.OnHandDealt?.Invoke(hand);
        TabManager.Instance.SetTab(tabCombatMenu);
    }

    private void EndCombat(bool playerWon)
    {
        // Stops any phase or result coroutine still running before the outcome is reported.
        if (_combatCoroutine != null) StopCoroutine(_combatCoroutine);
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        GameEvents.OnCombatEnded?.Invoke(playerWon);

        if (playerWon)
        {
            // The integer Random.Range excludes its upper bound, so the +1 makes maxCoins
            // reachable, e.g. 2 and 5 give 2 to 5 coins.
            int coins = Random.Range(_currentEnemy.minCoins, _currentEnemy.maxCoins + 1);
            CharacterManager.Instance.AddMoney(coins);
            GameEvents.OnExpGained?.Invoke(_currentEnemy.xpReward);
            GameEvents.OnLootAwarded?.Invoke(_currentEnemy, coins);
            isCombatActive = false;
            TabManager.Instance.SetTab(tabLoot);
        }
        else
        {
            isCombatActive = false;
            GameEvents.OnPlayerDied?.Invoke();
            TabManager.Instance.SetTab(tabDeath);
        }
    }

    // ------------------------------------------------------------------ //
    //  Helpers
    // ------------------------------------------------------------------ //

    private IEnumerator Countdown()
    {
        GameEvents.OnCountdownStarted?.Invoke();
        yield return new WaitForSeconds(countdownDuration);
    }

    /// <summary>
    /// Raises the show event, waits resultDuration, hides the result, then runs the callback that
    /// moves to the next phase.
    /// </summary>
    private IEnumerator ShowResultThenContinue(bool hit, System.Action onComplete)
    {
        GameEvents.OnShowResult?.Invoke(hit);
        yield return new WaitForSeconds(resultDuration);
        GameEvents.OnHideResult?.Invoke();
        onComplete?.Invoke();
    }

    /// <summary>
    /// The player hits when any cell of the current pattern is the enemy's cell.
    /// </summary>
    private bool IsEnemyInPattern() => GetCurrentPattern().Contains(_enemyPos);

    public List<Vector2Int> GetCurrentPattern()
    {
        var pattern = new List<Vector2Int>();

        // With no item or a consumable, the attack covers only the cursor cell.
        if (_selectedItem == null || _selectedItem.IsConsumable)
        {
            pattern.Add(_playerCursorPos);
            return pattern;
        }

        if (_selectedItem.targetPattern == null)
        {
            Debug.LogWarning($"CombatManager: item '{_selectedItem.name}' has no targetPattern, defaulting to cursor cell");
            pattern.Add(_playerCursorPos);
            return pattern;
        }

        // Each offset is added to the cursor with wrap-around, as in GetEnemyPattern.
        foreach (var offset in _selectedItem.targetPattern)
        {
            var cell = new Vector2Int(
                (_playerCursorPos.x + offset.x + 3) % 3,
                (_playerCursorPos.y + offset.y + 3) % 3
            );
            pattern.Add(cell);
        }

        return pattern;
    }

    private int CalculatePlayerDamage()
    {
        int baseDmg = CharacterManager.Instance.Stats.attack;
        if (_selectedItem != null && _selectedItem.IsAbility)
            baseDmg += _selectedItem.damage;
        // Ability damage adds to base attack before defense is taken off, e.g. 3 + 4 - 5 = 2, and
        // never less than 1.
        return Mathf.Max(1, baseDmg - _currentEnemy.defense);
    }

    private void ApplyConsumable(ItemData item)
    {
        // Only positive restore amounts are applied.
        if (item.hpRestore    > 0) CharacterManager.Instance.ApplyHeal(item.hpRestore);
        if (item.manaRestore  > 0) CharacterManager.Instance.RestoreMagic(item.manaRestore);
        if (item.hungerRestore > 0) CharacterManager.Instance.RestoreHunger(item.hungerRestore);
    }

    // ------------------------------------------------------------------ //
    //  External state updates
    // ------------------------------------------------------------------ //

    public void UpdateEnemyPosition(Vector2Int pos)
    {
        _enemyPos = pos;
        GameEvents.OnEnemyMoved?.Invoke(pos);
    }

    public void UpdateEnemyReticle(Vector2Int pos)
    {
        _enemyReticlePos = pos;
        GameEvents.OnEnemyReticleMoved?.Invoke(pos);
    }

    public void UpdatePlayerCursor(Vector2Int pos)
    {
        _playerCursorPos = pos;
        GameEvents.OnPlayerCursorMoved?.Invoke(pos);
        // The pattern is sent again because it moves with the cursor.
        GameEvents.OnPatternUpdated?.Invoke(GetCurrentPattern());
    }

    public void UpdatePlayerGridPosition(Vector2Int pos)
    {
        CharacterManager.Instance.Stats.gridPosition = pos;
        GameEvents.OnPlayerMoved?.Invoke(pos);

        // On a minefield turn, stepping onto an armed cell or onto the goal resolves the enemy
        // turn at once.
        if (_currentPhase == CombatPhase.EnemyAttack && _isMinefieldTurn)
        {
            if (IsArmed(pos) || pos == _mineGoal)
                ResolveEnemyAttack();
        }
    }

    public CombatPhase CurrentPhase    => _currentPhase;
    public Vector2Int  EnemyReticlePos => _enemyReticlePos;
    public Vector2Int  EnemyPos        => _enemyPos;
    /// <summary>
    /// Set true in StartCombat and false in EndCombat.
    /// </summary>
    public bool        isCombatActive { get; set; }
    public bool        IsMinefieldTurn => _isMinefieldTurn;
}
