using UnityEngine;

namespace Garnodor
{
	/// <summary>
	/// Defines an AB-Test that you can attach to an installation and or event log.
	/// </summary>
	public class ABTest
	{
		/// <summary>
		/// Defines the percent value of the test group
		/// </summary>
		public float Percent { get; set; }

		/// <summary>
		/// The name of the test to be logged
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Defines the number of groups in the test
		/// </summary>
		public int GroupCount { get; set; }

		/// <summary>
		/// The AB test group this installation is placed in. Values will always be greater than 0.
		/// </summary>
		/// <value>The group I.</value>
		public int GroupID
		{
			get
			{
				if (!IsInTest) return 0;
				// Dividing by Percent stretches the 0..Percent range to 0..1 before it is cut into
				// GroupCount equal slices. Example: Percent 0.5, GroupCount 2, random 0.3 gives
				// ceil(0.6 × 2) = 2.
				return Mathf.CeilToInt(RandomNumber / Percent * GroupCount);
			}
		}

		/// <summary>
		/// The random number for this installation living in player prefs.
		/// </summary>
		/// <value>The random number.</value>
		float RandomNumber
		{
			get
			{
				if (randomNumberCache >= 0f)
				{
					return randomNumberCache;
				}
				// Stored per test name, so an installation keeps its group across launches, and
				// renaming a test draws a new number. -1 marks a number not yet stored.
				randomNumberCache = PlayerPrefs.GetFloat("abr_" + Name, -1f);
				if (randomNumberCache >= 0f)
				{
					return randomNumberCache;
				}
				// Random.value lies in 0..1, so Percent acts as a fraction (0.2 for a fifth of
				// installs), not as 0..100.
				randomNumberCache = UnityEngine.Random.value;
				PlayerPrefs.SetFloat("abr_" + Name, randomNumberCache);
				return randomNumberCache;
			}
		}

		/// <summary>
		/// Determines if this installation is part of the test
		/// </summary>
		/// <value><c>true</c> if this instance is in test; otherwise, <c>false</c>.</value>
		public bool IsInTest { get => RandomNumber < Percent; }

		/// <summary>
		/// The random number cache, to save repeated disk reads.
		/// </summary>
		float randomNumberCache = -1f;

		/// <summary>
		/// Instantiate the AB Test
		/// </summary>
		/// <param name="percent">The percent value of the test group</param>
		/// <param name="name">The name of the test to be logged</param>
		/// <param name="groupCount">Number of groups in the test</param>
		public ABTest(float percent, string name, int groupCount)
		{
			Percent = percent;
			Name = name;
			GroupCount = groupCount;
		}
	}
}
