using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Item")]
public class ItemData : ScriptableObject
{
    [Header("General")]
    public string id;                   // stable key for save/load + lookup
    public ItemType itemType;
    public string itemName;
    public Sprite icon;
    public string description;
    public int price;
    public int sellPrice;
    /// <summary>
    /// The Inspector limits this to the 0 to 1 range.
    /// </summary>
    [Range(0f, 1f)]
    public float rarityWeight;
    [Header("Consumable")]
    public int hpRestore;
    public int manaRestore;
    public int hungerRestore;

    [Header("Weapon")]
    public int attackBonus;
    public int defenseBonus;

    [Header("Ability")]
    public int damage;
    public int manaCost;
    /// <summary>
    /// Offsets used by ability items.
    /// </summary>
    public List<Vector2Int> targetPattern;


    // Item this one turns into once mergeCount copies are held.
    public ItemData mergeResult;

    [Header("Consume Behavior")]
    public ConsumeUse consumeUse = ConsumeUse.Heal;
    public EnemyData bossToSummon;   // used when consumeUse == SummonBoss

    // Convenience checks so other scripts don't each write their own switch.
    public bool IsConsumable => itemType == ItemType.Consumable;
    public bool IsWeapon => itemType == ItemType.Weapon;
    public bool IsArmor => itemType == ItemType.Armor;
    public bool IsAbility => itemType == ItemType.Ability;

    public ItemData GetNextLevel()
    {
        return this;
    }
    public enum ConsumeUse
    {
        Heal,
        SummonBoss,
        None
    }
    public enum ItemType
    {
        Consumable,
        Weapon,
        Armor,
        Ability
    }

    [Header("Merging")]
    public int mergeCount = 3;
}
