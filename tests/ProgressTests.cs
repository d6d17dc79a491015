// Jobs 9-17 (waves and bosses, player level, crates, gift chest, weapon and currency stores, speed boost, daily spin,
// daily reward), then the rules they rest on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using mobi.garnodor.data;
using TMPro;
using UnityEngine.Purchasing;
using Xunit;
using Random = UnityEngine.Random;

namespace Tests
{
    /// <summary>
    /// Every case opens its session with using, so Dispose resets the engine, which also turns
    /// StandardPurchasingModule.Pays off again after a case that set it.
    /// </summary>
    public class ProgressTests
    {
        // A game past the tutorial, restarted with the save changed as the case needs. The install's A/B number for
        // the reward formula is put outside that test (group 0), so gold amounts follow the base formula.
        static GameSession Game(Action<PersistentData> change = null)
        {
            // With tutorialDone set, the session has already restarted once, so this helper's
            // restart is the third start of the case.
            GameSession game = new GameSession(tutorialDone: true);
            game.Restart(d =>
            {
                // Set inside the change callback, so the value is in place before the following
                // start.
                UnityEngine.PlayerPrefs.SetFloat("abr_rewardFormula", 0.5f);
                change?.Invoke(d);
            });
            return game;
        }

        // A weapon spawned with the debug keys (e.g. RightControl+Keypad2: level 22) and dragged to platform slot 201.
        static void PlaceWeapon(GameSession game, string keys)
        {
            game.Run("key " + keys, "wait 0.5");
            // The first non-empty merge slot is taken to be the new weapon, so the helper expects
            // an empty merge area; an earlier occupied slot would be dragged instead.
            int slot = GameSession.Data.MergeSlots.First(s => !s.IsEmpty()).instanceId;
            game.Run("drag " + slot + " 201", "wait 0.5");
        }

        // Runs the game in steps until the screen shows the text; returns that screen and the one 0.2 s later (floating
        // texts are queued and appear up to 0.1 s after the event).
        static string WaitFor(GameSession game, string text, float seconds, float step = 0.1f)
        {
            string screen = "";
            // Run returns only output produced since the previous Run, so each pass holds just one
            // step's screen; with seconds 5 and step 0.1 the loop makes about 50 passes at most.
            for (float t = 0f; t < seconds && !screen.Contains(text); t += step)
                screen = game.Run("wait " + step.ToString(CultureInfo.InvariantCulture), "show");
            // Fails the case if the text never appeared within the time.
            Assert.Contains(text, screen);
            // The returned string joins the matching screen with one 0.2 s later, so assertions
            // can match text from either.
            return screen + game.Run("wait 0.2", "show");
        }

        // Seeds the engine's Random (as EnemyController itself does) with the first seed whose draws suit the case.
        static void Seed(Func<bool> draws)
        {
            int seed = 0;
            do
                Random.seed = ++seed;
            while (!draws());
            // Setting the found seed again rewinds Random, so the game makes exactly the draws the
            // predicate checked; for example, if seed 1 fails and seed 2 passes, Random is left at
            // the start of seed 2's sequence.
            Random.seed = seed;
        }

        // The next five draws all low: a crate spawned now rolls as upgraded (chance 0.1) though a few draws precede it.
        static bool LowDraws() => Enumerable.Range(0, 5).All(i => Random.value < 0.1f);

        /// <summary>
        /// Joins the TextMeshProUGUI text of every object with that name, comma-separated; with a
        /// single object the result is just its text.
        /// </summary>
        static string HudText(GameSession game, string name) =>
            string.Join(",", game.Commands.FindAll(name).Select(o => o.GetComponent<TextMeshProUGUI>().text));

        // ---- one test a job ----

