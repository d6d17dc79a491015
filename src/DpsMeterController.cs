/*
 * Shows damage per second once per interval. Other code reports hits through AddDamage on the
 * static Instance. Each interval, the summed damage per second plus the total weapon DPS from game
 * data is written to the text, and the sum is reset.
 */
using mobi.garnodor.data;
using TMPro;
using UnityEngine;

namespace mobi.garnodor
{
	public class DpsMeterController : MonoBehaviour
	{
		public static DpsMeterController Instance;

		const float Interval = 1.0f;

		public TextMeshProUGUI DpsMeterText;

		float timeLeft;

		double accumDps = 0.0;

		GameDataController gd;

		void Awake()
		{
			Instance = this;
		}

		void Start()
		{
			gd = GameDataController.Instance;
			timeLeft = Interval;
		}

		public void AddDamage(double damage)
		{
			accumDps += damage;
		}

		void Update()
		{
			timeLeft -= Time.deltaTime;

			if (timeLeft <= 0.0f)
			{

				// With Interval at 1 second, this equals the damage summed since the last refresh.
				double dps = accumDps / Interval;
				dps += gd.GetTotalWeaponDps();
				DpsMeterText.text = NumericalFormatter.Format(dps);

				timeLeft = Interval;
				accumDps = 0.0f;
			}

		}
	}
}
