/*
 * Checks the game's rules, branches and error paths through the Play harness. Each test starts a
 * fresh game in its own temporary folder with `using var play`. It arranges state by calling the
 * managers' Instance singletons directly or by setting private fields through Play.Set, then
 * drives UI commands with play.Do and checks the printed text, stats, tab index or item lists.
 * Fights go through Play.Fight, PlayerTurn and EnemyTurn, whose waits cover the countdowns and
 * result delays. Disposing each Play asserts that no exception was logged and unloads the engine,
 * and parallel runs are disabled because the managers share static state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void LevelUpsCarryTheXpOverAndStopAtTenWhereXpIsDiscarded()
    {
        using var play = new Play();
        // From the new character, 25 XP carries across two level-ups: the test expects level 3
        // with 0 XP left over, 22 XP needed for the next level, and max HP and magic of 7.
        CharacterManager.Instance.GainXP(25);
        Assert.Equal((3, 0, 22, 7, 7), (play.Stats.level, play.Stats.currentXP, play.Stats.xpToNextLevel, play.Stats.maxHP, play.Stats.maxMagic));
        // A huge grant must stop at level 10 with current XP zeroed rather than piling up.
        CharacterManager.Instance.GainXP(100000);
        Assert.Equal((10, 0), (play.Stats.level, play.Stats.currentXP));
        // At the cap any further XP is discarded, so the pair stays (10, 0).
        CharacterManager.Instance.GainXP(5);
        Assert.Equal((10, 0), (play.Stats.level, play.Stats.currentXP));
    }

    [Fact]
    public void AMergedWeaponStaysEquipped()
    {
        using var play = new Play();
        // With one sword equipped and two more added, the equipped weapon itself must become
        // iron_sword, and the weapon list must hold only that one.
        CharacterManager.Instance.EquipWeapon(Play.Data.Items["sword"]);
        InventoryManager.Instance.AddItem(Play.Data.Items["sword"]);
        InventoryManager.Instance.AddItem(Play.Data.Items["sword"]);
        string popup = play.Do("show");
        Assert.Contains("OldName: \"Wooden Sword\"", popup);
        Assert.Contains("NewName: \"Iron Sword\"", popup);
        Assert.Equal("iron_sword", CharacterManager.Instance.EquippedWeapon.id);
        Assert.Equal((4, 1), (play.Stats.attack, play.Stats.defense));
        Assert.Equal(new[] { "iron_sword" }, InventoryManager.Instance.GetWeapons().Select(i => i.id));
    }

    [Fact]
    public void MergesChainAndTheirPopupsComeOneAfterAnother()
    {
        using var play = new Play();
        // Making hi_potion merge into ether sets up a chain: with two hi_potions already held, a
        // potion merge that yields a third one cascades.
        Play.Data.Items["hi_potion"].mergeResult = Play.Data.Items["ether"];
        InventoryManager.Instance.AddItem(Play.Data.Items["hi_potion"]);
        InventoryManager.Instance.AddItem(Play.Data.Items["hi_potion"]);
        // Opening the Deck tab first lets the last check prove that closing the final popup
        // returns to the tab that was open, index 2.
        play.Do("click Deck");
        InventoryManager.Instance.AddItem(Play.Data.Items["potion"]);
        Assert.Contains("OldName: \"Potion\"", play.Do("show"));
        // Both merges are already applied to the inventory, although only the first popup has been
        // shown.
        Assert.Equal(new[] { "bread", "ether" }, InventoryManager.Instance.GetConsumables().Select(i => i.id));
        string next = play.Do("click Close", "show");
        Assert.Contains("OldName: \"Hi-Potion\"", next);
        Assert.Contains("NewName: \"Ether\"", next);
        play.Do("click Close");
        Assert.Equal(2, play.Tab);
    }

    [Fact]
    public void AnEncounterOverTheMergePopupLeavesALaterMergeItsPopup()
    {
        using var play = new Play();
        play.Only(Play.Data.Slime);
        ItemData sword = Play.Data.Items["sword"];
        // Adding two swords starts a merge and leaves its popup, tab 10, showing.
        for (int i = 0; i < 2; i++) InventoryManager.Instance.AddItem(sword);
        Assert.Equal(10, play.Tab);
        while (play.Tab == 10) play.Do("wait 10");
        play.Do("click Flee");
        // After fleeing, three more swords cause a new merge, which must still get its own popup
        // even though the earlier popup was interrupted.
        for (int i = 0; i < 3; i++) InventoryManager.Instance.AddItem(sword);
        Assert.Contains("NewName: \"Iron Sword\"", play.Do("show"));
        Assert.Equal(10, play.Tab);
    }

    [Fact]
    public void CardsMergeAcrossTheDeckAndTheAbilityInventoryDeckCopiesFirst()
    {
        using var play = new Play();
        // The expected lists show strikes taken from both the deck and the ability inventory, with
        // the Strike+ result landing in the ability inventory.
        DeckManager.Instance.AddToAbilityInventory(Play.Data.Items["strike"]);
        Assert.Equal(new[] { "strike", "cross", "cross" }, DeckManager.Instance.GetDeck().Select(i => i.id));
        Assert.Equal(new[] { "fireball", "strike", "strike", "strike_plus" }, DeckManager.Instance.GetAbilityInventory().Select(i => i.id));
        Assert.Contains("NewName: \"Strike+\"", play.Do("show"));
    }

    [Fact]
    public void AMergeInAFightWaitsUntilTheLootIsClosed()
    {
        using var play = new Play();
        // The potion drop completes a potion merge at once, so hi_potion is already held while the
        // loot popup, tab 11, stays up.
        play.WinDropping("potion");
        Assert.Equal(11, play.Tab);
        Assert.Equal(new[] { "bread", "hi_potion" }, InventoryManager.Instance.GetConsumables().Select(i => i.id));
        // The merge popup and its sound wait for the loot to close: closing it plays sfxMerge and
        // moves to tab 10, and closing that returns to tab 0.
        Assert.Contains("[Sound] sfxMerge", play.Do("click Close"));
        Assert.Equal(10, play.Tab);
        play.Do("click Close");
        Assert.Equal(0, play.Tab);
    }

    [Fact]
    public void AnAbilityDropGoesToTheAbilityInventory()
    {
        using var play = new Play();
        play.WinDropping("fireball");
        // The dropped fireball joins the one the character starts with, making two.
        Assert.Equal(2, DeckManager.Instance.GetAbilityInventory().Count(i => i.id == "fireball"));
        // The item lists must still total 5, so the card landed only in the ability inventory.
        Assert.Equal(5, InventoryManager.Instance.GetConsumables().Count + InventoryManager.Instance.GetWeapons().Count
            + InventoryManager.Instance.GetArmor().Count);
    }

    [Fact]
    public void TheDeckTakesAtMostTwentyCards()
    {
        using var play = new Play();
        ItemData cross = Play.Data.Items["cross"];
        var deck = DeckManager.Instance.GetDeck();
        while (deck.Count < 19) deck.Add(Play.Data.Items["strike_plus"]);
        Assert.True(DeckManager.Instance.CanAddCardToDeck(cross));
        deck.Add(Play.Data.Items["strike_plus"]);
        // At 20 cards the deck refuses any further card.
        Assert.False(DeckManager.Instance.CanAddCardToDeck(cross));
        Assert.False(DeckManager.Instance.CanAddCardToDeck(Play.Data.Items["potion"]));
    }

    [Fact]
    public void WithBothSaveFilesUnreadableANewCharacterStarts()
    {
        using var play = new Play();
        CharacterManager.Instance.AddMoney(5);
        // The quit saves the raised money, so the default 10 afterwards shows that a new character
        // started.
        play.Do("quit");
        // An empty object and a cut-off array make both the save and its backup fail to load.
        File.WriteAllText(Path.Combine(play.Folder, "save.json"), "{}");
        File.WriteAllText(Path.Combine(play.Folder, "save.json.bak"), "[");
        play.Start();
        Assert.Contains("[Error] SaveManager: failed to read/parse save file", play.All);
        Assert.Equal(10, play.Stats.money);
    }

    [Fact]
    public void TheOfflineTimeCreditsHungerInWorkModeAndCarriesTheRest()
    {
        using var play = new Play();
        play.Do("click Settings", "slide Mode 2", "click Back");
        CharacterManager.Instance.ConsumeHunger(10);
        play.Do("quit");
        string path = Path.Combine(play.Folder, "save.json");
        // Moving the saved timestamp 150 seconds back makes the next start credit that much
        // offline time.
        long ticks = DateTime.UtcNow.AddSeconds(-150).Ticks;
        File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), "\"lastSavedUtcTicks\": \\d+", "\"lastSavedUtcTicks\": " + ticks));
        play.Start();
        // The results fit one point per 60 s with the rest carried over: 150 s gives 2 and leaves
        // 30, 30 + 29 = 59 gives none, and 59 + 2 = 61 gives one more.
        Assert.Equal(2, play.Stats.currentHunger);
        CharacterManager.Instance.GrantSuspendedHunger(29);
        Assert.Equal(2, play.Stats.currentHunger);
        CharacterManager.Instance.GrantSuspendedHunger(2);
        Assert.Equal(3, play.Stats.currentHunger);

        // Self mode credits nothing; two hours in ManualHunger fill the bar.
        play.Do("click Settings", "slide Mode 4");
        CharacterManager.Instance.GrantSuspendedHunger(7200);
        Assert.Equal(3, play.Stats.currentHunger);
        play.Do("slide Mode 3");
        CharacterManager.Instance.GrantSuspendedHunger(7200);
        Assert.Equal(10, play.Stats.currentHunger);
    }

    [Fact]
    public void ALevelOutsideEveryTierTakesTheNearestTier()
    {
        using var play = new Play();
        Play.Data.Tiers[0].enemyPool = new[] { Play.Data.Slime };
        Play.Data.Tiers[1].enemyPool = new[] { Play.Data.Wolf };
        // With no bosses and every check producing an encounter, the enemy picked is the single
        // pool entry of the chosen tier.
        Play.Set(EncounterManager.Instance, "bossChance", 0f);
        Play.Set(EncounterManager.Instance, "combatEncounterRate", 1f);
        // Level 12 lies above every tier and gets Tier 1's Wolf; level 0 lies below and gets Tier
        // 0's Slime.
        play.Stats.level = 12;
        play.Do("click Settings", "click DebugEncounter");
        Assert.Equal("Wolf", CombatManager.Instance._currentEnemy.enemyName);
        play.Stats.level = 0;
        play.Do("click Flee", "click Settings", "click DebugEncounter");
        Assert.Equal("Slime", CombatManager.Instance._currentEnemy.enemyName);
    }

    [Fact]
    public void TheMinefieldHitsOnAnArmedCellAndOnTimeOutOffTheGoal()
    {
        using var play = new Play();
        play.MinefieldFight(0);
        // After the 3.1 s countdown, two steps right put the player on an armed cell, which shows
        // HIT!.
        Assert.Contains("Text: \"HIT!\"", play.Do("wait 3.1", "key d", "key d", "show"));
        play.Do("wait 1.6");
        // The hit leaves 3 HP; the second enemy turn, with no moves, times out off the goal and
        // leaves 1.
        Assert.Equal(3, play.Stats.currentHP);

        play.PlayerTurn(null);
        Assert.Contains("sfxAttackHit", play.EnemyTurn());
        Assert.Equal(1, play.Stats.currentHP);
    }

    [Fact]
    public void ABlinkingGroupHitsThePlayerStandingOnItWhenItArms()
    {
        using var play = new Play();
        play.MinefieldFight(18);
        // One second into the countdown the player steps right and down onto the blinking group,
        // which still shows Safe until it arms.
        string countdown = play.Do("wait 1", "key d", "key s", "show");
        Assert.Contains("Cell4: image Safe", countdown);
        Assert.Contains("Text: \"HIT!\"", play.Do("wait 2.2", "show"));
        play.Do("wait 1.6");
        Assert.Equal(3, play.Stats.currentHP);
    }

    [Fact]
    public void DamageIsAtLeastOneEitherWay()
    {
        using var play = new Play();
        // Both sides get high defense, so each hit is floored at 1 damage: the test expects the
        // Slime at 2 HP and the player at 4.
        Play.Data.Slime.defense = 10;
        CharacterManager.Instance.IncreaseDefense(5);
        play.Fight(Play.Data.Slime);
        play.PlayerTurn("Strike");
        Assert.Equal(2, CombatManager.Instance._enemyCurrentHP);
        play.EnemyTurn();
        Assert.Equal(4, play.Stats.currentHP);
    }

    [Fact]
    public void AnUnaffordableCardIsRedAndCannotBePicked()
    {
        using var play = new Play();
        // Spending magic first makes Cross, which costs 1, unaffordable.
        CharacterManager.Instance.ConsumeMagic(5);
        string menu = play.Fight(Play.Data.Slime) + play.Do("click Cross", "show");
        // Removing carriage returns keeps the multi-line match the same on every platform; the
        // cost must show red and the click must leave no highlight.
        Assert.Contains("Name: \"Cross\"\n      Cost: \"1\" (red)", menu.Replace("\r", ""));
        Assert.DoesNotContain("Highlight", menu);
    }

    [Fact]
    public void AnEvasiveEnemyMovesOffThePattern()
    {
        using var play = new Play();
        play.Fight(Play.Data.Bat);
        // The speed range is changed after the fight starts, so the Bat moves on the one-second
        // cycle during the countdown; the shot must miss and the Bat must not end at (1, 1).
        Play.Data.Bat.speedRange = new Vector2Int(1, 1);
        Assert.Contains("sfxAttackMiss", play.PlayerTurn(null));
        Assert.NotEqual(new Vector2Int(1, 1), CombatManager.Instance.EnemyPos);
    }

    [Fact]
    public void TheEnemyMovesAfterAnyTimeWithinItsSpeedRange()
    {
        using var play = new Play();
        play.Fight(Play.Data.Slime);
        Play.Data.Slime.speedRange = new Vector2Int(2, 3);
        int moves = 0;
        System.Action<Vector2Int> count = _ => moves++;
        // The handler is removed before the assert because GameEvents is static and would keep
        // counting in later tests.
        GameEvents.OnEnemyMoved += count;
        // Seeding the engine's random source fixes the drawn intervals, so the move count is
        // repeatable.
        UnityEngine.Random.InitState(3);
        play.Do("click Attack", "wait 6.2");
        GameEvents.OnEnemyMoved -= count;
        // Whole seconds only would have moved it at 2, 4 and 6 s.
        Assert.Equal(2, moves);
    }

    [Fact]
    public void TheShopWeighsByRarityAtLevelOneAndEvenlyFromLevelEleven()
    {
        using var play = new Play();
        // A zero weight for pebble and 1 for bread mean that at level 1 weighted picks can only
        // choose bread.
        Play.Data.Items["pebble"].rarityWeight = 0f;
        Play.Data.Items["bread"].rarityWeight = 1f;
        Play.Set(ShopManager.Instance, "shopPool", Play.Data.List("pebble", "bread"));
        UnityEngine.Random.InitState(7);
        ShopManager.Instance.GenerateShop();
        Assert.All(ShopManager.Instance.GetStock(), i => Assert.Equal("bread", i.id));
        Assert.Equal(10, ShopManager.Instance.GetStock().Count);

        // From level 11 the weights are ignored, so the zero-weight pebble must also appear.
        play.Stats.level = 11;
        ShopManager.Instance.GenerateShop();
        var stock = ShopManager.Instance.GetStock().Select(i => i.id).ToList();
        Assert.Contains("pebble", stock);
        Assert.Contains("bread", stock);
    }

    [Fact]
    public void AnAbilityBoughtGoesToTheAbilityInventory()
    {
        using var play = new Play();
        CharacterManager.Instance.AddMoney(20);
        // With the encounter rate at 0, Debug Encounter opens the shop instead of a fight.
        Play.Set(EncounterManager.Instance, "combatEncounterRate", 0f);
        Play.Set(ShopManager.Instance, "shopPool", Play.Data.List("fireball"));
        Play.Set(ShopManager.Instance, "minAbilities", 1);
        play.Do("click Settings", "click DebugEncounter", "click Fireball", "click Purchase");
        // 10 starting money plus 20, minus the purchase, leaves 5, so the Fireball cost 25.
        Assert.Equal(5, play.Stats.money);
        Assert.Equal(2, DeckManager.Instance.GetAbilityInventory().Count(i => i.id == "fireball"));
    }

    [Fact]
    public void FullManualFindsForFreeAndSelfHidesTheButton()
    {
        using var play = new Play();
        play.Only(Play.Data.Slime);
        // In mode 1, FindEncounter starts a fight, tab 4, even with hunger emptied.
        play.Do("click Settings", "slide Mode 1", "click Back");
        CharacterManager.Instance.ConsumeHunger(10);
        play.Do("click FindEncounter");
        Assert.Equal(4, play.Tab);
        play.Do("click Flee", "click Settings", "slide Mode 4", "click Back");
        // The button stays until restart; after Start on the same folder, the saved mode hides it.
        Assert.Contains("FindEncounter: [button]", play.Do("show"));
        play.Start();
        Assert.DoesNotContain("FindEncounter", play.Do("show"));
    }

    [Fact]
    public void APebbleCannotBeConsumedAndNoBossIsSummonedDuringAnEncounter()
    {
        using var play = new Play();
        InventoryManager.Instance.AddItem(Play.Data.Items["pebble"]);
        // The pebble's detail view offers no Consume action.
        Assert.DoesNotContain("Consume", play.Do("click Inventory", "click Pebble", "show"));

        InventoryManager.Instance.AddItem(Play.Data.Items["horn"]);
        // With an encounter flagged, consuming the horn is refused: the tab stays at 1 and the
        // horn stays in the inventory.
        EncounterManager.Instance.SetIsEncounter(true);
        play.Do("click Back", "click Inventory", "click Golem Horn", "click Consume");
        Assert.Equal(1, play.Tab);
        Assert.Contains(Play.Data.Items["horn"], InventoryManager.Instance.GetConsumables());
    }
}