        [Fact]
        public void Job09_KillsGiveGoldAndPackProgressAndTheBossKillStartsTheNextWave()
        {
            // From wave 6 on, health follows the exponential formula.
            using GameSession game = Game(d => d.enemyData.enemyLevel = 6);
            // A wave starts at pack 1 of 10.
            Assert.Contains("HP 16.3K | pack 1/10 | Wave 6", game.Show());
            // The whole enemy data is replaced, dropping wave 6 from the previous start; sub-level
            // 9 makes the next kill bring the boss.
            game.Restart(d => d.enemyData = new EnemyInstance { enemyLevel = 1, enemySubLevel = 9 });
            Assert.Contains("HP 550 | pack 9/10 | Wave 1 | boss timer -", game.Show());
            // The level-22 weapon ends each fight well within WaitFor's 5 s limits.
            PlaceWeapon(game, "RightControl+Keypad2");
            string screen = WaitFor(game, "pack BOSS", 5);
            Assert.Contains("gold +1.5K", screen);
            // The ninth pack pays 1.5K on top of the starting 2K: 3.5K.
            Assert.Contains("gold 3.5K", screen);
            Assert.Contains("HP 2.2K", screen);
            // The boss timer counts down from 30 s once the boss appears.
            Assert.Matches(@"boss timer 29\.\d", game.Run("wait 0.5", "show"));
            screen = WaitFor(game, "Wave 2", 5);
            Assert.Contains("gold +11.2K", screen);
            // The boss pays 11.2K (3.5K + 11.2K = 14.7K) and 60 XP, which is 20 x 1^1.5 + 10 x 1 +
            // 30 for wave 1.
            Assert.Contains("gold 14.7K | crystals 20 | level 1 | XP 60/100", screen);
            // The next wave starts again at pack 1, with 650 HP.
            Assert.Contains("HP 650 | pack 1/10 | Wave 2 | boss timer -", screen);
            Assert.Equal(2, GameSession.Data.persistentPlayerData.lifetimeMaxWave);
        }

        [Fact]
        public void Job10_MergeXpLevelsThePlayerUpAndUnlocksSlots()
        {
            using GameSession game = Game();
            // Four purchases fit within the starting 2K because each raises the price only a
            // little (400, then 440).
            game.Run("click BuyWeaponButton", "click BuyWeaponButton", "click BuyWeaponButton", "click BuyWeaponButton", "wait 0.5");
            Assert.Contains("100: lv1, 101: lv1, 102: lv1, 103: lv1, 104: locked", game.Show());
            // The merge opens the new-merge screen, which CloseButton dismisses before the next
            // drags.
            game.Run("drag 100 101", "wait 1", "click CloseButton", "wait 1");
            Assert.Contains("level 1 | XP 50/100", game.Show());
            game.Run("drag 102 103", "wait 1", "drag 101 103", "wait 1", "click CloseButton", "wait 1");
            string screen = game.Show();
            // The two later merges bring XP to 120, past the 100 that level 1 needs, leaving 20
            // toward the 210 of level 2.
            Assert.Contains("level 2 | XP 20/210", screen);
            // Level 2 unlocks merge slot 104, and platform slot 200 opens next to 201.
            Assert.Contains("103: lv3, 104: empty, 105: locked", screen);
            Assert.Contains("200: empty, 201: empty, 202: locked", screen);
            game.Restart();
            Assert.Contains("level 2 | XP 20/210", game.Show());
        }

