using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game data of scene.md: items, enemies and tiers, the plainest that reaches every branch.
/// </summary>
public class GameData
{
    public readonly Dictionary<string, ItemData> Items = new Dictionary<string, ItemData>();
    public readonly ItemDatabase Database = ScriptableObject.CreateInstance<ItemDatabase>();
    public EnemyData Slime, Bat, Wolf, Golem, Dragon;
    public EncounterManager.EncounterTier[] Tiers;

    public GameData()
    {
        Golem = Enemy("Mine Golem", 10, 2, 1, EnemyType.Normal, 30, 10, 20, 1f);
        Golem.combatStyle = CombatStyle.Minefield;
        Golem.minePatternIds = new[] { 0, 4, 9, 13 };
        Golem.canFlee = false;

        ItemData hiPotion = Consumable("hi_potion", "Hi-Potion", "Restores 5 HP.", 15, 0.3f, ItemData.ConsumeUse.Heal);
        hiPotion.hpRestore = 5;
        ItemData potion = Consumable("potion", "Potion", "Restores 2 HP.", 5, 0.8f, ItemData.ConsumeUse.Heal);
        potion.hpRestore = 2;
        potion.mergeResult = hiPotion;
        Consumable("ether", "Ether", "Restores 3 magic.", 8, 0.6f, ItemData.ConsumeUse.Heal).manaRestore = 3;
        Consumable("bread", "Bread", "Restores 5 hunger.", 4, 0.9f, ItemData.ConsumeUse.Heal).hungerRestore = 5;
        Consumable("pebble", "Pebble", "Just a pebble.", 1, 0.5f, ItemData.ConsumeUse.None);
        Consumable("horn", "Golem Horn", "Summons the Mine Golem.", 30, 0.1f, ItemData.ConsumeUse.SummonBoss).bossToSummon = Golem;

        ItemData ironSword = Item("iron_sword", "Iron Sword", ItemData.ItemType.Weapon, "Attack +3, defense +1.", 40, 0.2f);
        ironSword.attackBonus = 3;
        ironSword.defenseBonus = 1;
        ItemData sword = Item("sword", "Wooden Sword", ItemData.ItemType.Weapon, "Attack +1.", 10, 0.7f);
        sword.attackBonus = 1;
        sword.mergeResult = ironSword;
        Item("armor", "Leather Armor", ItemData.ItemType.Armor, "Defense +1.", 12, 0.6f).defenseBonus = 1;

        ItemData strikePlus = Ability("strike_plus", "Strike+", 2, 0, 20, 0.3f, new Vector2Int(0, 0));
        Ability("strike", "Strike", 1, 0, 6, 0.8f, new Vector2Int(0, 0)).mergeResult = strikePlus;
        Ability("cross", "Cross", 1, 1, 12, 0.5f, new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(-1, 0),
            new Vector2Int(0, 1), new Vector2Int(0, -1));
        Ability("fireball", "Fireball", 3, 3, 25, 0.2f, new Vector2Int(0, 0), new Vector2Int(1, 0), new Vector2Int(0, 1),
            new Vector2Int(1, 1));

        Golem.possibleDrops = new List<ItemData> { ironSword };
        Slime = Enemy("Slime", 3, 1, 0, EnemyType.Normal, 5, 2, 4, 0.8f, "potion", "sword", "strike");
        Slime.attackPatterns = new List<AttackPattern> { Pattern(new Vector2Int(0, 0)) };
        Bat = Enemy("Bat", 4, 2, 0, EnemyType.Evasive, 8, 3, 6, 0.5f, "ether", "cross");
        Bat.attackPatterns = new List<AttackPattern>
        {
            Pattern(new Vector2Int(0, 0), new Vector2Int(1, 0)),
            Pattern(new Vector2Int(0, 0), new Vector2Int(0, 1)),
        };
        Wolf = Enemy("Wolf", 8, 3, 1, EnemyType.Normal, 15, 5, 9, 0.8f, "armor", "fireball");
        Dragon = Enemy("Dragon", 30, 5, 2, EnemyType.Evasive, 100, 50, 100, 0f);
        Dragon.canFlee = false;

        Tiers = new[]
        {
            new EncounterManager.EncounterTier { minLevel = 1, maxLevel = 4, enemyPool = new[] { Slime, Bat }, bossPool = new[] { Golem } },
            new EncounterManager.EncounterTier { minLevel = 5, maxLevel = 10, enemyPool = new[] { Bat, Wolf }, bossPool = new[] { Golem } },
        };
    }

    public List<ItemData> List(params string[] ids)
    {
        var list = new List<ItemData>();
        foreach (string id in ids) list.Add(Items[id]);
        return list;
    }

    public static Sprite Placeholder(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.RGBA32, false), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = name;
        return sprite;
    }

    private ItemData Item(string id, string itemName, ItemData.ItemType type, string description, int price, float rarity)
    {
        ItemData item = ScriptableObject.CreateInstance<ItemData>();
        item.name = id;
        item.id = id;
        item.itemName = itemName;
        item.itemType = type;
        item.description = description;
        item.price = price;
        item.sellPrice = price / 2;
        item.rarityWeight = rarity;
        item.icon = Placeholder(id + "_icon");
        Items[id] = item;
        Database.allItems.Add(item);
        return item;
    }

    private ItemData Consumable(string id, string itemName, string description, int price, float rarity, ItemData.ConsumeUse use)
    {
        ItemData item = Item(id, itemName, ItemData.ItemType.Consumable, description, price, rarity);
        item.consumeUse = use;
        return item;
    }

    private ItemData Ability(string id, string itemName, int damage, int cost, int price, float rarity, params Vector2Int[] pattern)
    {
        ItemData item = Item(id, itemName, ItemData.ItemType.Ability,
            $"Deals attack + {damage} on its pattern for {cost} magic.", price, rarity);
        item.damage = damage;
        item.manaCost = cost;
        item.targetPattern = new List<Vector2Int>(pattern);
        return item;
    }

    private EnemyData Enemy(string enemyName, int hp, int attack, int defense, EnemyType type, int xp, int minCoins,
        int maxCoins, float dropChance, params string[] drops)
    {
        EnemyData enemy = ScriptableObject.CreateInstance<EnemyData>();
        enemy.name = enemyName;
        enemy.enemyName = enemyName;
        enemy.portrait = Placeholder(enemyName + "_portrait");
        enemy.maxHP = hp;
        enemy.attack = attack;
        enemy.defense = defense;
        enemy.type = type;
        enemy.attackPatterns = new List<AttackPattern>();
        enemy.xpReward = xp;
        enemy.minCoins = minCoins;
        enemy.maxCoins = maxCoins;
        enemy.dropChance = dropChance;
        enemy.possibleDrops = List(drops);
        return enemy;
    }

    private static AttackPattern Pattern(params Vector2Int[] offsets)
        => new AttackPattern { offsets = new List<Vector2Int>(offsets) };
}
