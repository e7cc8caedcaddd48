using System.Collections.Generic;
using UnityEngine;

// Every ItemData lives in `allItems`, one flat list filled in the Inspector.
// Keep it updated when adding items.
[CreateAssetMenu(menuName = "Game/Item Database")]
public class ItemDatabase : ScriptableObject
{
    public List<ItemData> allItems = new List<ItemData>();

    private Dictionary<string, ItemData> _byId;

    /// <summary>
    /// Index the flat list by `id` for fast lookup. Called the first time GetById is used,
    /// so the list needs filling in the Inspector, not here.
    /// </summary>
    public void BuildLookup()
    {
        // Rebuilt from scratch each call, so calling it again picks up edits to allItems.
        _byId = new Dictionary<string, ItemData>();
        foreach (ItemData item in allItems)
        {
            // Null entries and blank ids are left out, so those items can never be found by id.
            if (item == null || string.IsNullOrWhiteSpace(item.id)) continue;

            // On duplicate ids the first entry in the list wins and later ones are only logged.
            if (!_byId.ContainsKey(item.id))
                _byId.Add(item.id, item);
            else
                Debug.LogWarning($"ItemDatabase: duplicate id '{item.id}' on {item.name}");
        }
    }

    /// <summary>
    /// Return the ItemData for an id, null if not found. Lazily builds the lookup on first call.
    /// </summary>
    public ItemData GetById(string id)
    {
        // The index is built once; entries added to allItems afterwards are not found until
        // BuildLookup runs again.
        if (_byId == null) BuildLookup();

        // Blank ids return null before any lookup, since blank ids are never indexed.
        if (string.IsNullOrWhiteSpace(id)) return null;
        _byId.TryGetValue(id, out ItemData item);
        return item;
    }
}