        [Fact]
        public void Job11_OfflineAndPeriodicCratesOpenOnATapAndAnUpgradedCrateOffersTheFreeUpgrade()
        {
            // 25 minutes away count as 150 s of offline play: two crates at one a minute.
            using GameSession game = Game(d => d.playerData.lastActiveTime = DateTime.Now.AddMinutes(-25));
            Assert.Equal(2, CountOf(game.Show(), ": crate"));
            game.Run("wait 25");
            // Waiting 25 s in play spawns a third crate.
            Assert.Equal(3, CountOf(game.Show(), ": crate"));
            game.Run("tap crate", "wait 2");
            string screen = game.Show();
            Assert.Equal(2, CountOf(screen, ": crate"));
            // The tapped crate opens into a lv1 weapon, leaving two crates.
            Assert.Equal(1, CountOf(screen, ": lv1"));

            // With a best merge of 10 a crate holds level 3; an upgraded one offers more for an ad.
            game.Restart(d => d.playerData.maxMergeLevel = 10);
            // Seeded right after the restart, so the crate spawned by key F draws from the chosen
            // sequence.
            Seed(LowDraws);
            game.Run("key F", "wait 0.5");
            // The new crate is the slot whose weapon entry is not yet opened; slots with no entry
            // fail TryGetValue and are skipped.
            int slot = GameSession.Data.MergeSlots.First(s => GameSession.Data.WeaponsDict.TryGetValue(s.weaponInstanceId, out WeaponInstance w)
                && !w.isCrateOpened).instanceId;
            game.Run("tap " + slot, "wait 1");
            screen = game.Show();
            Assert.Contains("screen FreeUpgrade: \"Now: Lv. 3\"", screen);
            // The offered level is read from the screen; the pattern accepts 5 to 7, so the case
            // does not pin the exact roll.
            string upgraded = Regex.Match(screen, "Upgrade: Lv. ([5-7])").Groups[1].Value;
            Assert.NotEmpty(upgraded);
            game.Run("click WatchAdButton", "wait 3");
            screen = game.Show();
            Assert.DoesNotContain("screen FreeUpgrade", screen);
            // After the ad the crate opens at the offered level, in the same slot.
            Assert.Contains(slot + ": lv" + upgraded, screen);
        }

        [Fact]
        public void Job12_AGiftChestOpensTheClaimRewardScreenTripledWithAnAdAndIsMissedWhenNotTapped()
        {
            using GameSession game = Game();
            // The chest passes within 121 s, and WaitFor polls once a second.
            WaitFor(game, "gift chest flying by", 121, 1f);
            // A second tap while the gift opens gives no second gift (issue 16 #3).
            game.Run("tap chest", "tap chest", "wait 1");
            Assert.Contains("screen ClaimReward: \"14K Coins\" \"42.1K\" [CloseButton] [ClaimButton] [WatchAdButton]", game.Show());
            // The plain claim shows no ad (issue 16 #8): the loaded one is still there while no other fills.
            GoogleMobileAds.Api.RewardBasedVideoAd.Fill = false;
            game.Run("click ClaimButton", "wait 1");
            string screen = game.Show();
            // The plain claim adds 14K to the starting 2K.
            Assert.Contains("gold 16K", screen);
            Assert.DoesNotContain("screen ClaimReward", screen);
            // The ad loaded earlier still counts as loaded after the plain claim.
            Assert.True(GoogleMobileAds.Api.RewardBasedVideoAd.Instance.IsLoaded());
            // Fill is turned back on so the ad claim below can play.
            GoogleMobileAds.Api.RewardBasedVideoAd.Fill = true;

            WaitFor(game, "gift chest flying by", 121, 1f);
            game.Run("tap chest", "wait 1", "click WatchAdButton", "wait 1");
            // The ad claim adds the tripled amount to the 16K.
            Assert.Contains("gold 58.2K", game.Show());

            WaitFor(game, "gift chest flying by", 121, 1f);
            // The third chest is left untapped; 14 s later it is gone and gold is unchanged.
            game.Run("wait 14");
            screen = game.Show();
            Assert.DoesNotContain("gift chest", screen);
            Assert.DoesNotContain("screen ", screen);
            Assert.Contains("gold 58.2K", screen);
        }

