// Jobs 2-8 (tutorial, buying, merging, moving, trash, platform fire, tap shot), then the rules they rest on.
using System;
using System.Text.RegularExpressions;
using mobi.garnodor.data;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every case opens its GameSession with using, so the session's save folder is deleted and the
    /// engine reset when the case ends, even when an assertion fails; cases rely on the
    /// assembly-wide ban on parallel runs because the game keeps static state.
    /// </summary>
    public class MergeAreaTests
    {
        // A new game restarted with the main tutorial finished and the saved data changed as the case needs.
        static GameSession Finished(Action<PersistentData> change = null)
        {
            // The first start runs on a fresh save; Restart then quits, applies the change to the
            // saved data, saves it and starts again, so the case begins the way the device would
            // from that save.
            GameSession game = new GameSession();
            game.Restart(d =>
            {
                d.persistentPlayerData.tutorialState = TutorialState.MainTutorialFinished;
                // The change runs after the tutorial state is set, so a case may still overwrite
                // that state.
                change?.Invoke(d);
            });
            return game;
        }

        // Saved opened weapons: (slot id, type id); the instance id is minus the slot id.
        static void Put(PersistentData d, params (int slot, int type)[] weapons)
        {
            foreach ((int slot, int type) in weapons)
            {
                // isCrateOpened true makes the entry a weapon rather than an unopened crate, which
                // is how other cases tell a crate from a weapon.
                d.WeaponsDict[-slot] = new WeaponInstance { instanceId = -slot, slotId = slot, typeId = type, isCrateOpened = true };
                // The slot records the instance id as well as the dictionary keying it, so both
                // sides of the link must agree; re-keying a weapon later has to redo both.
                d.SlotsDict[slot].AssignToSlot(-slot);
            }
        }

        // ---- jobs ----

        [Fact]
        public void TutorialRunsToTheEndAndResumesAfterARestart()
        {
            using var game = new GameSession();
            // A fresh session opens on the tutorial's first step.
            Assert.Contains("(step Welcome1)", game.Show());
            // Each click is followed by a wait so the tutorial's screen transitions finish before
            // the next command.
            game.Run("click OkButton", "wait 1", "click OkButton", "wait 1", "click BuyWeaponButton", "wait 1", "click BuyWeaponButton", "wait 1");
            string screen = game.Show();
            // Two purchases show as two level-1 entries in the slot listing.
            Assert.Equal(2, Regex.Matches(screen, ": lv1").Count);
            Assert.Contains("step MergeWeapons1", screen);
            // The 3 s wait lets the merge play out before CloseButton dismisses the screen it
            // opens.
            game.Run("click OkButton", "wait 1", "drag 100 101", "wait 3", "click CloseButton", "wait 1", "click OkButton", "wait 1");
            Assert.Contains("step Placement2", game.Show());
            game.Restart();
            // The resumed step differs from the saved one: a save at Placement2 comes back as
            // Placement1.
            Assert.Contains("step Placement1", game.Show());
            // Moves the merged lv2 weapon from the merge area onto platform slot 201.
            game.Run("click OkButton", "wait 1", "drag 101 201", "wait 1");
            screen = game.Show();
            Assert.Contains("201: lv2", screen);
            Assert.Contains("step CrateSpawn", screen);
            game.Run("tap crate", "wait 1", "click WeaponStoreButton", "wait 1");
            Assert.Contains("step PurchaseFromStore", game.Show());
            game.Run("click PurchaseButton", "wait 1");
            Assert.Contains("step TapExplanation", game.Show());
            game.Run("tap", "wait 1");
            // One tap on the TapExplanation step closes the tutorial screen, and the finished
            // state is written to the saved data.
            Assert.DoesNotContain("screen Tutorial", game.Show());
            Assert.Equal(TutorialState.MainTutorialFinished, GameSession.Data.persistentPlayerData.tutorialState);
        }

        [Fact]
        public void BuyButtonChargesThePriceAndRaisesTheNext()
        {
            using var game = Finished(d =>
            {
                d.playerData.playerGold = 400;
                Put(d, (100, 0));
            });
            // The saved weapon's key is the id the next new object takes, as a restart on the device can give (issue 11 #2).
            WeaponInstance saved = GameSession.Data.WeaponsDict[-100];
            GameSession.Data.WeaponsDict.Remove(-100);
            saved.instanceId = new UnityEngine.Object().GetInstanceID() + 1;
            GameSession.Data.WeaponsDict.Add(saved.instanceId, saved);
            // The slot is pointed at the new key too, or the slot and the dictionary would
            // disagree.
            GameSession.Data.SlotsDict[100].AssignToSlot(saved.instanceId);
            Assert.Contains("[BuyWeaponButton]", game.Show()); // gold equal to the price is enough (issue 7 #4)
            game.Run("click BuyWeaponButton", "wait 1");
            string screen = game.Show();
            Assert.Contains("gold 0 |", screen); // the price is charged (issue 7 #3)
            // Two lv1 entries mean the saved weapon and the purchased one both exist, so the
            // purchase did not overwrite the saved weapon under the colliding id.
            Assert.Equal(2, Regex.Matches(screen, ": lv1").Count);
            // The price rises from 400 to 440 (x1.1), and with 0 gold left the button turns off.
            Assert.Contains("[BuyWeaponButton (off)]", screen);
            Assert.Equal("440", game.Scene.GameController.BuyWeaponCostText.text);
            game.Restart();
            // Both the extra weapon and the raised price survive a restart.
            Assert.Equal(2, Regex.Matches(game.Show(), ": lv1").Count);
            Assert.Equal("440", game.Scene.GameController.BuyWeaponCostText.text);
            // The main button sells five levels below the best merge, at a price that doubles per level: lv2 for 800.
            game.Restart(d => d.playerData.maxMergeLevel = 6);
            Assert.Equal("800", game.Scene.GameController.BuyWeaponCostText.text);
        }

        [Fact]
        public void MergingTwoEqualWeaponsMakesTheNextLevelAndGivesXp()
        {
            using var game = Finished(d =>
            {
                d.playerData.maxMergeLevel = 2;
                // Two pairs of equal weapons; type id n shows as level n+1, so types 0 and 1 are
                // lv1 and lv2.
                Put(d, (100, 0), (101, 0), (102, 1), (103, 1));
            });
            // A weapon dropped on the merge's other slot while the merge plays goes back (issue 16 #10).
            game.Run("drag 100 101", "drag 102 100", "wait 2");
            string screen = game.Show();
            Assert.Contains("100: empty, 101: lv2, 102: lv2", screen);
            Assert.Contains("XP 10/100", screen); // merge XP (issue 7 #1): 10, new best 50, x1.2 a level above 1
            Assert.DoesNotContain("screen NewMerge", screen);
            // Merging the two lv2 weapons makes lv3, above the best merge of 2, so the new-merge
            // screen appears and the best merge rises.
            game.Run("drag 102 103", "wait 3");
            screen = game.Show();
            Assert.Contains("102: empty, 103: lv3", screen);
            // This merge adds 60 (10 plus 50 for the new best), so XP goes from 10 to 70.
            Assert.Contains("XP 70/100", screen);
            Assert.Contains("screen NewMerge: \"Wooden Crossbow\"", screen);
            Assert.Equal(3, GameSession.Data.playerData.maxMergeLevel);
        }

        [Fact]
        public void WeaponsMoveSwapAndGoOnThePlatformButNotToLockedSlots()
        {
            using var game = Finished(d => Put(d, (100, 0), (101, 1)));
            // Moving onto an empty slot leaves the source empty.
            game.Run("drag 100 102", "wait 1");
            Assert.Contains("100: empty, 101: lv2, 102: lv1", game.Show());
            // Dropping onto a slot holding a different level swaps the two weapons.
            game.Run("drag 102 101", "wait 1");
            Assert.Contains("101: lv1, 102: lv2", game.Show());
            // The first drag puts the lv1 weapon on the platform; the other two target locked
            // slots and leave the lv2 weapon in 102.
            game.Run("drag 101 201", "drag 102 104", "drag 102 200", "wait 1");
            string screen = game.Show();
            Assert.Contains("101: empty, 102: lv2, 103: empty, 104: locked", screen);
            Assert.Contains("200: locked, 201: lv1", screen);
            game.Restart();
            // The platform placement is saved and comes back after a restart.
            Assert.Contains("201: lv1", game.Show());
        }

        [Fact]
        public void AWeaponDroppedOnTheTrashIsDeleted()
        {
            using var game = Finished(d => Put(d, (100, 0)));
            game.Run("drag 100 trash", "wait 1");
            Assert.Contains("100: empty", game.Show());
            game.Restart();
            Assert.Contains("100: empty", game.Show());
            // The entry is removed from the saved weapon dictionary, not only cleared from its
            // slot.
            Assert.Empty(GameSession.Data.WeaponsDict);
        }

        [Fact]
        public void PlatformWeaponsShootArrowsThatHurtTheEnemy()
        {
            using var game = Finished(d => Put(d, (201, 0)));
            game.Run("wait 3");
            // Counts floating hit texts of exactly 24 damage; three seconds of fire give between
            // two and four, depending on where shots fall in the window.
            int hits = Regex.Matches(game.Show(), @"\bhit 24\b").Count;
            Assert.InRange(hits, 2, 4);
            // Wave 1's enemy starts at 550 HP and loses 24 per hit, so three hits leave 478; the
            // 0.01 tolerance absorbs float rounding.
            Assert.Equal(550 - 24 * hits, GameSession.Game.tempData.curEnemyHp, 0.01);
            // Type 2 is a lv3 weapon, whose hits show as 114.
            game.Restart(d => d.WeaponsDict[-201].typeId = 2);
            Assert.Matches(@"floating: hit 114\b", game.Run("wait 3", "show"));
        }

        [Fact]
        public void ATapShootsTheEnemyAndShowsInTheDpsMeter()
        {
            using var game = Finished(d => Put(d, (201, 0)));
            game.Run("tap", "wait 1.5");
            string screen = game.Show();
            Assert.Matches(@"floating:.*\btap 14\b", screen);
            Assert.Contains("DPS meter 34", screen);
        }

        // ---- rules ----

        [Fact]
        public void TutorialRestartResumesAtTheMappedStep()
        {
            using var game = new GameSession();
            // The same clicks as the full tutorial case, stopping inside the merge step.
            game.Run("click OkButton", "wait 1", "click OkButton", "wait 1", "click BuyWeaponButton", "wait 1", "click BuyWeaponButton", "wait 1",
                "click OkButton", "wait 1");
            game.Restart();
            // A save made at MergeWeapons1 resumes at MergeWeapons2.
            Assert.Contains("step MergeWeapons2", game.Show());
            game.Run("drag 100 101", "wait 2");
            game.Restart();
            // Once the merge is done, a restart resumes at Placement1.
            Assert.Contains("step Placement1", game.Show());
            foreach ((TutorialState saved, string resumed) in new[]
                     { (TutorialState.CrateSpawn, "StoreButton"), (TutorialState.PurchaseFromStore, "TapExplanation") })
            {
                // Each restart overwrites only the tutorial state in the save left by the previous
                // start.
                game.Restart(d => d.persistentPlayerData.tutorialState = saved);
                Assert.Contains("step " + resumed, game.Show());
            }
            game.Restart(d => d.persistentPlayerData.tutorialState = TutorialState.TapExplanation);
            // A save at TapExplanation finishes the tutorial on start instead of showing that step
            // again.
            Assert.DoesNotContain("screen Tutorial", game.Show());
            Assert.Equal(TutorialState.MainTutorialFinished, GameSession.Data.persistentPlayerData.tutorialState);
        }

        [Fact]
        public void PrestigeTutorialStartsAtThePrestigeLevel()
        {
            using var game = Finished(d =>
            {
                d.playerData.playerLevel = 9;
                d.playerData.playerXp = 1350;
                d.playerData.maxMergeLevel = 2;
                Put(d, (100, 0), (101, 0));
                PlayerPrefs.SetFloat("abr_prestigeLevel", 0.9f); // outside the A/B test: the static level 10
            });
            // The merge's XP takes the player from level 9 to level 10, the prestige level, which
            // starts the prestige tutorial.
            game.Run("drag 100 101", "wait 2");
            string screen = game.Show();
            Assert.Contains("level 10 |", screen);
            Assert.Contains("step Prestige1", screen);
            game.Run("click OkButton", "wait 1");
            Assert.Contains("step Prestige2, target CharacterButton", game.Show());
            game.Run("click CharacterButton", "wait 1");
            screen = game.Show();
            Assert.Contains("screen Character", screen);
            // Opening the character screen ends the whole tutorial, past MainTutorialFinished.
            Assert.Equal(TutorialState.Finished, GameSession.Data.persistentPlayerData.tutorialState);
        }

        [Fact]
        public void NoFreeSlotShowsNoSpaceAndChargesNothing()
        {
            using var game = new GameSession();
            game.Restart(d =>
            {
                d.persistentPlayerData.tutorialState = TutorialState.CrateSpawn;
                // All four unlocked merge slots are filled; slot 104 is locked at this level.
                Put(d, (100, 0), (101, 1), (102, 2), (103, 3));
            });
            game.Run("click WeaponStoreButton", "wait 1", "click PurchaseButton", "wait 1");
            string screen = game.Show();
            Assert.Contains("gold 2K |", screen); // the tutorial's store purchase charges nothing (issue 7 #5)
            Assert.Contains("errors: No free slot!", screen);
            Assert.Contains("step TapExplanation", screen);
            game.Run("tap", "wait 1");
            // With the slots still full, the main buy button shows as off.
            Assert.Contains("[BuyWeaponButton (off)]", game.Show());
            game.Run("click WeaponStoreButton", "wait 1", "click PurchaseButton", "wait 1");
            // Outside the tutorial the store purchase also fails on the full slots and charges
            // nothing, so gold stays at 2K.
            screen = game.Show();
            Assert.Contains("gold 2K |", screen);
            Assert.Contains("errors: No free slot!", screen);
        }
    }
}
