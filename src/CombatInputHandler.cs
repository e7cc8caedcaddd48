using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Handles player input during combat: the arrow/fire buttons and WASD keyboard
/// shortcuts. Arrows drive a local cursor on a 3x3 grid. While the player attacks,
/// the cursor aims through CombatManager.UpdatePlayerCursor; in any other
/// phase it goes to CombatManager.UpdatePlayerGridPosition.
/// </summary>
public class CombatInputHandler : MonoBehaviour
{
    [Header("Arrow Buttons")]
    [SerializeField] private Button upButton;
    [SerializeField] private Button downButton;
    [SerializeField] private Button leftButton;
    [SerializeField] private Button rightButton;

    [SerializeField] private Button fireButton;

    // Local cursor position, starting at the grid center.
    private Vector2Int _cursorPos = new Vector2Int(1, 1);

    private void OnEnable()
    {
        GameEvents.OnPhaseChanged += HandlePhaseChanged;
        GameEvents.OnMinefieldUpdated += HandleMinefieldStart;

        // Event subscriptions above stay active even when buttons are missing, so phase and
        // minefield resets still apply.
        if (upButton == null || downButton == null || leftButton == null || rightButton == null || fireButton == null)
        {
            Debug.LogError($"CombatInputHandler on '{gameObject.name}': one or more arrow/fire buttons are unassigned in the Inspector");
            return;
        }

        // Clearing first keeps each enable from stacking another copy of the same listener.
        upButton.onClick.RemoveAllListeners();
        downButton.onClick.RemoveAllListeners();
        leftButton.onClick.RemoveAllListeners();
        rightButton.onClick.RemoveAllListeners();
        fireButton.onClick.RemoveAllListeners();

        // The up/down buttons use flipped grid directions.
        upButton.onClick.AddListener(() => Move(Vector2Int.down));
        downButton.onClick.AddListener(() => Move(Vector2Int.up));
        leftButton.onClick.AddListener(() => Move(Vector2Int.left));
        rightButton.onClick.AddListener(() => Move(Vector2Int.right));
        fireButton.onClick.AddListener(() => GameEvents.OnFirePressed?.Invoke());
    }

    private void OnDisable()
    {
        GameEvents.OnPhaseChanged -= HandlePhaseChanged;
        GameEvents.OnMinefieldUpdated -= HandleMinefieldStart;
    }

    private void Update()
    {
        if (Keyboard.current == null) return;

        // W and S follow the same flipped mapping as the on-screen up/down buttons.
        if (Keyboard.current.wKey.wasPressedThisFrame)
            Move(Vector2Int.down);

        if (Keyboard.current.sKey.wasPressedThisFrame)
            Move(Vector2Int.up);

        if (Keyboard.current.aKey.wasPressedThisFrame)
            Move(Vector2Int.left);

        if (Keyboard.current.dKey.wasPressedThisFrame)
            Move(Vector2Int.right);
    }

    private void HandlePhaseChanged(CombatPhase phase)
    {
        // Any phase change, including entering or leaving the player's attack, recenters the cursor
        // to (1,1).
        _cursorPos = new Vector2Int(1, 1);
    }

    private void HandleMinefieldStart(List<Vector2Int> mines, Vector2Int start, Vector2Int goal)
    {
        // Snap to the minefield's start position.
        _cursorPos = start;
    }

    private void Move(Vector2Int direction)
    {
        // Without a CombatManager the move is dropped before clamping, so the cursor keeps its old
        // position.
        if (CombatManager.Instance == null)
        {
            Debug.LogWarning("CombatInputHandler: CombatManager.Instance is null, ignoring move input");
            return;
        }

        // Each axis is clamped to 0..2, so a move off the edge leaves that axis unchanged; from
        // (2,1), right gives (2,1) again.
        _cursorPos = new Vector2Int(
            Mathf.Clamp(_cursorPos.x + direction.x, 0, 2),
            Mathf.Clamp(_cursorPos.y + direction.y, 0, 2)
        );

        // The phase is read at move time, so a reset cursor goes to whichever target the current
        // phase selects.
        if (CombatManager.Instance.CurrentPhase == CombatPhase.PlayerAttack)
            CombatManager.Instance.UpdatePlayerCursor(_cursorPos);
        else
            CombatManager.Instance.UpdatePlayerGridPosition(_cursorPos);
    }
}
