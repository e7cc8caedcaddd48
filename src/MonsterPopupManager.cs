/*
 * Sets the Monster tab's title and the Flee button's visibility from CombatManager's current enemy
 * each time the tab is enabled. Fight goes to CombatManager; Flee ends the encounter and switches
 * tabs. An enemy counts as a boss only when it exists and canFlee is false. With no enemy, the
 * title reads Monster and Flee stays visible.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script for the Monster tab prefab. Shows Boss/Monster title and wires Fight/Flee buttons.
/// Attach to MonsterTab container root.
/// </summary>
public class MonsterPopupManager : MonoBehaviour
{
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private Button fightButton;
    [SerializeField] private Button fleeButton;

    private void Awake()
    {
        // Handlers are attached once here, not in OnEnable, so enabling the tab repeatedly does
        // not add more.
        if (fightButton != null)
        {
            fightButton.onClick.RemoveAllListeners();
            fightButton.onClick.AddListener(OnFightPressed);
        }

        if (fleeButton != null)
        {
            fleeButton.onClick.RemoveAllListeners();
            fleeButton.onClick.AddListener(OnFleePressed);
        }
    }

    /// <summary>
    /// This reruns on every activation, so the title reflects the enemy at the moment the tab is
    /// shown, not later changes.
    /// </summary>
    private void OnEnable()
    {
        var enemy = CombatManager.Instance?._currentEnemy;
        bool isBoss = enemy != null && !enemy.canFlee;

        if (titleText != null)
        {
            titleText.text = isBoss ? "Boss" : "Monster";
        }

        // Hide Flee button for bosses; show otherwise
        if (fleeButton != null)
        {
            // This condition is the exact complement of isBoss, so Flee is hidden only when the
            // title reads Boss.
            fleeButton.gameObject.SetActive(enemy == null || enemy.canFlee);
        }
    }

    private void OnFightPressed()
    {
        if (CombatManager.Instance == null)
        {
            Debug.LogWarning($"[MonsterPopupManager] {name}: CombatManager.Instance is null, cannot confirm fight.");
            return;
        }

        CombatManager.Instance.ConfirmFight();
    }

    private void OnFleePressed()
    {
        // Bosses cannot be fled from
        var enemy = CombatManager.Instance?._currentEnemy;
        // The boss check is repeated at press time because the button is only hidden during
        // OnEnable.
        if (enemy != null && !enemy.canFlee)
        {
            return;
        }

        // Ending the encounter and switching tabs are independent. If either manager is missing,
        // only a warning is logged and the other step still runs.
        if (EncounterManager.Instance != null)
        {
            EncounterManager.Instance.EndEncounter();
        }
        else
        {
            Debug.LogWarning($"[MonsterPopupManager] {name}: EncounterManager.Instance is null, cannot end encounter.");
        }

        if (TabManager.Instance != null)
        {
            TabManager.Instance.SetTab(0);
        }
        else
        {
            Debug.LogWarning($"[MonsterPopupManager] {name}: TabManager.Instance is null, cannot switch tab.");
        }
    }
}
