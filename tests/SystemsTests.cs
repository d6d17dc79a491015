/*
 * End-to-end checks of the game's systems, each driven through a GameSession that runs scripted
 * commands such as clicks, waits, drags, keys, pause and resume, and returns the rendered screen
 * text. Most tests seed the save through Restart's callback, using Place to put weapons into
 * slots. They then read results both from the screen and from the live data behind
 * GameSession.Data and GameSession.Game. Notification and ad checks read the state recorded by the
 * Android notification and mobile ads APIs. Analytics checks run a local receiver process, and an
 * environment variable redirects the game's requests to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using Garnodor;
using GoogleMobileAds.Api;
using mobi.garnodor;
using mobi.garnodor.data;
using Unity.Notifications.Android;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SystemsTests
    {
        // A saved weapon of that type in that slot (merge 100.., platform 200..).
        static void Place(PersistentData d, int slotId, int typeId)
        {
            // Each slot gets its own negative id, so slot 201 gives -1201 and seeded weapons in
            // different slots never share an id. Slots from 200 up are searched among the platform
            // slots and lower ones among the merge slots; First throws if the slot is absent.
            int id = -1000 - slotId;
            (slotId >= 200 ? d.PlatformSlots : d.MergeSlots).First(s => s.instanceId == slotId).weaponInstanceId = id;
            // The weapon is stored already unpacked, and it points back at the slot that was
            // linked to it above, so both sides agree.
            d.WeaponsDict[id] = new WeaponInstance { instanceId = id, isCrateOpened = true, slotId = slotId, typeId = typeId };
        }

        /// <summary>
        /// Read anew on every access, so it follows the data of whichever run is current after a
        /// Restart.
        /// </summary>
        static double Gold => GameSession.Data.playerData.playerGold;

        /// <summary>
        /// Single fails the test if no scheduled notification, or more than one, has that title.
        /// </summary>
        static AndroidNotificationIntentData Scheduled(string title) =>
            AndroidNotificationCenter.ScheduledNotifications.Single(n => n.Notification.Title == title);

        /// <summary>
        /// Allows five seconds either way, because the game computes fire times from the clock at a
        /// slightly different moment than the test does.
        /// </summary>
        static void AssertAbout(DateTime expected, DateTime actual) =>
            Assert.InRange((actual - expected).TotalSeconds, -5, 5);

        // ---- jobs 18 to 25 ----

        [Fact]
        public void OfflineEarningsShowOnTheWelcomeScreenAndPayOnce()
        {
            // Three hours away with one type-2 weapon on the platform. The earnings are computed
            // when the save loads, but they reach the gold only when the welcome screen is closed.
            using var game = new GameSession(tutorialDone: true);
            game.Restart(d =>
            {
                Place(d, 201, 2);
                d.playerData.lastActiveTime = DateTime.Now.AddHours(-3);
            });
            string screen = game.Run("wait 1", "show");
            double earned = GameSession.Game.tempData.offlineEarnings;
            Assert.True(earned > 0);
            // The amount on screen must match the earnings passed through the same formatter.
            Assert.Contains("screen Welcome: \"You were away for 3h 0m 0s\" \"+" + NumericalFormatter.Format(earned) + "\"", screen);
            Assert.Contains("Your weapons defeated " + GameSession.Game.tempData.passedLevelCount + " enemies, alone", screen);
            // The time away also advanced the waves, so play resumes at wave 3.
            Assert.Contains("| Wave 3 |", screen);
            // While the welcome screen is open, the gold is still the starting 2000.
            Assert.Equal(2000, Gold);
            game.Run("click CloseButton", "wait 1");
            Assert.Equal(2000 + earned, Gold);
            // The pause for an ad is no absence: the boss fight called before it goes on.
            game.Run("click CallBossButton", "wait 1", "click SpeedBoostButton", "wait 1", "click WatchAdButton", "click CloseButton", "wait 1");
            // The pattern accepts a boss timer of 26.x or 27.x, so small frame timing differences
            // do not fail it.
            Assert.Matches(@"pack BOSS \| Wave 3 \| boss timer 2[67]\.\d", game.Show());
            // A pause and resume with no real time between them must not pay a second time.
            game.Run("pause", "resume", "wait 2");
            Assert.Equal(2000 + earned, Gold);
            // The absence counts as no active time (issue 16 #2).
            Assert.InRange(GameSession.Data.analyticsData.lifetimeActiveDuration, 0, 60);
            Assert.DoesNotContain("screen Welcome", game.Show());
        }

        [Fact]
        public void CharacterScreenOffersPrestigeAtTheRequiredLevel()
        {
            using var game = new GameSession(tutorialDone: true);
            game.Restart(d =>
            {
                // Level 9 is one below the level the screen asks for; stuckAtBoss makes the
                // call-boss button show.
                d.playerData.playerLevel = 9;
                d.playerData.playerGold = 50000;
                d.enemyData.stuckAtBoss = true;
                Place(d, 100, 3);
            });
            Assert.Contains("[CallBossButton]", game.Show());
            string screen = game.Run("click CharacterButton", "wait 1", "show");
            Assert.Contains("\"Reach level 10 to prestige\"", screen);
            Assert.DoesNotContain("[PrestigeButton]", screen);
            // The level is changed directly while the character screen is open, and the screen
            // updates within a tenth of a second.
            GameSession.Data.playerData.playerLevel = 10;
            screen = game.Run("wait 0.1", "show");
            Assert.Contains("\"Tap to prestige: +50% damage for every weapon\" [CloseButton] [PrestigeButton]", screen);
            // The first PrestigeButton only opens a confirmation, and the second one starts the
            // new run.
            screen = game.Run("click PrestigeButton", "wait 2.1", "show");
            Assert.Contains("screen PrestigeConfirmation: \"Start over with +50% weapon damage?\" [PrestigeButton] [ContinueGameButton]", screen);
            screen = game.Run("click PrestigeButton", "wait 1.5", "show");
            // Just after the reset the close button is disabled, which is why the test waits 2
            // seconds before closing.
            Assert.Contains("[CloseButton (off)]", screen);
            Assert.Contains("gold 2K | crystals 20 | level 1 |", screen);
            Assert.Contains("100: empty", screen);
            Assert.DoesNotContain("[CallBossButton]", screen); // the new run is not stuck at a boss (issue 16 #12)
            Assert.Equal(1, GameSession.Data.persistentPlayerData.prestigeCount);
            // One prestige gives a 1.5 multiplier, which the character screen shows as 50%.
            Assert.Equal(1.5f, GameSession.Data.playerData.weaponsDamageMultiplier);
            screen = game.Run("wait 2", "click CloseButton", "wait 1", "click CharacterButton", "wait 1", "show");
            Assert.Contains("screen Character: \"1\"", screen);
            Assert.Contains("\"50%\"", screen);
        }

        [Fact]
        public void SettingsKeepSoundAndMusicSwitchLanguageAndOpenTheTestSuite()
        {
            using var game = new GameSession(tutorialDone: true);
            // The music mute is read straight from the AudioSource on the audio controller.
            Func<bool> musicMuted = () => AudioController.Instance.GetComponent<AudioSource>().mute;
            Assert.False(musicMuted());
            // Sliders at 0 mute both sound and music, and language 1 turns the wave label into
            // Spanish.
            string screen = game.Run("click SettingsButton", "wait 1", "set SoundSlider 0", "set MusicSlider 0", "set LanguageDropdown 1", "show");
            Assert.True(musicMuted());
            Assert.Contains("| Oleada 1 |", screen);
            game.Run("click MediationTestSuiteButton");
            // The call is checked against the recorded list of ad API calls, including the
            // configured test device ids.
            Assert.Contains("MediationTestSuite.Show(ca-app-pub-0000000000000000~0000000000) testDevices=TEST_DEVICE_ID_1,TEST_DEVICE_ID_2",
                MobileAds.Calls);
            // After a restart, all three settings must come back from the save.
            game.Restart();
            Assert.True(musicMuted());
            screen = game.Run("click SettingsButton", "wait 1", "show");
            Assert.Contains("[SoundSlider=0] [MusicSlider=0]", screen);
            Assert.Contains("| Oleada 1 |", screen);
            Assert.Contains("[LanguageDropdown=1]", screen);
        }

        [Fact]
        public void RatePromptFollowsANewBestOfEightOrThirteenUntilRated()
        {
            using var game = new GameSession(tutorialDone: true);
            game.Restart(d =>
            {
                // Two pairs, type 6 and type 11. Merging each pair gives the new bests of eight
                // and thirteen that this test's name refers to.
                Place(d, 100, 6);
                Place(d, 101, 6);
                Place(d, 102, 11);
                Place(d, 103, 11);
            });
            Assert.Contains("screen NewMerge", game.Run("drag 100 101", "wait 2", "show"));
            const string prompt = "screen RateGame:  [CloseButton] [RateButton] [LaterButton]";
            // The prompt is up within nine seconds of closing the merge screen.
            Assert.Contains(prompt, game.Run("click CloseButton", "wait 9", "show"));
            // Later dismisses the prompt without marking the game rated, so the next qualifying
            // merge prompts again.
            Assert.DoesNotContain("screen RateGame", game.Run("click LaterButton", "wait 1", "show"));
            Assert.False(GameSession.Data.persistentPlayerData.gameRated);
            Assert.Contains(prompt, game.Run("drag 102 103", "wait 2", "click CloseButton", "wait 9", "show"));
            // Opening the store appears only as an OpenURL line on standard output, so that output
            // is captured. The finally block restores the console even if the click throws.
            TextWriter console = Console.Out;
            StringWriter opened = new StringWriter();
            Console.SetOut(opened);
            try
            {
                game.Run("click RateButton", "wait 1");
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("OpenURL market://details?id=com.examplestudio.idlearrows", opened.ToString());
            Assert.True(GameSession.Data.persistentPlayerData.gameRated);
            Assert.DoesNotContain("screen RateGame", game.Show());
        }

        [Fact]
        public void NotificationsRemindADayAheadAndAnnounceTheOfflineLimitOnPause()
        {
            using var game = new GameSession(tutorialDone: true);
            // A single type-0 weapon on the platform.
            game.Restart(d => Place(d, 201, 0));
            // Starting the session schedules exactly one reminder, about a day ahead.
            AssertAbout(DateTime.Now.AddDays(1), Scheduled("Your weapons miss you!").Notification.FireTime);
            int first = AndroidNotificationCenter.ScheduledNotifications.Single().Id;
            // After 31 seconds the reminder has been replaced: there is still one notification,
            // but under a new id.
            game.Run("wait 31");
            Assert.NotEqual(first, AndroidNotificationCenter.ScheduledNotifications.Single().Id);
            // Issue 7 #6: on pause the offline limit is announced for when it is reached (offline runs at a tenth of real time).
            float limit = GameSession.Game.CalculateTimeForOfflineEarningLimit();
            Assert.True(limit > 60);
            game.Run("pause", "resume", "pause");
            AndroidNotificationIntentData full = Scheduled("Your treasury is full");
            Assert.Equal("Offline earnings have reached their limit. Collect them now!", full.Notification.Text);
            // The expected fire time is the offline limit scaled by ten from now; a limit over 60
            // puts it more than ten minutes out.
            AssertAbout(DateTime.Now.AddSeconds(limit * 10), full.Notification.FireTime);
            Assert.Equal(full.Id, GameSession.Data.notificationData.offlineEarningsLimitId);
        }

        [Fact]
        public void AnalyticsEventsCarryDefaultsAndGroupsAndAreKeptUntilSentInBatches()
        {
            // The receiver starts before the game, so events sent from the first moment are
            // caught.
            using var server = new AnalyticsServer().Start();
            using var game = new GameSession(tutorialDone: true);
            game.Restart(d =>
            {
                // PlayerPrefs values pick the A/B groups. 0.1 on rewardFormula yields group 1, and
                // 0.9 on prestigeLevel yields no ab_prestigeLevel field on events.
                PlayerPrefs.SetFloat("abr_rewardFormula", 0.1f);
                PlayerPrefs.SetFloat("abr_prestigeLevel", 0.9f);
            });
            AnalyticsWrapper.LogEvent("testKept", new Dictionary<string, object> { ["source"] = "test" });
            // Pausing writes the pending events to the gg_an_el file in the save folder.
            game.Run("pause");
            Assert.Contains("testKept", File.ReadAllText(Path.Combine(game.SaveDir, "gg_an_el")));
            AnalyticsWrapper.LogEvent("testQuit");
            // The restart sends what was kept. Because WaitFor returns every event received so
            // far, testKept is found once testQuit has arrived.
            game.Restart();
            JsonNode e = server.WaitFor(game, "testQuit").Single(x => (string)x["type"] == "testKept");
            Assert.Equal("test", (string)e["source"]);
            // Every event carries default fields: platform, app id, version, a 32-character
            // session id, a device id, a millisecond timestamp and the player's progress.
            Assert.Equal("android", (string)e["os"]);
            Assert.Equal("com.examplestudio.idlearrows", (string)e["app_id"]);
            Assert.Equal("1.0", (string)e["version"]);
            Assert.Equal(32, ((string)e["sid"]).Length);
            Assert.False(string.IsNullOrEmpty((string)e["udid"]));
            Assert.True((double)e["time"] > 1.5e12);
            Assert.Equal(1, (double)e["playerLevel"]);
            Assert.Equal(1, (double)e["enemyLevel"]);
            Assert.Equal(0, (double)e["prestigeCount"]);
            Assert.Equal(1, (double)e["ab_rewardFormula"]);
            Assert.Null(e["ab_prestigeLevel"]);
        }

        [Fact]
        public void RewardedAdsLoadShowRewardReloadAndReportUnavailable()
        {
            using var game = new GameSession(tutorialDone: true);
            // Creating the session initializes mobile ads and loads a rewarded video.
            Assert.Contains("MobileAds.Initialize(ca-app-pub-0000000000000000~0000000000)", MobileAds.Calls);
            Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
            // One watched ad gives about five minutes of speed boost, and another video is loaded
            // straight after.
            Assert.Contains("speed boost 04:5", game.Run("click SpeedBoostButton", "wait 1", "click WatchAdButton", "wait 1", "show"));
            Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
            RewardBasedVideoAd.Fill = false;
            // The video already loaded still plays and adds five more minutes; only the reload
            // after it fails.
            Assert.Contains("speed boost 09:5", game.Run("click WatchAdButton", "wait 1", "show"));
            // With nothing loaded, a third request shows the error and leaves the boost unchanged.
            string screen = game.Run("click WatchAdButton", "wait 1", "show");
            Assert.Contains("errors: No video is available right now. Try again later.", screen);
            Assert.Contains("speed boost 09:5", screen);
            RewardBasedVideoAd.Fill = true;
            // Once fill returns, the game loads again within 30 seconds.
            game.Run("wait 30");
            Assert.True(RewardBasedVideoAd.Instance.IsLoaded());
        }

        [Fact]
        public void DebugKeysSpawnCratesAndWeaponsAndResetTheSpinTimer()
        {
            using var game = new GameSession(tutorialDone: true);
            game.Restart(d =>
            {
                // With the spin reset five hours ahead, the daily spin button is off.
                d.playerData.playerLevel = 3;
                d.timestampData.spinResetTime = DateTime.Now.AddHours(5);
            });
            Assert.Contains("[DailySpinButton (off)]", game.Show());
            // Between them, the seven key presses fill merge slots with a crate and weapons of
            // levels 3, 12, 24, 35 and 50, and reset the spin timer.
            string screen = game.Run("key F", "key Keypad3", "key LeftControl+Keypad2", "key RightControl+Keypad4", "key LeftAlt+Keypad5",
                "key Space+Keypad0", "key Y", "wait 1", "show");
            string merge = screen.Split('\n').Single(l => l.StartsWith("merge:"));
            foreach (string content in new[] { "crate", "lv3", "lv12", "lv24", "lv35", "lv50" })
                Assert.Matches(": " + content + "(,|$)", merge.TrimEnd());
            Assert.Contains("[DailySpinButton]", screen);
            Assert.True(GameSession.Data.timestampData.spinResetTime <= DateTime.Now);
        }

        // ---- the rules they rest on ----

        [Fact]
        public void OfflineEarningsStopAtTheCapAndNeedWeaponsOnThePlatform()
        {
            using var game = new GameSession(tutorialDone: true);
            game.Restart(d =>
            {
                // A value of 0.9 puts rewardFormula in group 0.
                PlayerPrefs.SetFloat("abr_rewardFormula", 0.9f);
                d.playerData.lastActiveTime = DateTime.Now.AddHours(-3);
            });
            // With no weapon on the platform, three hours away earn nothing and no welcome screen
            // appears.
            Assert.Equal(0, GameSession.Game.tempData.offlineEarnings);
            Assert.DoesNotContain("screen Welcome", game.Run("wait 1", "show"));
            game.Restart(d =>
            {
                // Thirty days away with a weapon would earn far more than the cap, so the result
                // equals the cap.
                Place(d, 201, 9);
                d.playerData.lastActiveTime = DateTime.Now.AddDays(-30);
            });
            // The cap: twenty boss kills of the wave the absence began at (group 0: 7.5 x 1500 each).
            Assert.Equal(20 * 7.5 * 1500, GameSession.Game.tempData.offlineEarnings, 3);
            // Even so, the time away advances the enemy level.
            Assert.True(GameSession.Data.enemyData.enemyLevel > 1);
            // 20 x 7.5 x 1500 = 225000, which the formatter shows as 225K.
            Assert.Contains("\"+225K\"", game.Run("wait 1", "show"));
        }

        [Fact]
        public void RatePromptSkipsOtherLevelsAndRatedGames()
        {
            using var game = new GameSession(tutorialDone: true);
            game.Restart(d =>
            {
                // The game is already rated, so a new best of eight shows the merge screen but no
                // prompt.
                d.persistentPlayerData.gameRated = true;
                Place(d, 100, 6);
                Place(d, 101, 6);
                Place(d, 102, 7);
                Place(d, 103, 7);
            });
            Assert.Contains("screen NewMerge", game.Run("drag 100 101", "wait 2", "show"));
            Assert.DoesNotContain("screen RateGame", game.Run("click CloseButton", "wait 9", "show"));
            // The game is unrated again, but merging type 7 gives a best that is not one of the
            // prompting levels.
            GameSession.Data.persistentPlayerData.gameRated = false;
            Assert.Contains("screen NewMerge", game.Run("drag 102 103", "wait 2", "show"));
            Assert.DoesNotContain("screen RateGame", game.Run("click CloseButton", "wait 9", "show"));
        }

        [Fact]
        public void PrestigeMultiplierTakesEachPrestigesOwnEntry()
        {
            using var game = new GameSession(tutorialDone: true);
            game.Restart(d => d.persistentPlayerData.prestigeCount = 1);
            Assert.Equal(1.5f, GameSession.Data.playerData.weaponsDamageMultiplier);
            // With one prestige done, the next one is announced as +60%.
            Assert.Equal(60f, GameSession.Game.CalculatePrestigeBonusPercentage());
            // The next prestige gives the +60% it announces (issue 16 #5).
            game.Scene.GameController.Prestige();
            // Multipliers compound: 1.5 x 1.6 = 2.4.
            Assert.Equal(1.5f * 1.6f, GameSession.Data.playerData.weaponsDamageMultiplier, 4);
            // Weapon 0's damage divided by its rate of fire is 20 x 2.4 = 48 after the prestige.
            Assert.Equal(20 * 2.4, GameSession.Game.GetWeaponDamage(0) / GameSession.Game.staticData.weapons[0].rateOfFire, 3);
            game.Restart(d => d.persistentPlayerData.prestigeCount = 9);
            Assert.Equal(1.5f * 1.6f * 1.7f * 1.8f * 1.9f * 16f, GameSession.Data.playerData.weaponsDamageMultiplier, 2);
            // After nine prestiges the next bonus announced is +100%.
            Assert.Equal(100f, GameSession.Game.CalculatePrestigeBonusPercentage());
        }

        [Fact]
        public void AbGroupsPickTheRewardFormulaAndThePrestigeLevel()
        {
            using var game = new GameSession(tutorialDone: true);
            game.Restart(d =>
            {
                // A value of 0.1 gives rewardFormula group 1. The 0.6 for prestigeLevel shows up
                // in the level at which the prestige tutorial starts.
                PlayerPrefs.SetFloat("abr_rewardFormula", 0.1f);
                PlayerPrefs.SetFloat("abr_prestigeLevel", 0.6f);
                d.playerData.playerLevel = 9;
            });
            Assert.Equal(1, Analytics.GetGroupForABTest("rewardFormula"));
            // In group 1, the gold for arguments (1, 10) is 13.8 x 1300 = 17940, and for (2, 1) it
            // is 0.3 x 1300 x 1.072.
            Assert.Equal(13.8 * 1300, GameSession.Game.CalculateEnemyGold(1, 10), 1);
            Assert.Equal(0.3 * 1300 * 1.072, GameSession.Game.CalculateEnemyGold(2, 1), 1);
            // Twenty boss XP from level 9 reach this group's prestige level, and the prestige
            // tutorial begins.
            PlayerLevelHelper.Instance.GainBossXp(20);
            Assert.Contains("screen Tutorial (step Prestige1", game.Run("wait 1", "show"));
            game.Restart(d =>
            {
                PlayerPrefs.SetFloat("abr_rewardFormula", 0.5f);
                PlayerPrefs.SetFloat("abr_prestigeLevel", 0.2f);
                d.playerData.playerLevel = 9;
                d.persistentPlayerData.tutorialState = TutorialState.MainTutorialFinished;
            });
            // A value of 0.5 falls in group 0, which pays 7.5 x 1500 and 1500 x 1.072 for the same
            // arguments.
            Assert.Equal(0, Analytics.GetGroupForABTest("rewardFormula"));
            Assert.Equal(7.5 * 1500, GameSession.Game.CalculateEnemyGold(1, 10), 1);
            Assert.Equal(1500 * 1.072, GameSession.Game.CalculateEnemyGold(2, 1), 1);
            PlayerLevelHelper.Instance.GainBossXp(20);
            Assert.Equal(10, GameSession.Data.playerData.playerLevel);
            // In this prestigeLevel group, level 10 is not enough to start the tutorial.
            Assert.DoesNotContain("screen Tutorial", game.Run("wait 1", "show"));
            PlayerLevelHelper.Instance.GainBossXp(80);
            // Eighty more boss XP lift the player to at least level 15, and there the tutorial
            // appears.
            Assert.True(GameSession.Data.playerData.playerLevel >= 15);
            Assert.Contains("screen Tutorial (step Prestige1", game.Run("wait 1", "show"));
        }

        [Fact]
        public void AnalyticsDropsReservedKeysAndResendsAFailedBatch()
        {
            // The constructor reserves a port and redirects the game's requests, but nothing
            // listens until Start, so the first send fails.
            using var server = new AnalyticsServer();
            using var game = new GameSession();
            // A first run's empty files are closed again once read (issue 16 #9, #11): the log is kept on pause.
            game.Run("pause", "resume");
            Assert.Contains("session_start", File.ReadAllText(Path.Combine(game.SaveDir, "gg_an_el")));
            // The reserved keys type, sid and os are overwritten by the defaults; ab_ keys,
            // booleans and nulls are dropped; and plain numbers pass through.
            AnalyticsWrapper.LogEvent("testRetry", new Dictionary<string, object>
            {
                ["type"] = "x", ["sid"] = "x", ["os"] = "x", ["ab_mine"] = 7, ["flag"] = true, ["mine"] = 2, ["none"] = null
            });
            // The first send finds nothing listening: the game logs the error and keeps the batch for the next send.
            StringWriter log = new StringWriter();
            TextWriter error = Console.Error;
            Console.SetError(log);
            try
            {
                // The loop runs at most 240 quarter-second steps, 60 seconds of game time, and
                // stops as soon as the error reaches standard error.
                for (int i = 0; i < 240 && !log.ToString().Contains("API ERROR"); i++)
                    game.Run("wait 0.25");
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.Contains("API ERROR", log.ToString());
            // Starting the server only now shows that the failed batch is sent again on a later
            // attempt.
            JsonNode e = server.Start().WaitFor(game, "testRetry").Single(x => (string)x["type"] == "testRetry");
            Assert.NotEqual("x", (string)e["sid"]);
            Assert.Equal("android", (string)e["os"]);
            Assert.Null(e["ab_mine"]);
            Assert.Null(e["flag"]);
            Assert.Equal(2, (double)e["mine"]);
            Assert.Null(e["none"]);
        }

        // The analytics server's replacement (stubs/AnalyticsServer) on a free port of this machine, where URL_REWRITE points the
        // game's requests; it appends each event it receives to a file, a JSON line each. Start runs it.
        sealed class AnalyticsServer : IDisposable
        {
            /// <summary>
            /// Holds the variable's earlier value, which Dispose puts back.
            /// </summary>
            readonly string rewrite = Environment.GetEnvironmentVariable("URL_REWRITE");
            /// <summary>
            /// Each server gets its own temporary folder, which Dispose deletes together with the
            /// events file.
            /// </summary>
            readonly string file = Path.Combine(Directory.CreateTempSubdirectory("analytics-test").FullName, "events");
            readonly int port;
            Process process;

            public AnalyticsServer()
            {
                // Port 0 lets the system pick a free port. The listener is stopped at once so the
                // server process can bind that port.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                // From here on, the game's analytics requests are rewritten to go to this port.
                Environment.SetEnvironmentVariable("URL_REWRITE", "https://analytics.example=http://127.0.0.1:" + port);
            }

            public AnalyticsServer Start()
            {
                ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
                // Runs the server assembly that sits beside the tests, giving it the port and the
                // events file as arguments.
                foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "AnalyticsServer.dll"), port.ToString(), file })
                    start.ArgumentList.Add(arg);
                process = Process.Start(start);
                return this;
            }

            // Runs the game until the server has received an event of that type; returns all the events it received.
            public List<JsonNode> WaitFor(GameSession game, string type)
            {
                // Waits at most sixty seconds of real time.
                Stopwatch clock = Stopwatch.StartNew();
                while (clock.Elapsed < TimeSpan.FromSeconds(60))
                {
                    string text = File.Exists(file) ? File.ReadAllText(file) : "";
                    // A file that does not end in a newline may be half-written, so it is parsed
                    // only when its last line is complete.
                    List<JsonNode> events = text.EndsWith('\n') ? text.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => JsonNode.Parse(l)).ToList() : null;
                    if (events != null && events.Any(e => (string)e["type"] == type))
                        return events;
                    // Advancing game time lets the game send its next batch, and the short sleep
                    // gives the server process a moment to write.
                    game.Run("wait 0.25");
                    Thread.Sleep(1);
                }
                throw new TimeoutException("no event " + type);
            }

            public void Dispose()
            {
                // Restores the variable before anything else, so later sessions send their
                // requests as they did before this server.
                Environment.SetEnvironmentVariable("URL_REWRITE", rewrite);
                // The process is null when Start was never called.
                process?.Kill();
                process?.WaitForExit();
                Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }
    }
}
