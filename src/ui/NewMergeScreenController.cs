/*
 * Plays the reveal after a merge that reached a new top weapon level. Two icons of the previous
 * level spread apart, rush together and become the new level's icon, which pulses while a
 * background effect grows. OnEnable resets every piece to its start state before starting the
 * coroutine, so each opening replays the whole sequence. The weapon name and DPS appear only after
 * the icons meet. Closing either advances the tutorial or may set the rate screen flag before the
 * normal close.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using mobi.garnodor.data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor.ui
{
    public class NewMergeScreenController : BaseScreenController
    {
        public TextMeshProUGUI DpsText;

        public GameObject Effect;
        private GameDataController gd;
        public RectTransform MergedVisual1;
        public RectTransform MergedVisual2;

        public TextMeshProUGUI NameText;

        public override void OnEnable()
        {
            gd = GameDataController.Instance;

            var maxWeaponLevel = gd.persistentData.playerData.maxMergeLevel;
            // Both starting icons use the level one below the current maximum merge level, which
            // is the level that was merged.
            var secondMaxWeaponLevel = maxWeaponLevel - 1;
            Effect.SetActive(false);
            NameText.gameObject.SetActive(false);
            DpsText.gameObject.SetActive(false);
            MergedVisual1.GetComponent<Image>().sprite =
                AtlasRepository.Instance.WeaponsAtlas.GetSprite($"WeaponIcon{secondMaxWeaponLevel}");
            MergedVisual1.gameObject.SetActive(true);
            MergedVisual2.GetComponent<Image>().sprite =
                AtlasRepository.Instance.WeaponsAtlas.GetSprite($"WeaponIcon{secondMaxWeaponLevel}");
            MergedVisual2.gameObject.SetActive(true);

            // Fixed start positions of ±200 make every opening begin from the same layout,
            // wherever an earlier run left the icons.
            MergedVisual1.anchoredPosition = new Vector2(-200, MergedVisual1.anchoredPosition.y);
            MergedVisual2.anchoredPosition = new Vector2(200, MergedVisual2.anchoredPosition.y);

            base.OnEnable();
            StartCoroutine(MergeAnimRoutine());
        }

        private IEnumerator MergeAnimRoutine()
        {
            yield return new WaitForSeconds(1f);

            AudioController.Instance.Play(SfxType.Merge, 0.2f, 1);
            float mover = 0;
            var targetStartPosX = MergedVisual2.anchoredPosition.x;
            var curStartPosX = MergedVisual1.anchoredPosition.x;

            // The first phase moves each icon outward by up to 200 over about 0.2 s. Because mover
            // grows after the position is set, the last frame stops a little short of the full
            // offset.
            while (mover < 1)
            {
                var deltaTime = 5f * Time.deltaTime;
                MergedVisual2.anchoredPosition = new Vector2(
                    targetStartPosX + Utils.EaseOutQuad(0, 200, mover), MergedVisual2.anchoredPosition.y);
                MergedVisual1.anchoredPosition = new Vector2(
                    curStartPosX - Utils.EaseOutQuad(0, 200, mover), MergedVisual1.anchoredPosition.y);
                mover += deltaTime;
                yield return null;
            }

            // The second phase starts from where the icons actually stopped and moves each one 400
            // toward the other, so both arrive near the centre from about ±400.
            targetStartPosX = MergedVisual2.anchoredPosition.x;
            curStartPosX = MergedVisual1.anchoredPosition.x;
            mover = 0;

            while (mover < 1)
            {
                var deltaTime = 5f * Time.deltaTime;
                MergedVisual2.anchoredPosition = new Vector2(
                    targetStartPosX - Utils.EaseOutQuad(0, 400, mover), MergedVisual2.anchoredPosition.y);
                MergedVisual1.anchoredPosition = new Vector2(
                    curStartPosX + Utils.EaseOutQuad(0, 400, mover), MergedVisual1.anchoredPosition.y);
                mover += deltaTime;
                yield return null;
            }

            var maxWeaponLevel = gd.persistentData.playerData.maxMergeLevel;
            MergedVisual1.GetComponent<Image>().sprite =
                AtlasRepository.Instance.WeaponsAtlas.GetSprite($"WeaponIcon{maxWeaponLevel}");

            MergedVisual2.gameObject.SetActive(false);
            // Static weapon data is looked up with maxMergeLevel - 1, while the icon uses
            // maxMergeLevel itself.
            var weaponData = gd.staticData.GetWeaponDataByTypeId(maxWeaponLevel - 1);
            NameText.text = weaponData.name;
            var boost = gd.persistentData.playerData.speedBoostDuration > 0 ? 2 : 1;
            // DPS divides damage by the rate of fire, and a speed boost halves the rate: damage
            // 120 with rate 2 shows 60, or 120 while boosted.
            DpsText.text = $"DPS: {NumericalFormatter.Format(gd.GetWeaponDamage(weaponData.typeId) / (weaponData.rateOfFire / boost))}";
            NameText.gameObject.SetActive(true);
            DpsText.gameObject.SetActive(true);

            // The pulse starts at scale 1, grows to 1.5 and shrinks back at 10 per second, about
            // 0.05 s each way. Clamping puts the icon back at exactly 1.
            mover = 1;
            while (mover < 1.5f)
            {
                var deltaTime = 10f * Time.deltaTime;
                mover += deltaTime;
                if (mover > 1.5f) mover = 1.5f;
                MergedVisual1.transform.localScale = new Vector3(mover, mover, mover);
                yield return null;
            }

            while (mover > 1)
            {
                var deltaTime = 10f * Time.deltaTime;
                mover -= deltaTime;
                if (mover < 1) mover = 1;
                MergedVisual1.transform.localScale = new Vector3(mover, mover, mover);
                yield return null;
            }

            // The effect starts from zero scale every time and grows to 3 in x and y over about
            // 0.3 s, with z kept at 1.
            Effect.transform.localScale = Vector3.zero;
            Effect.SetActive(true);

            mover = 0;
            while (mover < 3)
            {
                var deltaTime = 10f * Time.deltaTime;
                mover += deltaTime;
                if (mover > 3f) mover = 3f;
                Effect.transform.localScale = new Vector3(mover, mover, 1);
                yield return null;
            }
        }

        public override void OnCloseButtonClicked()
        {
            // During this tutorial step, closing hands over to the tutorial screen and skips the
            // normal close.
            if (gd.persistentData.persistentPlayerData.tutorialState == TutorialState.MergeWeapons2)
            {
                UiController.Instance.ShowAndAdvanceTutorialScreen();
                return;
            }

            // Reaching level 8 or 13 without having rated the game only sets a flag for the rate
            // screen; nothing is shown here.
            if ((gd.persistentData.playerData.maxMergeLevel == 8 && !gd.persistentData.persistentPlayerData.gameRated) ||
                (gd.persistentData.playerData.maxMergeLevel == 13 && !gd.persistentData.persistentPlayerData.gameRated))
            {
                gd.tempData.showRateScreen = true;
            }

            base.OnCloseButtonClicked();
        }
    }
}
