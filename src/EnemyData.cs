using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AttackPattern
{
    public List<Vector2Int> offsets;
}

[CreateAssetMenu(menuName = "Game/Enemy Data")]
public class EnemyData : ScriptableObject
{
    [Header("Identity")]
    public string enemyName;
    public Sprite portrait;

    [Header("Stats")]
    public int maxHP;
    public int attack;
    public int defense;

    [Header("Movement")]
    public Vector2Int speedRange = new Vector2Int(1, 3);
    public EnemyType type;
    public List<AttackPattern> attackPatterns;

    [Header("Loot")]
    public int xpReward;
    public int minCoins;
    public int maxCoins;
    public List<ItemData> possibleDrops;
    /// <summary>
    /// Probability from 0 to 1, so 0.8 means an 80% chance.
    /// </summary>
    [Range(0f, 1f)] public float dropChance = 0.8f;
    public bool canFlee = true;

    [Header("Boss")]
    // Boss-kind-specific combat behavior (e.g. Minefield) is selected here —
    // every boss is its own EnemyData asset, so this flag is what makes one of
    // them behave like a Minefield boss instead of an ordinary battle.
    public CombatStyle combatStyle;

    // Only meaningful for CombatStyle.Minefield — references minefield
    // patterns by ID rather than duplicating per-enemy serialized data.
    public int[] minePatternIds;
}