        [Fact]
        public void Job13_TheWeaponStoreSellsForGoldOrAnAdAndLocksAboveTheBestMerge()
        {
            using GameSession game = Game(d => d.playerData.maxMergeLevel = 8);
            // One free-offer background is shown before the ad item has been used.
            Assert.Single(game.Commands.FindAll("FreeBg"));
            game.Run("click WeaponStoreButton", "wait 1");
            string screen = game.Show();
            Assert.Contains("Weapon Lv. 1 / 19 / 1.20 / 5 / 1.50 / 400 [PurchaseButton]", screen);
            // Level 4 costs 3.2K, more than the 2K held, so its button is off; level 5 has an ad
            // button instead of a price.
            Assert.Contains("Weapon Lv. 4 / 212 / 1.17 / 6 / 1.65 / 3.2K [PurchaseButton#4 (off)]", screen);
            Assert.Contains("Weapon Lv. 5 / 468 / 1.16 / 7 / 1.70 [WatchButton]", screen);
            Assert.Contains("(45 more items locked)", screen);
            game.Run("click PurchaseButton", "wait 0.5");
            screen = game.Show();
            // Buying lv1 costs 400 (2K to 1.6K) and raises its price to 440, the same rise as the
            // main buy button.
            Assert.Contains("gold 1.6K", screen);
            Assert.Contains("Weapon Lv. 1 / 19 / 1.20 / 5 / 1.50 / 440 [PurchaseButton]", screen);
            Assert.Equal(1, CountOf(screen, ": lv1"));
            game.Run("click WatchButton", "wait 0.5");
            screen = game.Show();
            Assert.Equal(1, CountOf(screen, ": lv5"));
            // The ad gives the lv5 weapon without charging; the item then shows its gold price,
            // 6.4K, and gold stays 1.6K.
            Assert.Contains("Weapon Lv. 5 / 468 / 1.16 / 7 / 1.70 / 6.4K [PurchaseButton#5 (off)]", screen);
            Assert.Contains("gold 1.6K", screen);
            // The free offer is used up, so its background is gone.
            Assert.Empty(game.Commands.FindAll("FreeBg"));
        }

        [Fact]
        public void Job14_TheHudOpensTheCurrencyStoreOnItsTabAndOnlyAPaidPurchaseIsCredited()
        {
            using GameSession game = Game();
            game.Run("click GoldButton", "wait 1");
            Assert.Contains("screen CurrencyStore: \"Gold\" \"Crystal\" \"GOLD PACKS\" [CloseButton] [GoldTab=on] [CrystalTab=off]", game.Show());
            game.Run("click CrystalTab", "wait 0.5");
            Assert.Contains("\"CRYSTAL PACKS\" [CloseButton] [GoldTab=off] [CrystalTab=on]", game.Show());
            game.Run("click CloseButton", "wait 1", "click CrystalButton", "wait 1");
            Assert.Contains("screen CurrencyStore: \"Gold\" \"Crystal\" \"CRYSTAL PACKS\"", game.Show());

            game.Run("click BuyPackButton", "wait 0.5");
            // Pays is still off, so the stub store reports the purchase as cancelled and crystals
            // stay at 20.
            Assert.Contains("crystals 20 |", game.Show());
            StandardPurchasingModule.Pays = true;
            game.Run("click BuyPackButton", "wait 0.5");
            // Once the store pays, the pack is credited: 20 to 50 crystals.
            Assert.Contains("crystals 50 |", game.Show());
            game.Run("click GoldTab", "click BuyPackButton", "wait 0.5");
            Assert.Contains("gold 339.5K | crystals 50 |", game.Show());
        }

        [Fact]
        public void Job15_AnAdAddsSpeedBoostUpToTheCapAndWeaponsFireTwiceAsFast()
        {
            using GameSession game = Game();
            PlaceWeapon(game, "Keypad2");
            // The hit count over 12 s is the baseline for the boosted rate below.
            int hits = CountOf(game.Run("wait 12", "show"), "hit ");
            Assert.Contains("DPS 44 | tap 18 |", game.Show());
            game.Run("click SpeedBoostButton", "wait 1");
            Assert.Contains("screen SpeedBoost: \"Boost ends in 00:00\"", game.Show());
            game.Run("click WatchAdButton", "wait 0.5");
            string screen = game.Show();
            // One ad gives five minutes, shown as 04:59 once half a second has passed.
            Assert.Contains("screen SpeedBoost: \"Boost ends in 04:59\"", screen);
            // The boost doubles DPS (44 to 88) and raises tap damage by half (18 to 27).
            Assert.Contains("DPS 88 | tap 27 |", screen);
            Assert.Contains("speed boost 04:59", screen);
            game.Run("click CloseButton", "wait 1");
            // Twice the hits in the same time (give or take one at each end of the window).
            Assert.InRange(CountOf(game.Run("wait 12", "show"), "hit "), 2 * hits - 2, 2 * hits + 2);
            // 13 s after 04:59 (12 s of waiting plus the 1 s close), the boost reads 04:46.
            Assert.Contains("speed boost 04:46", game.Show());
            game.Run("click SpeedBoostButton", "wait 1");
            for (int i = 0; i < 6; i++)
                game.Run("click WatchAdButton");
            // Six more ads would add 30 minutes to about 04:45, giving 34:45, but the time stops
            // at 29:59, the cap.
            Assert.Contains("\"Boost ends in 29:59\"", game.Run("wait 0.5", "show"));
        }

