/*
 * Moves an enemy and its attack reticle on a 3x3 grid during combat, driven by GameEvents. The
 * enemy comes from OnCombatStarted, or from CombatManager if that event was missed. On each phase
 * change one coroutine is chosen: a dodge loop that moves the enemy while the player attacks, or
 * an aim loop that moves the reticle and broadcasts the enemy pattern. Only one loop runs at a
 * time, because _aiCoroutine is stopped on every phase change, on combat end and on disable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EnemyAI : MonoBehaviour
{
    private EnemyData _data;
    private Vector2Int _position;
    private Vector2Int _reticlePos;
    private Coroutine _aiCoroutine;

    void OnEnable()
    {
        GameEvents.OnCombatStarted += Init;
        GameEvents.OnPhaseChanged += HandlePhaseChanged;
        GameEvents.OnCombatEnded += HandleCombatEnded;
    }

    void OnDisable()
    {
        GameEvents.OnCombatStarted -= Init;
        GameEvents.OnPhaseChanged -= HandlePhaseChanged;
        GameEvents.OnCombatEnded -= HandleCombatEnded;
        // A combat started while disabled is missed, so the next phase takes its enemy afresh.
        _data = null;
        StopAI();
    }

    private void HandleCombatEnded(bool playerWon) => StopAI();

    private void Init(EnemyData data)
    {
        _data = data;
        _position = new Vector2Int(1, 1);
        _reticlePos = new Vector2Int(0, 0);
    }

    private void HandlePhaseChanged(CombatPhase phase)
    {
        if (_data == null) _data = CombatManager.Instance?._currentEnemy;

        // Always stop any running AI before acting on a phase change
        StopAI();

        if (_data == null) { Debug.LogWarning("EnemyAI: no enemy data, skipping AI"); return; }
        if (CombatManager.Instance == null) { Debug.LogWarning("EnemyAI: CombatManager.Instance is null, skipping AI"); return; }

        // Each phase starts the enemy and the reticle at the center cell (1,1), replacing the
        // (0,0) reticle that Init set.
        _position = new Vector2Int(1, 1);
        _reticlePos = new Vector2Int(1, 1);
        // Only PlayerAttack and non-minefield EnemyAttack phases get a loop; any other phase
        // leaves _aiCoroutine null, so the enemy stays idle.
        _aiCoroutine = phase switch
        {
            CombatPhase.PlayerAttack => StartCoroutine(DodgeLoop()),
            CombatPhase.EnemyAttack => CombatManager.Instance.IsMinefieldTurn ? null : StartCoroutine(AimLoop()),
            _ => null,
        };
    }

    private IEnumerator DodgeLoop()
    {
        while (true)
        {
            // speedRange is a Vector2Int, so x is cast to take the float overload, which returns any
            // fractional time between x and y seconds.
            float interval = Random.Range((float)_data.speedRange.x, _data.speedRange.y);
            yield return new WaitForSeconds(interval);

            // Guard against the combat manager being torn down mid-loop (e.g. escape)
            if (CombatManager.Instance == null) yield break;

            // Evasive enemies avoid cells in the current pattern; others pick any of the nine
            // cells, which can be the cell they already hold.
            _position = _data.type == EnemyType.Evasive ? GetEvasiveMove() : GetRandomMove();
            CombatManager.Instance.UpdateEnemyPosition(_position);
        }
    }

    private IEnumerator AimLoop()
    {
        // Push the initial reticle position right away so the enemy doesn't
        // sit motionless until the interval elapses for the first time.
        CombatManager.Instance.UpdateEnemyReticle(_reticlePos);
        GameEvents.OnPatternUpdated?.Invoke(CombatManager.Instance.GetEnemyPattern());

        while (true)
        {
            float interval = Random.Range((float)_data.speedRange.x, _data.speedRange.y);
            yield return new WaitForSeconds(interval);

            if (CombatManager.Instance == null || CharacterManager.Instance == null) yield break;

            _reticlePos = _data.type == EnemyType.Evasive ? GetChaseMove() : GetRandomMove();
            CombatManager.Instance.UpdateEnemyReticle(_reticlePos);
            GameEvents.OnPatternUpdated?.Invoke(CombatManager.Instance.GetEnemyPattern());
        }
    }

    private Vector2Int GetRandomMove()
    {
        var positions = AllPositions();
        return positions[Random.Range(0, positions.Count)];
    }

    private Vector2Int GetEvasiveMove()
    {
        var safe = AllPositions()
            .Where(pos => !CombatManager.Instance.GetCurrentPattern().Contains(pos))
            .ToList();

        // When all nine cells are covered, the move falls back to a random cell.
        return safe.Count > 0 ? safe[Random.Range(0, safe.Count)] : GetRandomMove();
    }

    private Vector2Int GetChaseMove()
    {
        Vector2Int playerPos = CharacterManager.Instance.Stats.gridPosition;
        Vector2Int reticle = CombatManager.Instance.EnemyReticlePos;

        // Adjacency means the reticle is within one cell of the player on both axes, diagonals
        // included.
        bool adjacent = Mathf.Abs(reticle.x - playerPos.x) <= 1 &&
                        Mathf.Abs(reticle.y - playerPos.y) <= 1;

        if (adjacent)
        {
            // Mathf.Sign returns 1 for zero, so an axis already aligned with the player still
            // steps +1 and is then clamped; for example, reticle (1,1) and player (0,1) give
            // (0,2).
            int dx = (int)Mathf.Sign(playerPos.x - reticle.x);
            int dy = (int)Mathf.Sign(playerPos.y - reticle.y);
            return new Vector2Int(
                Mathf.Clamp(reticle.x + dx, 0, 2),
                Mathf.Clamp(reticle.y + dy, 0, 2)
            );
        }

        // A reticle more than one cell away jumps to a random cell instead of stepping.
        return GetRandomMove();
    }

    private List<Vector2Int> AllPositions()
    {
        var positions = new List<Vector2Int>();
        // Builds the grid column by column, as cells (0,0) through (2,2).
        for (int x = 0; x < 3; x++)
            for (int y = 0; y < 3; y++)
                positions.Add(new Vector2Int(x, y));
        return positions;
    }

    private void StopAI()
    {
        // Nulling the handle lets StopAI run repeatedly from phase changes, combat end and
        // disable.
        if (_aiCoroutine != null) { StopCoroutine(_aiCoroutine); _aiCoroutine = null; }
    }
}
