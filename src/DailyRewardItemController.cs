/*
 * Fills one daily-reward cell with the day number, a caption chosen by reward type, and a sprite
 * looked up by name in the screen atlas. Gold captions go through a localization term. Speed and
 * lucky-spin captions are built from localized text plus the amount. Crystal and weapon rewards
 * leave the caption as it is.
 */
using System;
using I2.Loc;
using mobi.garnodor.data;
using mobi.garnodor.ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace mobi.garnodor
{
	public class DailyRewardItemController : MonoBehaviour
	{
		public TextMeshProUGUI DayText;
		public TextMeshProUGUI RewardText;
		public Image RewardVisual;

		public void UpdateWithData(int day, DailyRewardData data)
		{
			DayText.text = day.ToString();

			switch (data.typeId)
			{
				case RewardType.Gold:
					RewardText.GetComponent<Localize>().PrimaryTermModifier = Localize.TermModification.ToUpper;
					RewardText.GetComponent<Localize>().SetTerm("DailyRewardCoins" + data.subTextId);
					break;
				case RewardType.Speed:
					RewardText.text = ScriptLocalization.Speed.ToUpper() + " x" + data.amount;
					break;
				case RewardType.LuckySpin:
					RewardText.text = ScriptLocalization.DailyRewardLuckySpin.ToUpper() + " x" + data.amount;
					break;
				case RewardType.Crystal:
				case RewardType.Weapon:
					break;
				default:
					// Any reward type not listed above throws, so new types need a case here.
					throw new ArgumentOutOfRangeException();
			}

			// The sprite name is the type name, with the sub-type appended only for crystal and
			// weapon; a Crystal reward with subTypeId 2 looks up "Crystal2".
			var resource = data.typeId.ToString();
			if (data.typeId == RewardType.Crystal || data.typeId == RewardType.Weapon)
			{
				resource += data.subTypeId;
			}
			RewardVisual.sprite = AtlasRepository.Instance.ScreenAtlas.GetSprite(resource);
			RewardVisual.preserveAspect = true;
		}
	}
}
