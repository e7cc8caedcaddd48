/*
 * Holds the player's ability cards as references in four lists: deck, hand, discard pile and an
 * ability inventory outside the deck. Awake and ResetForNewCharacter seed the deck and inventory
 * from serialized starting lists, and LoadFromSave rebuilds them from saved ids. DealHand and
 * RefreshHand draw from the front of the shuffled deck, DiscardUsedCard moves played cards to
 * discard, and the combat-ended event returns hand and discard to the deck. Adding an ability runs
 * CheckMerge, which consumes copies and passes the merge to TabManager.EnqueueMerge.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DeckManager : MonoBehaviour
{
    public static DeckManager Instance { get; private set; }

    [Header("Starting Data")]
    [SerializeField] private List<ItemData> startingDeck = new List<ItemData>();
    [SerializeField] private List<ItemData> startingAbilityInventory = new List<ItemData>();

    /// <summary>
    /// CanAddCardToDeck caps the deck at 20 entries and at 4 references to one ItemData; each draw
    /// takes up to 5 cards.
    /// </summary>
    private const int DeckSize = 20;
    private const int HandSize = 5;
    private const int MaxCopiesPerCard = 4;

    private List<ItemData> _deck = new List<ItemData>();
    private List<ItemData> _hand = new List<ItemData>();
    private List<ItemData> _discard = new List<ItemData>();
    private List<ItemData> _abilityInventory = new List<ItemData>();

    private void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        _deck.AddRange(startingDeck);
        _abilityInventory.AddRange(startingAbilityInventory);
    }

    private void OnEnable()  { GameEvents.OnCombatEnded += HandleCombatEnded; }
    private void OnDisable() { GameEvents.OnCombatEnded -= HandleCombatEnded; }

    /// <summary>
    /// Returns the live list, so changes made by callers change the deck itself.
    /// </summary>
    public List<ItemData> GetDeck() { return _deck; }

    public List<ItemData> GetAbilityInventory() { return _abilityInventory; }

    public void LoadFromSave(SaveData data, ItemDatabase db)
    {
        if (data == null || db == null)
        {
            Debug.LogError("DeckManager.LoadFromSave: data or db is null; keeping current deck.");
            return;
        }
        _deck.Clear();
        _hand.Clear();
        _discard.Clear();
        _abilityInventory.Clear();
        // Unresolved ids are skipped, since Unity's bool conversion is false for a null object;
        // loaded cards get no size or copy checks.
        foreach (string id in data.deck)
        {
            ItemData card = db.GetById(id);
            if (card) _deck.Add(card);
        }
        foreach (string id in data.abilityInventory)
        {
            ItemData card = db.GetById(id);
            if (card) _abilityInventory.Add(card);
        }
    }

    public void AddToAbilityInventory(ItemData ability)
    {
        if (ability == null || !ability.IsAbility) return;
        _abilityInventory.Add(ability);
        CheckMerge(ability);
    }

    public bool CanAddCardToDeck(ItemData card)
    {
        if (card == null || !card.IsAbility) return false;
        return _deck.Count < DeckSize && _deck.Count(c => c == card) < MaxCopiesPerCard;
    }

    public void AddCardToDeck(ItemData card)
    {
        if (!CanAddCardToDeck(card)) return;
        _deck.Add(card);
        _abilityInventory.Remove(card);
    }

    public void RemoveCardFromDeck(ItemData card)
    {
        if (!_deck.Contains(card)) return;
        _deck.Remove(card);
        _abilityInventory.Add(card);
    }

    public void CheckMerge(ItemData item)
    {
        if (item == null || item.mergeResult == null) return;

        // Safety guard: mergeCount must be at least 1 (count 0 would produce a
        // free merge that can cascade into an infinite loop). Treat 0 as invalid.
        if (item.mergeCount <= 0) return;

        // Copies in the deck and the inventory count together. For example, mergeCount 3 with one
        // copy in the deck and two in the inventory gives 3; the loop removes the deck copy first,
        // then both inventory copies, and leaves any extras.
        int totalCount = _deck.Count(x => x == item) + _abilityInventory.Count(x => x == item);
        if (totalCount >= item.mergeCount)
        {
            int consumed = 0;
            while (consumed < item.mergeCount)
            {
                if (_deck.Remove(item)) { consumed++; continue; }
                if (_abilityInventory.Remove(item)) { consumed++; continue; }
                break; // shouldn't happen given the totalCount check
            }

            // AddToAbilityInventory skips results that are not abilities and runs CheckMerge on
            // the result itself, so merges can chain through successive mergeResult items.
            AddToAbilityInventory(item.mergeResult);
            TriggerMerge(item);
            CheckMerge(item.mergeResult);
        }
    }

    private void TriggerMerge(ItemData item)
    {
        if (TabManager.Instance == null)
        {
            Debug.LogWarning("DeckManager: TabManager.Instance is null; merge popup skipped.");
            return;
        }
        TabManager.Instance.EnqueueMerge(item, item.mergeResult);
    }

    public void ResetForNewCharacter()
    {
        _deck.Clear();
        _hand.Clear();
        _discard.Clear();
        _abilityInventory.Clear();
        _deck.AddRange(startingDeck);
        _abilityInventory.AddRange(startingAbilityInventory);
    }

    public List<ItemData> GetHand() { return _hand; }

    public List<ItemData> DealHand()
    {
        // Returning the old hand before shuffling keeps its cards in the deck; unlike RefreshHand,
        // no OnHandDealt is raised here.
        foreach (ItemData card in _hand)
            _deck.Add(card);
        _hand.Clear();

        ShuffleDeck();
        DrawCards(HandSize);

        // Return a snapshot so the caller keeps its own independent copy
        return new List<ItemData>(_hand);
    }

    public void DiscardUsedCard(ItemData card)
    {
        if (!_hand.Contains(card)) return;
        _hand.Remove(card);
        _discard.Add(card);
    }

    private void HandleCombatEnded(bool playerWon)
    {
        // Always reclaim all hand and discarded cards back into the deck
        foreach (ItemData card in _hand)
            _deck.Add(card);
        foreach (ItemData card in _discard)
            _deck.Add(card);
        _hand.Clear();
        _discard.Clear();
    }

    public void RefreshHand()
    {
        // Discard is shuffled back only when fewer than 5 cards remain; for example, 3 in the deck
        // and 8 in discard make an 11-card deck before 5 are drawn.
        _discard.AddRange(_hand);
        _hand.Clear();

        if (_deck.Count < HandSize)
        {
            _deck.AddRange(_discard);
            _discard.Clear();
            ShuffleDeck();
        }

        DrawCards(HandSize);
        GameEvents.OnHandDealt?.Invoke(_hand);
    }

    private void DrawCards(int count)
    {
        // Takes from index 0; an emptied deck leaves the hand short of count.
        for (int i = 0; i < count && _deck.Count > 0; i++)
        {
            _hand.Add(_deck[0]);
            _deck.RemoveAt(0);
        }
    }

    private void ShuffleDeck()
    {
        for (int i = _deck.Count - 1; i > 0; i--)
        {
            // The int overload of Random.Range excludes its max, so j lies in 0..i and a card may
            // stay where it is.
            int j = Random.Range(0, i + 1);
            (_deck[i], _deck[j]) = (_deck[j], _deck[i]);
        }
    }
}
