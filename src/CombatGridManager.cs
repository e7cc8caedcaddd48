/*
 * Draws a 3x3 combat grid purely from GameEvents broadcasts, subscribing in OnEnable and
 * unsubscribing in OnDisable. Icons are moved by re-parenting them onto the cell Image at index
 * y*3+x. Cells are repainted either by tint (attack patterns) or by sprite (minefield, goal,
 * blinking mines). ResetCells runs before each new pattern or minefield so the previous layout
 * does not linger. A phase change recentres the three tracked positions on (1,1) and picks which
 * pair of icon and reticle is visible. The countdown and result overlays are toggled independently
 * of the grid.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;

public class CombatGridManager : MonoBehaviour
{
    [Header("Icons")]
    [SerializeField] private GameObject playerIcon;
    [SerializeField] private GameObject enemyIcon;
    [SerializeField] private GameObject enemyReticleIcon;
    [SerializeField] private GameObject playerReticleIcon;

    [Header("Timer")]
    [SerializeField] private Slider timerSlider;

    [Header("Countdown")]
    [SerializeField] private GameObject countdownOverlay;
    [SerializeField] private TMP_Text countdownText;

    [Header("Result")]
    [SerializeField] private GameObject resultOverlay;
    [SerializeField] private TMP_Text resultText;
    [SerializeField] private Sprite armedSprite;
    [SerializeField] private Sprite safeSprite;
    [SerializeField] private Sprite goalSprite;
    [SerializeField] private Sprite defaultCellSprite;
    
    /// <summary>
    /// Cell index is y*3 + x, so (x=2, y=1) maps to 5; PlaceIcon does nothing unless at least 9
    /// cells are assigned.
    /// </summary>
    [Header("Grid Cells (assign 0-8, row by row)")]
    [SerializeField] private List<Image> gridCells = new List<Image>();

    [Header("Colors")]
    [SerializeField] private Color normalCellColor = Color.white;
    [SerializeField] private Color patternCellColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    /// <summary>
    /// All three start at the centre cell and are reset there on every phase change. _playerPos is
    /// written by both the player-icon and the player-reticle handlers.
    /// </summary>
    private Vector2Int _playerPos = new Vector2Int(1, 1);
    private Vector2Int _enemyPos = new Vector2Int(1, 1);
    private Vector2Int _reticlePos = new Vector2Int(1, 1);

    private void OnEnable()
    {
        GameEvents.OnPhaseChanged += HandlePhaseChanged;
        GameEvents.OnTimerUpdated += HandleTimerUpdated;
        GameEvents.OnCountdownStarted += HandleCountdown;
        GameEvents.OnPlayerCursorMoved += HandlePlayerReticleMoved;
        GameEvents.OnPlayerMoved += HandlePlayerMoved;
        GameEvents.OnEnemyMoved += HandleEnemyMoved;
        GameEvents.OnEnemyReticleMoved += HandleEnemyReticleMoved;
        GameEvents.OnPatternUpdated += HandlePatternUpdated;
        GameEvents.OnShowResult += HandleShowResult;
        GameEvents.OnHideResult += HandleHideResult;
        GameEvents.OnMinefieldUpdated += HandleMinefieldUpdated;
        GameEvents.OnMinefieldBlinkSetup += HandleBlinkSetup;
        GameEvents.OnMinefieldBlink += HandleBlink;
        
        // The pattern is broadcast rather than applied directly, so this object's own
        // HandlePatternUpdated, subscribed just above, paints it along with any other listener.
        if (CombatManager.Instance != null)
        {
            GameEvents.OnPatternUpdated?.Invoke(CombatManager.Instance.GetCurrentPattern());
        }
    }

    /// <summary>
    /// Must remove the same 13 handlers added in OnEnable, so a disabled grid stops reacting to
    /// combat events.
    /// </summary>
    private void OnDisable()
    {
        GameEvents.OnPhaseChanged -= HandlePhaseChanged;
        GameEvents.OnTimerUpdated -= HandleTimerUpdated;
        GameEvents.OnCountdownStarted -= HandleCountdown;
        GameEvents.OnPlayerCursorMoved -= HandlePlayerReticleMoved;
        GameEvents.OnPlayerMoved -= HandlePlayerMoved;
        GameEvents.OnEnemyMoved -= HandleEnemyMoved;
        GameEvents.OnEnemyReticleMoved -= HandleEnemyReticleMoved;
        GameEvents.OnPatternUpdated -= HandlePatternUpdated;
        GameEvents.OnShowResult -= HandleShowResult;
        GameEvents.OnHideResult -= HandleHideResult;
        GameEvents.OnMinefieldUpdated -= HandleMinefieldUpdated;
        GameEvents.OnMinefieldBlinkSetup -= HandleBlinkSetup;
        GameEvents.OnMinefieldBlink -= HandleBlink;
    }

    /// <summary>
    /// Every phase counts as the enemy's turn except PlayerAttack. In PlayerAttack the enemy icon
    /// and the player reticle are shown; otherwise the player icon and the enemy reticle are shown.
    /// </summary>
    private void HandlePhaseChanged(CombatPhase phase)
    {
        _playerPos = new Vector2Int(1, 1);
        _enemyPos = new Vector2Int(1, 1);
        _reticlePos = new Vector2Int(1, 1);

        bool playerAttacking = phase == CombatPhase.PlayerAttack;

        if (enemyIcon != null) enemyIcon.SetActive(playerAttacking);
        if (playerIcon != null) playerIcon.SetActive(!playerAttacking);
        if (enemyReticleIcon != null) enemyReticleIcon.SetActive(!playerAttacking);
        if (playerReticleIcon != null) playerReticleIcon.SetActive(playerAttacking);

        if (playerAttacking)
        {
            PlaceIcon(enemyIcon, _enemyPos);
            PlaceIcon(playerReticleIcon, _playerPos);
        }
        else
        {
            PlaceIcon(playerIcon, _playerPos);
            PlaceIcon(enemyReticleIcon, _reticlePos);
        }

        // Clears any old pattern or minefield. Only the player-attack phase re-broadcasts the
        // current pattern, so other phases leave the grid plain.
        ResetCells();

        if (CombatManager.Instance != null && playerAttacking)
            GameEvents.OnPatternUpdated?.Invoke(CombatManager.Instance.GetCurrentPattern());
    }

    private void HandleCountdown()
    {
        // Each event starts its own coroutine, so two close events run two sequences against the
        // same overlay and text.
        StartCoroutine(PlayCountdown());
    }
    
    // ----------------------------------------------------------
    // Minefield event handlers
    // ----------------------------------------------------------
    
    private void HandleMinefieldUpdated(List<Vector2Int> mines, Vector2Int start, Vector2Int goal)
    {
        // The cells are reset before the null check, so even a null mine list leaves the grid
        // cleared.
        if (enemyReticleIcon != null)
            enemyReticleIcon.SetActive(false);

        ResetCells();

        if (mines == null)
        {
            Debug.LogWarning($"[CombatGridManager] {name}: OnMinefieldUpdated fired with null mines list.");
            return;
        }

        foreach (var minePos in mines)
        {
            // For example, a mine at (0,2) paints cell 6. Positions whose index falls outside the
            // assigned cells are skipped.
            int idx = minePos.y * 3 + minePos.x;
            if (idx >= 0 && idx < gridCells.Count && gridCells[idx] != null)
                gridCells[idx].sprite = armedSprite;
        }

        // Painted after the mines, so a goal that is also in the mine list shows the goal sprite.
        int goalIdx = goal.y * 3 + goal.x;
        if (goalIdx >= 0 && goalIdx < gridCells.Count && gridCells[goalIdx] != null)
            gridCells[goalIdx].sprite = goalSprite;

        // Only moves the player icon; its active state is whatever the last phase change set.
        _playerPos = start;
        PlaceIcon(playerIcon, start);
    }
    
    private IEnumerator PlayCountdown()
    {
        // Each step is held for 0.75 s of scaled time, so the overlay stays up for 1.5 s.
        if (countdownOverlay != null) countdownOverlay.SetActive(true);
        string[] steps = { "Ready", "GO!" };
        foreach (string step in steps)
        {
            if (countdownText != null) countdownText.text = step;
            yield return new WaitForSeconds(0.75f);
        }
        if (countdownOverlay != null) countdownOverlay.SetActive(false);
    }

    private void HandleTimerUpdated(float value)
    {
        if (timerSlider != null) timerSlider.value = value;
    }

    private void HandlePlayerReticleMoved(Vector2Int pos)
    {
        // Shares _playerPos with HandlePlayerMoved, so whichever event fired last sets it.
        _playerPos = pos;
        PlaceIcon(playerReticleIcon, pos);
    }

    private void HandlePlayerMoved(Vector2Int pos)
    {
        _playerPos = pos;
        PlaceIcon(playerIcon, pos);
    }

    private void HandleEnemyMoved(Vector2Int pos)
    {
        _enemyPos = pos;
        PlaceIcon(enemyIcon, pos);
    }

    private void HandleEnemyReticleMoved(Vector2Int pos)
    {
        _reticlePos = pos;
        PlaceIcon(enemyReticleIcon, pos);
    }

    private void HandlePatternUpdated(List<Vector2Int> pattern)
    {
        // Patterns are shown by tint, not sprite. The reset also restores default sprites, and a
        // null pattern leaves the grid plain.
        ResetCells();
        if (pattern == null) return;
        foreach (Vector2Int cell in pattern)
        {
            int idx = cell.y * 3 + cell.x;
            if (idx >= 0 && idx < gridCells.Count && gridCells[idx] != null)
                gridCells[idx].color = patternCellColor;
        }
    }

    private void HandleShowResult(bool hit)
    {
        if (resultOverlay != null) resultOverlay.SetActive(true);
        if (resultText != null) resultText.text = hit ? "HIT!" : "MISS";
    }

    private void HandleHideResult()
    {
        if (resultOverlay != null) resultOverlay.SetActive(false);
    }
    
    /// <summary>
    /// The setup handler stores the caller's list references, so changes the sender later makes to
    /// those lists show on the next blink.
    /// </summary>
    private List<Vector2Int> _blinkA = new List<Vector2Int>();
    private List<Vector2Int> _blinkB = new List<Vector2Int>();

    private void HandleBlinkSetup(List<Vector2Int> a, List<Vector2Int> b)
    {
        _blinkA = a;
        _blinkB = b;
    }

    /// <summary>
    /// true arms group A and makes B safe, and false the reverse. A cell in both lists ends up with
    /// B's sprite because B is painted second.
    /// </summary>
    private void HandleBlink(bool groupAArmed)
    {
        Paint(_blinkA, groupAArmed ? armedSprite : safeSprite);
        Paint(_blinkB, groupAArmed ? safeSprite : armedSprite);
    }

    private void Paint(List<Vector2Int> cells, Sprite sprite)
    {
        if (cells == null) return;
        foreach (var c in cells)
        {
            int idx = c.y * 3 + c.x;
            if (idx >= 0 && idx < gridCells.Count && gridCells[idx] != null)
                gridCells[idx].sprite = sprite;
        }
    }
    
    private void PlaceIcon(GameObject icon, Vector2Int gridPos)
    {
        // Re-parents without keeping the world position, then zeroes the local position, so the
        // icon sits at the cell's pivot.
        if (icon == null || gridCells.Count < 9) return;
        int idx = gridPos.y * 3 + gridPos.x;
        if (idx < 0 || idx >= gridCells.Count || gridCells[idx] == null) return;
        icon.transform.SetParent(gridCells[idx].transform, false);
        icon.transform.localPosition = Vector3.zero;
    }

    private void ResetCells()
    {
        // Restores both sprite and tint on every assigned cell, undoing minefield sprites and
        // pattern colours together.
        foreach (Image cell in gridCells)
        {
            if (cell != null)
            {
                cell.sprite = defaultCellSprite;
                cell.color = normalCellColor;
            }
        }
    }
}
