/*
 * Builds a random shop stock each time the shop-encounter event fires. Item slots and a random
 * number of ability slots are filled by weighted picks from the pool, and the weights shift toward
 * rarer entries as the player's level rises. The result is sorted by name, and other code reads or
 * trims it through GetStock and RemoveFromStock.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopManager : MonoBehaviour
{
    [Header("Shop Pool")]
    [SerializeField] private List<ItemData> shopPool = new();

    [Header("Shop Settings")]
    [SerializeField] private int itemSlots = 10;   
    [SerializeField] private int maxAbilities = 5;  
    [SerializeField] private int minAbilities;  

    [Header("Rarity Skew")]
    [SerializeField] private float rarityBiasPerLevel = 0.055f; // Skew higher tiers to appear with more frequency on higher levels.

    private List<ItemData> _currentStock = new();

    public static ShopManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null) {Destroy(gameObject); return;}
        Instance = this;
    }

    private void OnEnable() => GameEvents.OnShopEncountered += GenerateShop;
    private void OnDisable() => GameEvents.OnShopEncountered -= GenerateShop;

    public void GenerateShop()
    {
        _currentStock.Clear();

        // Skew per lvl.
        float bias = Mathf.Clamp(((CharacterManager.Instance != null ? CharacterManager.Instance.Stats.level : 1) - 1) * rarityBiasPerLevel, 0f, 0.5f);

        var itemsAvailable = shopPool.Where(x => x != null && !x.IsAbility).ToList();
        var abilitiesAvailable = shopPool.Where(x => x != null && x.IsAbility).ToList();

        // Item Slots
         for (int i = 0; i < itemSlots && itemsAvailable.Count > 0; i++)
        {
            // Picks are with replacement, so the same item can appear more than once.
            var chosen = PickWeighted(itemsAvailable, bias);
            if (chosen != null) _currentStock.Add(chosen);
        }

        // Ability Slots

        int saleAbilities = Random.Range(minAbilities, maxAbilities + 1);
        for (int i = 0; i < saleAbilities && abilitiesAvailable.Count > 0; i++)
        {
            var chosen = PickWeighted(abilitiesAvailable, bias);
            if (chosen != null) _currentStock.Add(chosen);
        }

        _currentStock = _currentStock.OrderBy(x => x.itemName).ToList();

    }

    private ItemData PickWeighted(List<ItemData> pool, float bias)
    {
        if (pool == null || pool.Count == 0) return null;

        // This moves weight w toward 1−w. For w = 0.2 and bias 0.22, the result is 0.2 + 0.22 ×
        // 0.6 = 0.332. At bias 0.5 every weight becomes 0.5, so the pick is uniform.
        float Effective(ItemData x) => Mathf.Lerp(x.rarityWeight, 1f - x.rarityWeight, bias);
        float total = pool.Sum(Effective);
        // A total of zero or less falls back to a uniform pick.
        if (total <= 0f) return pool[Random.Range(0, pool.Count)];

        float roll = Random.Range(0f, total);
        float accum = 0f;
        foreach (var item in pool)
        {
            accum += Effective(item);
            if (roll <= accum) return item;
        }
        // Covers a roll that float rounding leaves just above the final sum.
        return pool[^1];
    }

    /// <summary>
    /// Returns the live list, so changes the caller makes alter the stock. RemoveFromStock removes
    /// only the first matching entry.
    /// </summary>
    public List<ItemData> GetStock() => _currentStock;

    public void RemoveFromStock(ItemData item) => _currentStock.Remove(item);
}
