/*
 * Static delegate fields let managers signal each other without holding references. Senders use
 * ?.Invoke, so an event with no listeners does nothing. Receivers attach with += in OnEnable and
 * detach with -= in OnDisable. Because the fields are static, a subscription stays until it is
 * removed.
 */
using UnityEngine;

public class GameEvents : MonoBehaviour
{
    public static System.Action<CharacterStats> OnStatsChanged;
    public static System.Action OnGenerateCharacter;
    public static System.Action<EnemyData> OnEnemyEncountered;
    public static System.Action OnEncounterConfirmed;
    public static System.Action OnShopEncountered;
    public static System.Action OnFlee;
    public static System.Action OnFoodConsumed;
    public static System.Action OnNoFoodAvailable;

    // Combat
    public static System.Action<EnemyData> OnCombatStarted;
    /// <summary>
    /// EnemyAI restarts its dodge or aim loop on every value raised here.
    /// </summary>
    public static System.Action<CombatPhase> OnPhaseChanged;
    public static System.Action<float> OnTimerUpdated;
    public static System.Action OnCountdownStarted;
    /// <summary>
    /// The bool tells whether the player won; the deck reclaim and the AI shutdown both listen
    /// here.
    /// </summary>
    public static System.Action<bool> OnCombatEnded;
    public static System.Action<Vector2Int> OnPlayerCursorMoved;
    public static System.Action<Vector2Int> OnPlayerMoved;
    public static System.Action<Vector2Int> OnEnemyMoved;
    public static System.Action<Vector2Int> OnEnemyReticleMoved;
    /// <summary>
    /// Carries CombatManager's enemy pattern after each reticle move.
    /// </summary>
    public static System.Action<System.Collections.Generic.List<Vector2Int>> OnPatternUpdated;
    public static System.Action<System.Collections.Generic.List<Vector2Int>, Vector2Int, Vector2Int> OnMinefieldUpdated;
    public static System.Action<System.Collections.Generic.List<Vector2Int>, System.Collections.Generic.List<Vector2Int>> OnMinefieldBlinkSetup;
    public static System.Action<bool> OnMinefieldBlink;
    public static System.Action<bool> OnShowResult;
    public static System.Action OnHideResult;
    public static System.Action<int> OnEnemyDamaged;
    public static System.Action<int> OnPlayerDamaged;
    /// <summary>
    /// RefreshHand passes its live hand list here.
    /// </summary>
    public static System.Action<System.Collections.Generic.List<ItemData>> OnHandDealt;
    public static System.Action<ItemData> OnAbilitySelected;
    public static System.Action OnFirePressed;
    public static System.Action<EnemyData, int> OnLootAwarded;
    public static System.Action OnPlayerDied;
    public static System.Action<int> OnTabChanged;
    public static System.Action<ItemData, ItemData> OnItemMerged;
    public static System.Action<int> OnExpGained;
}