        [Fact]
        public void Job16_TheFreeDailySpinGrantsThePickedRewardAndTheHudCountsDownToTheNext()
        {
            using GameSession game = Game();
            // The ReadyLabel shows while a free spin is available.
            Assert.Single(game.Commands.FindAll("ReadyLabel"));
            game.Run("click DailySpinButton", "wait 1");
            // The spin draws its number of turns, then the pick: here the first slice, 0.25 x the boss gold.
            Seed(() => Random.Range(4, 6) > 0 && Random.value <= 0.2f);
            game.Run("click SpinButton");
            string screen = WaitFor(game, "[ClaimButton]", 15, 0.5f);
            // 2.8K is 0.25 x 11.2K, wave 1's boss gold.
            Assert.Contains("screen DailySpin: \"2.8K Coins\" [CloseButton] [ClaimButton]", screen);
            Assert.Contains("[DailySpinButton (off)]", screen);
            game.Run("click ClaimButton", "wait 1");
            screen = game.Show();
            // The claim adds 2.8K to the starting 2K: 4.8K.
            Assert.Contains("gold 4.8K", screen);
            Assert.DoesNotContain("screen DailySpin", screen);
            Assert.Empty(game.Commands.FindAll("ReadyLabel"));
            // The next free spin is due 24 h later, which reads 23h 59m just after claiming.
            Assert.Equal("Free spin in 23h 59m", HudText(game, "DurationText"));
        }

        [Fact]
        public void Job17_ALoginTheNextDayGrantsTheDailyRewardAndAMissedDayGrantsNothing()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            using GameSession game = Game(d => d.timestampData.firstDailyLoginTime = d.timestampData.lastDailyLoginTime = yesterday);
            string screen = game.Show();
            // Gold already includes the day-1 pouch, credited at start.
            Assert.Contains("gold 7.6K", screen);
            Assert.Contains("screen DailyReward:", screen);
            Assert.Contains("1 / POUCH OF COINS", screen);

            // Day 2 of the streak: its reward is Speed x1.
            game.Restart(d =>
            {
                // First login two days back and last login yesterday make today day 2 of the
                // streak.
                d.timestampData.firstDailyLoginTime = DateTime.Today.AddDays(-2);
                d.timestampData.lastDailyLoginTime = yesterday;
            });
            Assert.Contains("speed boost 04:59", game.Show());

            game.Restart(d =>
            {
                d.timestampData.firstDailyLoginTime = DateTime.Today.AddDays(-4);
                // A last login two days ago breaks the streak.
                d.timestampData.lastDailyLoginTime = DateTime.Today.AddDays(-2);
            });
            screen = game.Show();
            Assert.Contains("gold 7.6K", screen);
            Assert.DoesNotContain("screen DailyReward", screen);
            // Both dates start again at today.
            Assert.Equal(DateTime.Today, GameSession.Data.timestampData.firstDailyLoginTime);
            Assert.Equal(DateTime.Today, GameSession.Data.timestampData.lastDailyLoginTime);

            // The day after a streak ended past day 30, two logins start a new streak without a reward (issue 16 #4).
            game.Restart(d =>
            {
                d.timestampData.firstDailyLoginTime = DateTime.Today.AddDays(-32).AddYears(-10);
                d.timestampData.lastDailyLoginTime = yesterday;
            });
            // The second start on the same day grants nothing either and keeps the last login at
            // today.
            game.Restart();
            screen = game.Show();
            Assert.Contains("gold 7.6K", screen);
            Assert.DoesNotContain("screen DailyReward", screen);
            Assert.Equal(DateTime.Today, GameSession.Data.timestampData.lastDailyLoginTime);
        }

