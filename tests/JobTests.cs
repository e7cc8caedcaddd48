/*
 * Plays the game end to end through the Play harness, one test per job. Each test builds a Play,
 * which is disposed at the end of its using scope. It drives the game with text commands such as
 * click, slide, key, wait, focus, pause, quit and show, then checks the printed screen, the save
 * folder and the managers' static Instance objects. Do runs its commands in turn and returns what
 * they printed, so each command sees the state the earlier ones left. Play.Start runs the game
 * again, and the checks after it read back what was saved. Some tests change shared objects in
 * place: Play.Data's enemies, private fields through Play.Set, the static GameEvents event and
 * files in CustomFaces.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>One short test a job of jobs.md, played through the start's scene and commands.</summary>
public class JobTests
{
    [Fact]
    public void J1_FirstStartMakesANewCharacterOnTheHomePage()
    {
        using var play = new Play();
        string screen = play.Do("show");
        // The new character's starting values: 5 HP drawn as five green segments, 5 magic, 10
        // money, attack 1, defense 0 and level 1, with ten hunger segments and a happy mouth.
        foreach (string line in new[] { "tab 0 Home", "MaxHP: \"5\"", "MaxMagic: \"5\"", "Money: \"10\"", "Attack: \"1\"",
                     "Defense: \"0\"", "Level: \"1\"", "HPBar: 5 x Segment [green green green green green]",
                     "HungerBar: 10 x Segment", "Mouth: image mouthHappy", "Eyes: image eyeNeutral" })
            Assert.Contains(line, screen);
        // The face may be any of Face_1, Face_2 or Face_3, so only its pattern is checked.
        Assert.Matches("Face: image Face_[123]", screen);
        Assert.Equal(10, play.Stats.currentHunger);
        // The three lists are joined and sorted by name, so their own order does not matter; the
        // start gives two potions and one each of bread, sword and armor.
        Assert.Equal(new[] { "Bread", "Leather Armor", "Potion", "Potion", "Wooden Sword" },
            InventoryManager.Instance.GetConsumables().Concat(InventoryManager.Instance.GetWeapons())
                .Concat(InventoryManager.Instance.GetArmor()).Select(i => i.itemName).OrderBy(n => n));

        // The eyes blink now and then.
        bool blinked = false;
        // At most 140 waits of 0.05 s give the eyes 7 seconds of game time to blink; the loop
        // stops at the first blink it sees.
        for (int i = 0; i < 140 && !blinked; i++)
        {
            play.Do("wait 0.05");
            blinked = CharacterFaceController.Instance.eyesImage.sprite.name == "eyeBlink";
        }
        Assert.True(blinked);
    }

    [Fact]
    public void J2_TheNextStartResumesTheSavedCharacterAndABrokenSaveFallsBackToTheBackup()
    {
        using var play = new Play();
        // The player equips the sword, drinks one potion and sets the Mode slider to 1 before
        // quitting, so each of these must come back after the restart.
        play.Do("click Inventory", "click Wooden Sword", "click Equip", "click Potion", "click Consume", "click Back",
            "click Settings", "slide Mode 1", "click Back");
        // The face sprite's name is kept, to check that the same face is loaded again.
        string face = CharacterFaceController.Instance.faceImage.sprite.name;
        // The fireball goes into the deck by a direct call rather than through the page; the Deck
        // page is then opened and left.
        DeckManager.Instance.AddCardToDeck(Play.Data.Items["fireball"]);
        // Quit must stop the host and leave a backup file but no temporary file behind.
        play.Do("click Deck", "click Back", "quit");
        Assert.False(play.Host.Running);
        Assert.True(File.Exists(Path.Combine(play.Folder, "save.json.bak")));
        Assert.False(File.Exists(Path.Combine(play.Folder, "save.json.tmp")));

        play.Start();
        // Attack 2 is the base 1 plus the sword's 1, the same sum J21 shows.
        Assert.Equal(2, play.Stats.attack);
        Assert.Equal("sword", CharacterManager.Instance.EquippedWeapon.id);
        // One potion is left, followed by the bread.
        Assert.Equal(new[] { "potion", "bread" }, InventoryManager.Instance.GetConsumables().Select(i => i.id));
        // Six starting cards plus the fireball.
        Assert.Equal(7, DeckManager.Instance.GetDeck().Count);
        Assert.Equal(new[] { "strike" }, DeckManager.Instance.GetAbilityInventory().Select(i => i.id));
        // Value 1 on the Mode slider is FullManual.
        Assert.Equal(GameMode.FullManual, EncounterManager.Instance.Mode);
        Assert.Equal(face, CharacterFaceController.Instance.faceImage.sprite.name);

        // The mistake: save.json is broken; the backup, one change older, is read instead.
        play.Do("click Inventory", "click Bread", "click Consume", "quit");
        File.WriteAllText(Path.Combine(play.Folder, "save.json"), "{ broken");
        play.Start();
        Assert.Contains("recovered from backup", play.All);
        Assert.Equal(new[] { "potion", "bread" }, InventoryManager.Instance.GetConsumables().Select(i => i.id));
    }

    [Fact]
    public void J3_InNormalModeAnEncounterComesBetweenFiveAndFifteenMinutesAndNoneWhileOneIsOpen()
    {
        using var play = new Play();
        play.Only(Play.Data.Slime);
        int encounters = 0;
        // The counter joins a static event, so finally removes it even when an assertion throws;
        // otherwise it would keep counting in later tests.
        Action<EnemyData> count = _ => encounters++;
        GameEvents.OnEnemyEncountered += count;
        try
        {
            // 299 s is one second short of five minutes, so no encounter may have come yet.
            play.Do("wait 299");
            Assert.Equal(0, encounters);
            // 299 + 602 = 901 s have now passed, more than fifteen minutes, so exactly one
            // encounter has come and it is still open.
            play.Do("wait 602");
            Assert.Equal(1, encounters);
            Assert.Contains("Title: \"Monster\"", play.Do("show"));
            // Another 901 s with that encounter still open bring no second one.
            play.Do("wait 901");
            Assert.Equal(1, encounters);
        }
        finally
        {
            GameEvents.OnEnemyEncountered -= count;
        }
    }

    [Fact]
    public void J4_FindEncounterInWorkModeCostsOneHungerAndDoesNothingAtZero()
    {
        using var play = new Play();
        play.Only(Play.Data.Slime);
        // Mode 2 is the work mode. FindEncounter takes hunger from 10 to 9 and opens tab 4, the
        // encounter.
        play.Do("click Settings", "slide Mode 2", "click Back", "click FindEncounter");
        Assert.Equal(9, play.Stats.currentHunger);
        Assert.Equal(4, play.Tab);

        play.Do("click Flee");
        // Taking the last 9 points leaves hunger at 0, where FindEncounter keeps the home tab and
        // starts nothing.
        CharacterManager.Instance.ConsumeHunger(9);
        play.Do("click FindEncounter");
        Assert.Equal(0, play.Tab);
        Assert.False(EncounterManager.Instance.IsInEncounter);
    }

    [Fact]
    public void J5_TheMonsterCanBeFledButABossCannot()
    {
        using var play = new Play();
        play.Only(Play.Data.Slime);
        // DebugEncounter on the settings page opens an encounter at once.
        string screen = play.Do("click Settings", "click DebugEncounter", "show");
        Assert.Contains("Title: \"Monster\"", screen);
        play.Do("click Flee");
        Assert.Equal(0, play.Tab);
        Assert.False(EncounterManager.Instance.IsInEncounter);

        // Consuming the horn summons the boss, and a boss offers no clickable Flee.
        InventoryManager.Instance.AddItem(Play.Data.Items["horn"]);
        screen = play.Do("click Inventory", "click Golem Horn", "click Consume", "show");
        Assert.Contains("Title: \"Boss\"", screen);
        Assert.Contains("no clickable button 'Flee'", play.Do("click Flee"));
        // Fight still works and shows the boss by name.
        Assert.Contains("EnemyName: \"Mine Golem\"", play.Do("click Fight", "show"));
    }

    [Fact]
    public void J6_ACardThatHitsDealsAttackPlusDamageLessDefenseAndSpendsItsMagic()
    {
        using var play = new Play();
        // Fight returns what starting the fight printed; the slime starts at 3 HP.
        string menu = play.Fight(Play.Data.Slime) + play.Do("show");
        Assert.Contains("EnemyHP: \"3\"", menu);
        Assert.Equal(5 + 3, menu.Split('\n').Count(l => l.Contains("CardEntry(Clone)")));

        // Cross takes the slime from 3 HP to 1, dealing 2 damage after its defense, and magic from
        // 5 to 4.
        string shot = play.PlayerTurn("Cross");
        Assert.Contains("[Sound] sfxAttackHit", shot);
        Assert.Equal(1, CombatManager.Instance._enemyCurrentHP);
        Assert.Equal(4, play.Stats.currentMagic);
    }

    [Fact]
    public void J7_TheEnemyHitsAPlayerUnderItsReticleAndMissesOneWhoSteppedAway()
    {
        using var play = new Play();
        play.Fight(Play.Data.Slime);
        // No card is played and the player steps with d; the enemy's attack that follows misses
        // while the player steps away again.
        Assert.Contains("sfxAttackMiss", play.PlayerTurn(null, "d"));
        Assert.Contains("sfxAttackMiss", play.EnemyTurn("d"));
        // HP stays at 5 after both misses.
        Assert.Equal(5, play.Stats.currentHP);
        Assert.Equal(6, play.Tab);

        // Next round the player stands still at the centre, where the grid shows him.
        play.PlayerTurn(null, "d");
        // This enemy's hit costs 1 HP, taking it from 5 to 4.
        Assert.Contains("sfxAttackHit", play.EnemyTurn());
        Assert.Equal(4, play.Stats.currentHP);
    }

    [Fact]
    public void J7_AfterAMinefieldTurnAPlayerStandingStillIsHit()
    {
        using var play = new Play();
        play.MinefieldFight(0);
        // These are the same four moves J8 uses to reach the goal.
        play.EnemyTurn("d", "s", "s", "d");
        // With the minefield chance at 0, the next enemy turn is an ordinary attack.
        Play.Set(CombatManager.Instance, "bossMinefieldChance", 0f);
        play.PlayerTurn(null);
        Assert.Contains("sfxAttackHit", play.EnemyTurn());
        // The golem's hit costs 2 HP, taking it from 5 to 3.
        Assert.Equal(5 - 2, play.Stats.currentHP);
    }

    [Fact]
    public void J8_AMinefieldTurnIsEscapedByReachingTheGoal()
    {
        using var play = new Play();
        play.MinefieldFight(0);
        // The Mine Golem starts at 9 HP.
        Assert.Equal(9, CombatManager.Instance._enemyCurrentHP);

        // After 3.1 s the field is drawn: the player on Cell0, four armed cells and the goal on
        // Cell8.
        string field = play.Do("wait 3.1", "show");
        foreach (string line in new[] { "Cell0: image Cell", "Cell2: image Armed", "Cell3: image Armed", "Cell5: image Armed",
                     "Cell6: image Armed", "Cell8: image Goal" })
            Assert.Contains(line, field);
        // The Player image comes directly under Cell0, so the player stands in that cell.
        Assert.Matches(@"Cell0: image Cell\s+Player: image Player", field);
        // These moves reach the goal, so the turn ends as MISS and HP stays at 5.
        string result = play.Do("key d", "key s", "key s", "key d", "show");
        Assert.Contains("Text: \"MISS\"", result);
        Assert.Equal(5, play.Stats.currentHP);

        // A player who stays on the start cell is not hit when a blinking group arms.
        Play.Data.Golem.minePatternIds = new[] { 17 };
        play.Do("wait 1.6");
        play.PlayerTurn(null);
        // No HIT! appears over the turn's 4.3 s of waiting.
        Assert.DoesNotContain("HIT!", play.Do("wait 3.1", "wait 1.2", "show"));
        Assert.Equal(5, play.Stats.currentHP);
    }

    [Fact]
    public void J9_VictoryPaysCoinsXpAndTheDropThenCloseGoesHome()
    {
        using var play = new Play();
        // A drop list holding only the sword, with a drop chance of 1, makes the drop certain.
        Play.Data.Slime.possibleDrops = Play.Data.List("sword");
        Play.Data.Slime.dropChance = 1f;
        play.Fight(Play.Data.Slime);
        // Two Strikes defeat the slime, with the player stepping aside during the enemy turn
        // between them.
        play.PlayerTurn("Strike");
        play.EnemyTurn("d");
        string loot = play.PlayerTurn("Strike") + play.Do("show");
        Assert.Contains("tab 11 Loot", loot);
        Assert.Contains("[Sound] sfxLoot", loot);
        Assert.Contains("XP: \"5\"", loot);
        Assert.Contains("Drop: \"Wooden Sword!\"", loot);
        // Money starts at 10, so the difference is the coins paid out; they must be between 2 and
        // 4 and match the number on the loot page.
        int coins = play.Stats.money - 10;
        Assert.InRange(coins, 2, 4);
        Assert.Contains($"Coins: \"{coins}\"", loot);
        Assert.Equal(5, play.Stats.currentXP);

        play.Do("click Close");
        Assert.Equal(0, play.Tab);
        Assert.False(EncounterManager.Instance.IsInEncounter);
        // The dropped sword joins the starting one.
        Assert.Equal(2, InventoryManager.Instance.GetWeapons().Count);
        // Closing the loot page writes the new money to the save.
        Assert.Contains("\"money\": " + play.Stats.money, play.SaveFile);
    }

    [Fact]
    public void J10_DefeatOpensTheDeathPopupAndNewCharacterStartsOver()
    {
        using var play = new Play();
        // Money rises to 50, so the reset to 10 below shows that the new character does not keep
        // it.
        CharacterManager.Instance.AddMoney(40);
        play.Fight(Play.Data.Slime);
        // Down to 1 HP, so one enemy hit, landing as in J7's second round, is fatal.
        CharacterManager.Instance.ApplyDamage(4);
        play.PlayerTurn(null, "d");
        string death = play.EnemyTurn() + play.Do("show");
        Assert.Contains("tab 12 Death", death);
        Assert.Contains("Message: \"You have fallen...\"", death);
        Assert.Contains("[Sound] sfxDeath", death);

        play.Do("click NewCharacter");
        Assert.Equal(0, play.Tab);
        Assert.Equal(5, play.Stats.currentHP);
        Assert.Equal(10, play.Stats.money);
        // Back to the five starting items and the six starting cards.
        Assert.Equal(5, InventoryManager.Instance.GetConsumables().Count + InventoryManager.Instance.GetWeapons().Count
            + InventoryManager.Instance.GetArmor().Count);
        Assert.Equal(6, DeckManager.Instance.GetDeck().Count);
        Assert.False(EncounterManager.Instance.IsInEncounter);
    }

    [Fact]
    public void J11_TheInventoryConsumesEquipsAndSummons()
    {
        using var play = new Play();
        // HP drops to 2 of 5, so the potion's healing can be seen.
        CharacterManager.Instance.ApplyDamage(3);
        string page = play.Do("click Inventory", "show");
        // The inventory lists its items in name order.
        Assert.Matches("Bread(.|\n)*Leather Armor(.|\n)*Potion(.|\n)*Potion(.|\n)*Wooden Sword", page);
        page = play.Do("click Potion", "show");
        Assert.Contains("Description: \"Restores 2 HP.\"", page);
        // The potion heals 2, taking HP from 2 to 4.
        play.Do("click Consume");
        Assert.Equal(4, play.Stats.currentHP);
        Assert.Single(InventoryManager.Instance.GetConsumables(), i => i.id == "potion");

        page = play.Do("click Leather Armor", "click Equip", "show");
        // The leather armor gives defense 1 and is written to the save as equippedArmorId.
        Assert.Equal(1, play.Stats.defense);
        Assert.Matches("Name: \"Leather Armor\"\\s+Icon: image armor_icon\\s+Equipped: \"equipped\"", page);
        Assert.Contains("\"equippedArmorId\": \"armor\"", play.SaveFile);
        // Clicking Equip on armor that is already equipped takes it off again.
        play.Do("click Leather Armor", "click Equip");
        Assert.Equal(0, play.Stats.defense);
        Assert.Null(CharacterManager.Instance.EquippedArmor);

        play.Do("click Back");
        InventoryManager.Instance.AddItem(Play.Data.Items["horn"]);
        // Consuming the horn opens tab 4 against the Mine Golem and uses the horn up.
        play.Do("click Inventory", "click Golem Horn", "click Consume");
        Assert.Equal(4, play.Tab);
        Assert.Equal("Mine Golem", CombatManager.Instance._currentEnemy.enemyName);
        Assert.DoesNotContain(Play.Data.Items["horn"], InventoryManager.Instance.GetConsumables());
    }

    [Fact]
    public void J12_AThirdCopyMergesAndThePopupReturnsToThePageBefore()
    {
        using var play = new Play();
        play.Do("click Inventory");
        // The start holds two potions, so this third one merges them into a Hi-Potion at once and
        // opens the Merge popup over the inventory.
        InventoryManager.Instance.AddItem(Play.Data.Items["potion"]);
        string popup = play.Do("show");
        Assert.Contains("tab 10 Merge", popup);
        Assert.Contains("OldName: \"Potion\"", popup);
        Assert.Contains("NewName: \"Hi-Potion\"", popup);
        Assert.Equal(new[] { "bread", "hi_potion" }, InventoryManager.Instance.GetConsumables().Select(i => i.id));
        // Close goes back to tab 1, the page that was open before the popup.
        play.Do("click Close");
        Assert.Equal(1, play.Tab);
    }

    [Fact]
    public void J13_TheMerchantSellsWhatThePlayerCanAfford()
    {
        using var play = new Play();
        // With the combat rate at 0, the debug encounter opens the merchant, tab 5.
        Play.Set(EncounterManager.Instance, "combatEncounterRate", 0f);
        // The shop offers bread and fireball and must stock at least one ability, so the fireball
        // is on sale.
        Play.Set(ShopManager.Instance, "shopPool", Play.Data.List("bread", "fireball"));
        Play.Set(ShopManager.Instance, "minAbilities", 1);
        string shop = play.Do("click Settings", "click DebugEncounter", "click Fireball", "show");
        Assert.Contains("tab 5 Merchant", shop);
        Assert.Matches("Name: \"Bread\"(.|\n)*Name: \"Fireball\"", shop);
        // With only 10 money the fireball is too dear: the money is shown in red and Purchase
        // cannot be clicked.
        Assert.Contains("Money: \"10\" (red)", shop);
        Assert.Contains("Purchase: [button, not interactable]", shop);
        Assert.Contains("no clickable button 'Purchase'", play.Do("click Purchase"));

        int stock = ShopManager.Instance.GetStock().Count;
        string bought = play.Do("click Bread", "click Purchase");
        Assert.Contains("[Sound] sfxPurchase", bought);
        // Bread costs 4, taking money from 10 to 6, and the bought bread leaves the stock.
        Assert.Equal(6, play.Stats.money);
        Assert.Equal(2, InventoryManager.Instance.GetConsumables().Count(i => i.id == "bread"));
        Assert.Equal(stock - 1, ShopManager.Instance.GetStock().Count);

        play.Do("click Leave");
        Assert.Equal(0, play.Tab);
        Assert.False(EncounterManager.Instance.IsInEncounter);
    }

    [Fact]
    public void J14_AbilitiesMoveBetweenTheDeckAndTheAbilityInventory()
    {
        using var play = new Play();
        Assert.Contains("DeckCount: \"6\"", play.Do("click Deck", "show"));
        // Moving the fireball in raises the deck count from 6 to 7.
        Assert.Contains("DeckCount: \"7\"", play.Do("click Fireball", "click MoveToDeck", "show"));
        Assert.Contains(Play.Data.Items["fireball"], DeckManager.Instance.GetDeck());

        // The mistake: a 5th Strike for the deck.
        string page = play.Do("click Strike 5", "show");
        Assert.Contains("MoveToDeck: [button, not interactable]", page);
        Assert.Contains("no clickable button 'MoveToDeck'", play.Do("click MoveToDeck"));

        // Removing Cross brings the count back to 6 and puts Cross in the ability inventory beside
        // the Strike.
        Assert.Contains("DeckCount: \"6\"", play.Do("click Cross", "click RemoveFromDeck", "show"));
        Assert.Equal(2, DeckManager.Instance.GetAbilityInventory().Count(i => i.id == "strike" || i.id == "cross"));
    }

    [Fact]
    public void J15_SettingsSetTheMixerAndTheWindowAndAreRemembered()
    {
        using var play = new Play();
        string screen = play.Do("click Settings", "show");
        Assert.Contains("topmost on", screen);
        // Both checkboxes start checked; carriage returns are stripped so the multi-line match
        // holds whatever line endings the output uses.
        Assert.Contains("AlwaysOnTop: [button]\n    Check: image Checked\n  CheckboxB: [button]\n    Check: image Checked", screen.Replace("\r", ""));

        // Music 0.5 gives -6.02 dB, which is 20 × log10(0.5). Sfx 0 gives -80, since log10(0) has
        // no finite value. Xray 0.4 becomes window alpha 0.40 and Mode 3 is ManualHunger.
        // AlwaysOnTop turns topmost off, and both checkboxes end unchecked.
        screen = play.Do("slide Music 0.5", "slide Sfx 0", "slide Xray 0.4", "slide Mode 3", "click AlwaysOnTop", "click CheckboxB", "show");
        var mixer = Play.Get<UnityEngine.Audio.AudioMixer>(AudioManager.Instance, "mixer");
        mixer.GetFloat("MusicVolume", out float music);
        mixer.GetFloat("SfxVolume", out float sfx);
        Assert.Equal(-6.02f, music, 0.01f);
        Assert.Equal(-80f, sfx, 0.01f);
        Assert.Contains("alpha 0.40 topmost off", screen);
        Assert.Contains("AlwaysOnTop: [button]\n    Check: image Unchecked\n  CheckboxB: [button]\n    Check: image Unchecked", screen.Replace("\r", ""));
        Assert.Equal(GameMode.ManualHunger, EncounterManager.Instance.Mode);

        // After the restart, every one of these settings is read back from what quit saved.
        play.Do("quit");
        play.Start();
        screen = play.Do("click Settings", "show");
        Assert.Contains("alpha 0.40 topmost off", screen);
        Assert.Contains("Music: slider 0.5 (0..1)", screen);
        Assert.Contains("Mode: slider 3 (0..4)", screen);
        Assert.Equal(GameMode.ManualHunger, EncounterManager.Instance.Mode);
        Assert.Contains("AlwaysOnTop: [button]\n    Check: image Unchecked\n  CheckboxB: [button]\n    Check: image Unchecked", screen.Replace("\r", ""));
    }

    [Fact]
    public void J15_ReadmeOpensTheReadmePageAndBackReturnsToTheSettings()
    {
        using var play = new Play();
        string page = play.Do("click Settings", "click Readme", "show");
        // Tab 8 is the readme, and Back returns to tab 3, the settings.
        Assert.Contains("tab 8 Readme", page);
        Assert.Contains("Find Encounter", page);
        play.Do("click Back");
        Assert.Equal(3, play.Tab);
    }

    [Fact]
    public void J15_FinalBossFromLevelTenDebugEncounterAndNewCharacter()
    {
        using var play = new Play();
        // FinalBoss is disabled at level 1; 10000 XP raise the level to 10, which enables it and
        // leads to the Dragon.
        Assert.Contains("FinalBoss: [button, not interactable]", play.Do("click Settings", "show"));
        CharacterManager.Instance.GainXP(10000);
        Assert.Contains("EnemyName: \"Dragon\"", play.Do("click FinalBoss", "click Fight", "show"));

        // Level 10 survives the restart; New Character on the settings page then sets level 1 both
        // in play and in the save.
        play.Start();
        Assert.Equal(10, play.Stats.level);
        play.Only(Play.Data.Slime);
        play.Do("click Settings", "click DebugEncounter");
        Assert.Equal(4, play.Tab);
        play.Do("click Flee", "click Settings", "click NewCharacter");
        Assert.Equal(0, play.Tab);
        Assert.Equal(1, play.Stats.level);
        Assert.Contains("\"level\": 1,", play.SaveFile);
    }

    [Fact]
    public void J16_TheMusicPlaysItsTracksInTurnAndTabsClick()
    {
        using var play = new Play();
        // Track1 plays from the start and tab buttons click; every 30 s the music switches to the
        // other track.
        Assert.Contains("[Sound] Track1", play.All);
        Assert.Contains("[Sound] sfxClick", play.Do("click Inventory"));
        Assert.Contains("[Sound] Track2", play.Do("wait 30"));
        Assert.Contains("[Sound] Track1", play.Do("wait 30"));
    }

    [Fact]
    public void J17_HungerComesBackEveryMinuteInManualHungerAndUnfocusedInWork()
    {
        using var play = new Play();
        // Hunger drops from 10 to 4.
        CharacterManager.Instance.ConsumeHunger(6);
        // In Mode 3, one minute brings back one point, taking hunger from 4 to 5.
        play.Do("click Settings", "slide Mode 3", "wait 60");
        Assert.Equal(5, play.Stats.currentHunger);

        // Mode 2 gives nothing while the window is focused and one point a minute while unfocused,
        // taking hunger from 5 to 6.
        play.Do("slide Mode 2", "wait 60");
        Assert.Equal(5, play.Stats.currentHunger);
        play.Do("focus off", "wait 60");
        Assert.Equal(6, play.Stats.currentHunger);

        // Two and a half minutes paused give two points on resume.
        play.Do("pause");
        // The pause is dated 150 s back, so two whole minutes give two points on resume, taking
        // hunger from 6 to 8.
        Play.Set(CharacterManager.Instance, "_pausedAtUtc", DateTime.UtcNow.AddSeconds(-150));
        play.Do("resume");
        Assert.Equal(8, play.Stats.currentHunger);
    }

    [Fact]
    public void J18_TheWindowKeepsItsAspectAndThePanelTheSafeArea()
    {
        using var play = new Play();
        // A 700x1000 request becomes 500x1000: the width follows the height.
        Assert.Contains("window 500x1000 alpha 1.00 topmost on root panel (0.00, 0.00)-(1.00, 1.00)", play.Do("resize 700 1000", "show"));
        // A safe area starting at y 50 and 900 high, in a 1000 high window, gives the panel the
        // range 0.05 to 0.95.
        Assert.Contains("root panel (0.00, 0.05)-(1.00, 0.95)", play.Do("safearea 0 50 500 900", "show"));
    }

    [Fact]
    public void J19_APngInCustomFacesReplacesThatFaceAndANonImageIsRefused()
    {
        // CustomFaces sits beside the test binary; Face_2.png gets image bytes and Face_1.png
        // plain text.
        string dir = Path.Combine(AppContext.BaseDirectory, "CustomFaces");
        Directory.CreateDirectory(dir);
        string good = Path.Combine(dir, "Face_2.png"), bad = Path.Combine(dir, "Face_1.png");
        File.WriteAllBytes(good, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAADklEQVR4nGP4DwUMMAYAj4IP8TylVlEAAAAASUVORK5CYII="));
        File.WriteAllText(bad, "not an image");
        try
        {
            using var play = new Play();
            Assert.Contains("replaced face 'Face_2'", play.All);
            Assert.Contains("[Warning] CharacterFaceController: '" + bad + "' is not a valid image", play.All);
            var faces = CharacterFaceController.Instance.faces;
            // faces[1] is Face_2, now the replacing image 2 pixels wide; faces[0] keeps its
            // default width of 1 because the text file was refused.
            Assert.Equal(2, faces[1].texture.width);
            Assert.Equal("Face_2", faces[1].name);
            Assert.Equal(1, faces[0].texture.width);
            // The README written in the folder lists the face file names.
            Assert.Contains("  Face_3.png", File.ReadAllText(Path.Combine(dir, "README.txt")));
        }
        finally
        {
            // Deleting both files keeps later tests on the default faces.
            File.Delete(good);
            File.Delete(bad);
        }
    }

    [Fact]
    public void J20_ThePagesAreReachedByTheirButtonsAndQuitSaves()
    {
        using var play = new Play();
        // Each page button opens its tab, and Back returns to the home tab.
        foreach (var (button, tab) in new[] { ("Inventory", 1), ("Deck", 2), ("Settings", 3) })
        {
            play.Do("click " + button);
            Assert.Equal(tab, play.Tab);
            play.Do("click Back");
            Assert.Equal(0, play.Tab);
        }
        // save.json is deleted first, so finding it again after Quit shows that Quit wrote it.
        File.Delete(Path.Combine(play.Folder, "save.json"));
        play.Do("click Quit");
        Assert.False(play.Host.Running);
        Assert.True(File.Exists(Path.Combine(play.Folder, "save.json")));
    }

    [Fact]
    public void J21_TheCharactersCallsChangeItsStats()
    {
        using var play = new Play();
        CharacterManager c = CharacterManager.Instance;
        // HP 5−3+1 = 3, magic 5−4+2 = 3 and hunger 10−7+2 = 5; the 12 XP reach level 2 with 2 left
        // over.
        c.ApplyDamage(3);
        c.ApplyHeal(1);
        c.ConsumeMagic(4);
        c.RestoreMagic(2);
        c.ConsumeHunger(7);
        c.RestoreHunger(2);
        c.GainXP(12);
        c.AddMoney(5);
        // Money is 10+5 = 15, so spending 16 is refused and spending 15 uses it all.
        Assert.False(c.SpendMoney(16));
        Assert.True(c.SpendMoney(15));
        // maxHP 8 and maxMagic 7 are each one above 5 plus the raises called here, so reaching
        // level 2 adds one to each.
        c.IncreaseMaxHealth(2);
        c.IncreaseMaxMagic(1);
        c.EquipWeapon(Play.Data.Items["sword"]);
        // Attack 1 + sword 1 + 2 = 4; unequipping removes the sword's 1, leaving 3, which the Home
        // page then shows.
        c.IncreaseAttack(2);
        c.IncreaseDefense(1);
        var s = play.Stats;
        Assert.Equal((4, 8, 4, 7), (s.currentHP, s.maxHP, s.currentMagic, s.maxMagic));
        Assert.Equal((5, 2, 2, 15), (s.currentHunger, s.level, s.currentXP, s.xpToNextLevel));
        Assert.Equal((0, 4, 1), (s.money, s.attack, s.defense));
        c.UnequipWeapon();
        Assert.Equal(3, s.attack);
        Assert.Contains("Attack: \"3\"", play.Do("show"));
    }
}
