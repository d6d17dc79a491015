/*
 * Runs the single combat target. Projectiles entering its trigger lower the current hp kept in
 * shared temp data. Each kill pays gold, respawns a model and advances the sub-level through a
 * pack of minions to a timed boss. Progress lives in the saved enemy data (level, sub-level,
 * stuckAtBoss); hp, boss timer and tap count live in temp data. Beating the boss moves to the next
 * level. A timeout or Leave Fight sends the player back to sub-level 1, stuck until Call Boss is
 * pressed. ResetEnemy, called from Start, caches the references that Update and the hit handler
 * need.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using mobi.garnodor.data;
using mobi.garnodor.screen;
using mobi.garnodor.ui;
using mobi.garnodor.util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor
{
    public class EnemyController : MonoBehaviour
    {
        /// <summary>
        /// Full local scale of the model holder for minions and for bosses. A spawn shrinks the
        /// current model to zero and grows the new one back to one of these.
        /// </summary>
        private const float EnemyScale = 7.5f;
        private const float BossScale = 10.5f;
        /// <summary>
        /// Scale units per second for the spawn shrink and grow. A minion at 7.5 takes about 0.125
        /// seconds each way; a boss at 10.5 takes about 0.175.
        /// </summary>
        private const float ScaleAnimSpeed = 60f;

        /// <summary>
        /// Number of boss models that GetCurBossIndex cycles through by enemy level.
        /// </summary>
        private const int TotalModelCount = 44;

        private GameObject activeModel;

        private Animator anim;

        private bool bossActive;
        public Image BossTimeBar;
        public TextMeshProUGUI BossTimerText;
        public Button CallBossButton;

        public GameObject CurAvatar;

        private int curAvatarIndex;
        public TextMeshProUGUI CurBossLevelText;
        public Image EnemyHealthBar;
        public TextMeshProUGUI EnemyHealthText;
        public TextMeshProUGUI EnemyNameText;
        /// <summary>
        /// Saved progress (level, sub-level, stuckAtBoss), re-read from gd in ResetEnemy and
        /// UpdateEnemyHud.
        /// </summary>
        private EnemyInstance enemyPersistent;
        /// <summary>
        /// Fixed tuning such as packCount and timeToBeatBoss.
        /// </summary>
        private EnemyData enemyStatic;
        private GameObject explosionFx;
        public ScrollingTextContainer FloatingGoldTextContainer;
        public ScrollingTextContainer FloatingPlayerTextContainer;
        public ScrollingTextContainer FloatingWeaponTextContainer;
        private GameDataController gd;
        /// <summary>
        /// Maximum hp of the current enemy. It is the denominator of the health bar, while
        /// gd.tempData.curEnemyHp holds the remaining hp.
        /// </summary>
        public double HealthPoints;
        /// <summary>
        /// Seconds left after a kill during which weapon projectiles deal no damage; Update counts
        /// it down.
        /// </summary>
        private float immunityTimer;
        public Button LeaveFightButton;

        private GameObject models;
        public TextMeshProUGUI PackProgressText;
        private static readonly int Active = Animator.StringToHash("Active");
        private static readonly int Active2 = Animator.StringToHash("Active2");
        /// <summary>
        /// Last hp shown in EnemyHealthText, so the number is reformatted only when hp changes.
        /// </summary>
        private double storedCurHp;

        private void Awake()
        {
            // Registered in Awake, so the listener exists before Start runs.
            EventManager.AddListener(EventName.GameResume, OnGameResume);
        }

        private void Start()
        {
            ResetEnemy();
        }

        private void OnGameResume()
        {
            // Only a resume that produced offline earnings rebuilds the enemy; any other resume
            // keeps the fight as it was.
            if (GameDataController.Instance.tempData.offlineEarnings > 0)
            {
                ResetEnemy();
            }
        }

        public void ResetEnemy(bool prestige = false)
        {
            // Caches the data controller and child objects that Update and the hit handler rely
            // on, so this must run before either of them.
            gd = GameDataController.Instance;
            enemyStatic = gd.staticData.enemyData;
            enemyPersistent = gd.persistentData.enemyData;
            immunityTimer = 0;

            anim = GetComponentInChildren<Animator>();
            models = transform.Find("Enemy Models").gameObject;
            explosionFx = transform.Find("FX_Explosion_Rubble").gameObject;
            Debug.Log("Before Reset to minion pack count: " + enemyStatic.packCount + " enemySubLevel: " +
                      enemyPersistent.enemySubLevel);
            // A save taken during a boss fight (sub-level equal to packCount) is treated as a
            // failed fight. For example, packCount 10 with sub-level 10 resets to sub-level 1 and
            // marks the player stuck at the boss. After prestige, or mid-pack, only the boss UI is
            // hidden.
            ResetFromBossToMinion(!prestige && enemyStatic.packCount == enemyPersistent.enemySubLevel);
            UpdateEnemyHud();
            gd.Save();
        }

        public void UpdateEnemyHud()
        {
            enemyStatic = gd.staticData.enemyData;
            enemyPersistent = gd.persistentData.enemyData;
            // Recomputes maximum hp from the current level; the last line of this method refills
            // current hp to it.
            HealthPoints = gd.CalculateEnemyHealthByCurrentLevel();

            ChangeEnemyModel();

            // While stuck, the player must press Call Boss to retry, so that button shows and
            // Leave Fight hides.
            if (enemyPersistent.stuckAtBoss)
            {
                CallBossButton.gameObject.SetActive(true);
                LeaveFightButton.gameObject.SetActive(false);
            }
            else
            {
                CallBossButton.gameObject.SetActive(false);
            }
            CurBossLevelText.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("Num",
                gd.persistentData.enemyData.enemyLevel.ToString());
            UpdatePackProgressText();
            gd.tempData.curEnemyHp = HealthPoints;
        }

        private void Update()
        {
            // Counts down and clamps at zero, so a large frame delta can't leave a negative timer.
            if (immunityTimer > 0)
            {
                immunityTimer -= Time.deltaTime;
                if (immunityTimer < 0)
                {
                    immunityTimer = 0;
                }
            }

            // The bar shows remaining over maximum hp; for example, 250 of 1000 gives 0.25.
            EnemyHealthBar.fillAmount = (float) (gd.tempData.curEnemyHp / HealthPoints);
            if (!storedCurHp.Equals(gd.tempData.curEnemyHp))
            {
                storedCurHp = gd.tempData.curEnemyHp;
                EnemyHealthText.text = NumericalFormatter.Format(gd.tempData.curEnemyHp);
            }


            // Everything below drives the boss countdown and runs only while a boss fight is on.
            if (!bossActive)
            {
                return;
            }

            // Timer value before this frame's decrement, used to detect the frame on which the
            // timer crosses 20 seconds.
            var curRemWithoutDelta = gd.tempData.bossTimer;
            gd.tempData.bossTimer -= Time.deltaTime;
            var curDps = gd.GetTotalWeaponDps();
            // Same tap damage sum as the HUD's tap label, then multiplied by 10 for the hint
            // estimate.
            var tapDps = gd.staticData.playerData.baseWeaponDamage + curDps * gd.staticData.playerData.damageModifier;
            tapDps *= 10;
            var curState = gd.persistentData.persistentPlayerData.tutorialState;
            // Shows the tap hint on the frame the timer drops below 20 seconds, if all of these
            // hold: the player has tapped at most 8 times, weapons alone would not finish the boss
            // in the remaining time, weapons plus taps would, and the tutorial has reached the tap
            // step. For example, a timer going from 20.01 to 19.99 with curDps 10, tapDps 100 and
            // 1000 hp gives 200 < 1000 < 2200, so the hand shows.
            if (curRemWithoutDelta > 20 && gd.tempData.bossTimer < 20 && gd.tempData.tapCount <= 8 &&
                curDps * gd.tempData.bossTimer < gd.tempData.curEnemyHp &&
                (curDps + tapDps) * gd.tempData.bossTimer > gd.tempData.curEnemyHp && curState >= TutorialState.TapExplanation)
            {
                HandController.Instance.ShowHand(EnemyHealthBar.gameObject, new Vector2(300, -300));
            }

            // Once the player has tapped more than 8 times, the hint is hidden.
            if (gd.tempData.tapCount > 8)
            {
                HandController.Instance.HideHand();
            }

            BossTimerText.text = gd.tempData.bossTimer.ToString("F1");
            BossTimeBar.fillAmount = gd.tempData.bossTimer / enemyStatic.timeToBeatBoss;
            if (gd.tempData.bossTimer > 0)
            {
                return;
            }

            // Time ran out, so this is a failed boss fight.
            ResetFromBossToMinion();
        }

        /// <summary>
        /// With bossFightFailed false, it only hides the boss UI and the hint. With true (the
        /// default, used by timeout and Leave Fight), it also logs the failure, sends the player
        /// back to sub-level 1 stuck at the boss, saves and respawns a minion.
        /// </summary>
        private void ResetFromBossToMinion(bool bossFightFailed = true)
        {
            bossActive = false;

            BossTimeBar.gameObject.SetActive(false);
            LeaveFightButton.gameObject.SetActive(false);
            HandController.Instance.HideHand();
            if (!bossFightFailed)
            {
                return;
            }

            Dictionary<string, object> param = new Dictionary<string, object>();
            param["tapCount"] = gd.tempData.tapCount;
            AnalyticsWrapper.LogEvent("waveFailed", param);

            CallBossButton.gameObject.SetActive(true);

            // stuckAtBoss stops minion kills from advancing the pack; see the kill branch of
            // OnTriggerEnter.
            enemyPersistent.stuckAtBoss = true;

            enemyPersistent.enemySubLevel = 1;
            UpdatePackProgressText();

            gd.Save();

            StartCoroutine(SpawnEnemyRoutine());
        }

        public void OnCallBossClicked()
        {
            CallBossButton.gameObject.SetActive(false);
            LeaveFightButton.gameObject.SetActive(true);
            // Jumping the sub-level straight to packCount makes the spawn and the model choice
            // treat the next enemy as the boss.
            enemyPersistent.enemySubLevel = enemyStatic.packCount;
            UpdatePackProgressText();
            StartBossTimer();
            StartCoroutine(SpawnEnemyRoutine());
        }

        public void OnLeaveFightClicked()
        {
            ResetFromBossToMinion();
        }

        private void OnTriggerEnter(Collider other)
        {
            // Searches the parent chain because the collider may sit on a child of the projectile
            // object.
            var projectile = other.GetComponentInParent<ProjectileController>();
            if (!projectile)
            {
                return;
            }

            // Weapon hits pick hit animation 0 or 1 and player hits pick 2 or 3, since the upper
            // bound of an int Random.Range is exclusive. Both then jump into the shared damage
            // code; Normal hits take damage without an animation.
            switch (projectile.HitType)
            {
                case ProjectileHitType.Weapon:
                    AnimateHit(0, 2);
                    goto case ProjectileHitType.Normal;
                case ProjectileHitType.Player:
                    AnimateHit(2, 4);
                    goto case ProjectileHitType.Normal;
                case ProjectileHitType.Normal:

                    ScrollingTextContainer textContainer;
                    // Player projectiles always deal damage and feed the DPS meter; weapon
                    // projectiles are ignored during the post-kill immunity.
                    if (projectile.IsPlayer)
                    {
                        textContainer = FloatingPlayerTextContainer;
                        DpsMeterController.Instance.AddDamage(projectile.Damage);
                        gd.tempData.curEnemyHp -= projectile.Damage;
                    }
                    else
                    {
                        textContainer = FloatingWeaponTextContainer;
                        if (immunityTimer <= 0)
                        {
                            gd.tempData.curEnemyHp -= projectile.Damage;
                        }
                    }

                    textContainer.AddText(NumericalFormatter.Format(projectile.Damage));

                    // On a kill, hp is clamped to 0 for the bar and a one-second weapon immunity
                    // starts. Gold is computed from the sub-level before it is advanced.
                    if (gd.tempData.curEnemyHp <= 0)
                    {
                        gd.tempData.curEnemyHp = 0;
                        immunityTimer = 1;
                        AddGold(enemyPersistent.enemyLevel, enemyPersistent.enemySubLevel);
                        // While stuck at the boss, minion kills give gold but do not advance
                        // progress; only the boss itself counts.
                        if (!enemyPersistent.stuckAtBoss ||
                            enemyPersistent.stuckAtBoss && enemyPersistent.enemySubLevel == enemyStatic.packCount)
                        {
                            UpdatePackProgress();
                        }


                        // With packCount 10, killing minion 9 makes the sub-level 10 and starts
                        // the boss timer. Killing the boss makes it 11, which is past packCount
                        // and moves to the next level.
                        if (enemyPersistent.enemySubLevel == enemyStatic.packCount)
                        {
                            StartBossTimer();
                        }
                        else if (enemyPersistent.enemySubLevel > enemyStatic.packCount)
                        {
                            AddBossXp(enemyPersistent.enemyLevel);
                            Dictionary<string, object> param = new Dictionary<string, object>();
                            param["tapCount"] = gd.tempData.tapCount;
                            AnalyticsWrapper.LogEvent("wavePassed", param);
                            PrepareNextPack();
                        }

                        StartCoroutine(SpawnEnemyRoutine());
                    }

                    // Destroys the whole projectile, which is the collider's parent when there is
                    // one.
                    if (other.gameObject.transform.parent)
                    {
                        Destroy(other.gameObject.transform.parent.gameObject);
                    }
                    else
                    {
                        Destroy(other.gameObject);
                    }

                    break;
                default:
                    // Any hit type not listed above throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void AnimateHit(int rangeMin, int rangeMax)
        {
            // Triggers only from Idle and outside a transition, so rapid hits don't restart a hit
            // animation already playing. All four triggers are cleared first so a stale one can't
            // fire later.
            if (!anim.IsInTransition(0))
            {
                if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    anim.ResetTrigger("Active0");
                    anim.ResetTrigger("Active1");
                    anim.ResetTrigger("Active2");
                    anim.ResetTrigger("Active3");
                    anim.SetTrigger("Active" + UnityEngine.Random.Range(rangeMin, rangeMax));
                }
            }
        }

        private void AddGold(int level, int subLevel)
        {
            double gold = gd.CalculateEnemyGold(level, subLevel);
            FloatingGoldTextContainer.AddText("+" + NumericalFormatter.Format(gold));
            gd.UpdateGold(gold);
        }

        private void AddBossXp(int bossLevel)
        {
            PlayerLevelHelper.Instance.GainBossXp(bossLevel);
        }

        private void UpdatePackProgress()
        {
            // Called only on kills, after gold has been awarded for the old sub-level.
            enemyPersistent.enemySubLevel++;
            UpdatePackProgressText();
        }

        private void UpdatePackProgressText()
        {
            // The last slot of a pack is the boss, so it reads BOSS instead of 10/10; minions
            // read, for example, 3/10.
            if (enemyPersistent.enemySubLevel == enemyStatic.packCount)
            {
                PackProgressText.text = "BOSS";
            }
            else
            {
                PackProgressText.text =
                    gd.persistentData.enemyData.enemySubLevel + "/" + gd.staticData.enemyData.packCount;
            }
        }

        private void PrepareNextPack()
        {
            // Clears all boss and stuck state, moves to level+1 at sub-level 1, and raises
            // lifetimeMaxWave when the new level is higher.
            bossActive = false;
            enemyPersistent.stuckAtBoss = false;
            CallBossButton.gameObject.SetActive(false);
            LeaveFightButton.gameObject.SetActive(false);
            BossTimeBar.gameObject.SetActive(false);
            enemyPersistent.enemyLevel++;
            enemyPersistent.enemySubLevel = 1;

            if (enemyPersistent.enemyLevel > gd.persistentData.persistentPlayerData.lifetimeMaxWave)
            {
                gd.persistentData.persistentPlayerData.lifetimeMaxWave = enemyPersistent.enemyLevel;
            }

            UpdatePackProgressText();
            CurBossLevelText.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("Num",
                gd.persistentData.enemyData.enemyLevel.ToString());
        }

        private IEnumerator SpawnEnemyRoutine()
        {
            explosionFx.SetActive(false);
            // Hp is refilled before the first yield, so hits arriving during the swap animation
            // already count against the new enemy.
            gd.tempData.curEnemyHp = gd.CalculateEnemyHealthByCurrentLevel();
            HealthPoints = gd.tempData.curEnemyHp;
            yield return null;

            var isBoss = enemyPersistent.enemySubLevel == enemyStatic.packCount;
            if (isBoss)
            {
                // A new boss fight clears the tap counter that the hint check in Update reads.
                gd.tempData.tapCount = 0;
            }

            var scale = isBoss ? BossScale : EnemyScale;
            
            var s = scale; //start scale
            explosionFx.SetActive(true);
            // Shrinks the current model to zero at ScaleAnimSpeed, clamping so the scale never
            // goes negative.
            while (s > 0)
            {
                var change = ScaleAnimSpeed * Time.deltaTime;
                s -= change;
                if (s < 0)
                {
                    s = 0;
                }

                activeModel.transform.parent.localScale = new Vector3(s, s, s);
                yield return null;
            }

            AudioController.Instance.Play(isBoss ? SfxType.SevenLeagueBoots : SfxType.UnrealSorcery, volume: 0.2f);
            // The model is swapped at zero scale, and the loop below grows the new one back to its
            // full scale.
            ChangeEnemyModel();
            activeModel.transform.parent.localScale = Vector3.one*scale;

            while (s < scale)
            {
                var change = ScaleAnimSpeed * Time.deltaTime;
                s += change;
                if (s > scale)
                {
                    s = scale;
                }

                activeModel.transform.parent.localScale = new Vector3(s, s, s);
                yield return null;
            }
        }

        private void ChangeEnemyModel()
        {
            if (activeModel)
            {
                activeModel.SetActive(false);
            }

            // Each avatar child covers four model indices: integer division maps index 13 to child
            // 3.
            CurAvatar.transform.GetChild(Mathf.FloorToInt(curAvatarIndex / 4)).gameObject.SetActive(false);

            // The boss model follows the level; minions are picked at random among all children of
            // the model holder.
            if (enemyPersistent.enemySubLevel == enemyStatic.packCount)
            {
                curAvatarIndex = GetCurBossIndex();
            }
            else
            {
                // Reseeds Unity's global random state from the current millisecond before the
                // draw.
                UnityEngine.Random.seed = DateTime.Now.Millisecond;
                curAvatarIndex = UnityEngine.Random.Range(0, models.transform.childCount);
            }

            activeModel = models.transform.GetChild(curAvatarIndex).gameObject;
            activeModel.SetActive(true);

            CurAvatar.transform.GetChild(Mathf.FloorToInt(curAvatarIndex / 4)).gameObject.SetActive(true);

            // The displayed name comes from a localisation term keyed by model index, for example
            // EnemyName13.
            EnemyNameText.GetComponent<I2.Loc.Localize>().SetTerm("EnemyName" + curAvatarIndex);
        }

        private void StartBossTimer()
        {
            bossActive = true;
            BossTimeBar.gameObject.SetActive(true);
            // The countdown restarts at the full time for each fight.
            gd.tempData.bossTimer = enemyStatic.timeToBeatBoss;
        }

        private int GetCurBossIndex()
        {
            // Cycles boss models by level: level 1 gives 0, level 44 gives 43, and level 45 wraps
            // to 0. Max keeps level 0 from giving -1.
            return Mathf.Max(0, (enemyPersistent.enemyLevel - 1) % TotalModelCount);
        }
    }
}