        // ---- the rules they rest on ----

        [Fact]
        public void ABossTimeoutOrLeaveMarksStuckAndCallBossRetries()
        {
            // A save made mid boss fight counts as a failed fight.
            using GameSession game = Game(d => d.enemyData.enemySubLevel = 10);
            string screen = game.Show();
            Assert.Contains("HP 550 | pack 1/10 | Wave 1 | boss timer -", screen);
            Assert.Contains("[CallBossButton]", screen);
            // CallBossButton brings the boss back at once, with 2.2K HP and a 30 s timer.
            game.Run("click CallBossButton", "wait 1");
            screen = game.Show();
            Assert.Contains("HP 2.2K | pack BOSS | Wave 1 | boss timer 29.0", screen);
            Assert.Contains("[LeaveFightButton]", screen);
            // Letting the 30 s run out returns the fight to pack 1 and marks the enemy as stuck at
            // the boss.
            game.Run("wait 30");
            screen = game.Show();
            Assert.Contains("HP 550 | pack 1/10 |", screen);
            Assert.Contains("boss timer - |", screen);
            Assert.Contains("[CallBossButton]", screen);
            Assert.True(GameSession.Data.enemyData.stuckAtBoss);
            // Leaving the fight ends it at once and resets the sub-level to 1.
            game.Run("click CallBossButton", "wait 1", "click LeaveFightButton", "wait 1");
            screen = game.Show();
            Assert.Contains("HP 550 |", screen);
            Assert.Contains("[CallBossButton]", screen);
            Assert.DoesNotContain("[LeaveFightButton]", screen);
            Assert.Equal(1, GameSession.Data.enemyData.enemySubLevel);
        }

        [Fact]
        public void BossXpLevelsUpSeveralTimesAtOnceAndEachLevelUnlocksItsSlots()
        {
            // Wave 10's boss gives 20 x 10^1.5 + 10 x 10 + 30 = 762 XP: levels cost 100, 210 and 331, then 464.
            using GameSession game = Game(d => d.enemyData = new EnemyInstance { enemyLevel = 10, enemySubLevel = 10 });
            PlaceWeapon(game, "RightControl+Keypad2");
            // Sub-level 10 starts as a failed fight, so the boss has to be called.
            game.Run("click CallBossButton");
            string screen = WaitFor(game, "Wave 11", 5);
            // 762 - 100 - 210 - 331 = 121 XP left at level 4, short of the 464 that level needs.
            Assert.Contains("level 4 | XP 121/464", screen);
            // Three level-ups unlock merge slots 104 to 106 and platform slots 200 and 202.
            Assert.Contains("104: empty, 105: empty, 106: empty, 107: locked", screen);
            Assert.Contains("200: empty, 201: lv22, 202: empty, 203: locked", screen);
        }

        [Fact]
        public void WithNoAdAnUpgradedCrateShowsAdUnavailableAndClosedOpensAtItsOwnLevel()
        {
            using GameSession game = Game(d => d.playerData.maxMergeLevel = 10);
            // The ad loaded at the start is used up; no other fills.
            GoogleMobileAds.Api.RewardBasedVideoAd.Fill = false;
            game.Run("click SpeedBoostButton", "wait 1", "click WatchAdButton", "click CloseButton", "wait 1");
            Seed(LowDraws);
            // The FreeUpgrade screen's WatchAdButton then finds no ad to show.
            game.Run("key F", "wait 0.5", "tap crate", "wait 1", "click WatchAdButton", "wait 0.5");
            string screen = game.Show();
            Assert.Contains("screen FreeUpgrade: \"Now: Lv. 3\"", screen);
            Assert.Contains("errors: No video is available right now. Try again later.", screen);
            // Declining the upgrade opens the crate at its own level 3.
            game.Run("click NoThanksButton", "wait 3");
            screen = game.Show();
            Assert.DoesNotContain("screen FreeUpgrade", screen);
            Assert.Equal(1, CountOf(screen, ": lv3"));
        }

