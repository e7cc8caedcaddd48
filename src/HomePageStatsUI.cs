/*
 * Writes eight CharacterStats values into text fields. The fields refresh on enable from
 * CharacterManager and on each OnStatsChanged event while enabled.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Populates the HomePage <c>stats</c> panel with the player's current stats.
/// Subscribes to <see cref="GameEvents.OnStatsChanged"/> so the panel updates
/// any time stats change during battle, level-up, equip swaps, etc.
/// </summary>
public class HomePageStatsUI : MonoBehaviour
{
    [Header("Stat Text Fields")]
    public TextMeshProUGUI maxHPText;
    public TextMeshProUGUI maxMagicText;
    public TextMeshProUGUI moneyText;
    public TextMeshProUGUI attackText;
    public TextMeshProUGUI defenseText;
    public TextMeshProUGUI levelText;
    public TextMeshProUGUI xpText;
    public TextMeshProUGUI xpToNextLevelText;

    private void OnEnable()
    {
        GameEvents.OnStatsChanged += HandleStatsChanged;
        // Events raised while the panel was disabled were missed, so the current stats are pulled
        // once on enable.
        if (CharacterManager.Instance != null && CharacterManager.Instance.Stats != null)
            HandleStatsChanged(CharacterManager.Instance.Stats);
    }

    private void OnDisable()
    {
        // Unsubscribing keeps the static event from calling this panel while it is disabled.
        GameEvents.OnStatsChanged -= HandleStatsChanged;
    }

    private void HandleStatsChanged(CharacterStats stats)
    {
        if (stats == null) return;
        // Each field is optional. Unassigned fields are skipped, so a panel can show any subset of
        // the stats.
        if (maxHPText          != null) maxHPText.text          = $"{stats.maxHP}";
        if (maxMagicText       != null) maxMagicText.text       = $"{stats.maxMagic}";
        if (moneyText          != null) moneyText.text          = $"{stats.money}";
        if (attackText         != null) attackText.text         = stats.attack.ToString();
        if (defenseText        != null) defenseText.text        = stats.defense.ToString();
        if (levelText          != null) levelText.text          = $"{stats.level}";
        if (xpText             != null) xpText.text             = $"{stats.currentXP}";
        if (xpToNextLevelText  != null) xpToNextLevelText.text  = $"{stats.xpToNextLevel}";
    }
}