        [Fact]
        public void TheSpinPicksTheSliceWhoseSummedWeightsReachTheDrawAndBonusSpinsPayWhenTheFreeOneIsUsed()
        {
            // Weights 0.2, 0.15, 0.15, 0.1, 0.1, 0.1, 0.05, 0.2: a draw of 0.2-0.35 is slice 2 (Speed), above 0.85 the
            // last (Lucky Spin x2).
            using GameSession game = Game(d =>
            {
                // A reset time five hours ahead means the free spin is used; the one bonus spin
                // still shows the ReadyLabel.
                d.timestampData.spinResetTime = DateTime.Now.AddHours(5);
                d.inventoryData.bonusSpinCount = 1;
            });
            Assert.Single(game.Commands.FindAll("ReadyLabel"));
            game.Run("click DailySpinButton", "wait 1");
            // A draw above 0.85 picks the last slice, Lucky Spin.
            Seed(() => Random.Range(4, 6) > 0 && Random.value > 0.85f);
            game.Run("click SpinButton");
            // The bonus spin is spent when the spin starts, before any result.
            Assert.Equal(0, GameSession.Data.inventoryData.bonusSpinCount);
            Assert.Contains("screen DailySpin: \"Lucky Spin\" [CloseButton] [ClaimButton]", WaitFor(game, "[ClaimButton]", 15, 0.5f));
            game.Run("click ClaimButton", "wait 0.5");
            // Lucky Spin adds two bonus spins: 0 to 2.
            Assert.Equal(2, GameSession.Data.inventoryData.bonusSpinCount);
            Seed(() => Random.Range(4, 6) > 0 && Random.value is > 0.2f and <= 0.35f);
            game.Run("click SpinButton");
            Assert.Contains("screen DailySpin: \"Speed\" [CloseButton] [ClaimButton]", WaitFor(game, "[ClaimButton]", 15, 0.5f));
            game.Run("click ClaimButton", "wait 0.5");
            Assert.Contains("speed boost 04:59", game.Show());
            // The second spin used one of them: 2 to 1.
            Assert.Equal(1, GameSession.Data.inventoryData.bonusSpinCount);
            // Bonus spins leave the free spin's reset time where it was, still more than four
            // hours ahead.
            Assert.True(GameSession.Data.timestampData.spinResetTime > DateTime.Now.AddHours(4));
        }

        [Fact]
        public void AMinionCanBeTheLastOfTheFortyFourModels()
        {
            // The minion pick (UpdateEnemyHud, as ResetEnemy calls it) seeds Random with the clock's millisecond: over a
            // second of picks every seed 0-999 is used, so the last model (Ancient Wyrm) comes up unless the pick leaves
            // it out.
            using GameSession game = Game();
            HashSet<int> seeds = new HashSet<int>();
            bool lastModel = false;
            Stopwatch clock = Stopwatch.StartNew();
            // Stops at the last model, after all 1000 millisecond values have been seen, or after
            // 5 s.
            while (!lastModel && seeds.Count < 1000 && clock.ElapsedMilliseconds < 5000)
            {
                int millisecond = DateTime.Now.Millisecond;
                game.Scene.Enemy.UpdateEnemyHud();
                // A millisecond counts as used only if the clock did not move during the pick, so
                // it matches the seed the pick read.
                if (DateTime.Now.Millisecond == millisecond)
                    seeds.Add(millisecond);
                lastModel = game.Scene.Enemy.EnemyNameText.text == "Ancient Wyrm";
            }
            Assert.True(lastModel, "no Ancient Wyrm in " + seeds.Count + " seeds");
        }

        /// <summary>
        /// Counts non-overlapping occurrences by how much removing them shortens the text: two
        /// copies of ": crate" (7 characters) shrink the text by 14, giving 2.
        /// </summary>
        static int CountOf(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;
    }
}
