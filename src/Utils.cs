/*
 * Static helpers for easing curves, duration text, weighted random choice, UI hit testing under
 * the pointer, and aspect-corrected viewport distances. The time helpers take seconds and drop
 * fractional parts before splitting them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace mobi.garnodor
{
	public static class Utils
	{
		/// <summary>
		/// Eases out along a quarter sine: value 0.5 gives about 0.707 of the way from start to
		/// end.
		/// </summary>
		public static float SinLerp(float start, float end, float value)
		{
			return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
		}

		/// <summary>
		/// Quadratic ease-out: value 0.5 gives start plus 0.75 of the range.
		/// </summary>
		public static float EaseOutQuad(float start, float end, float value)
		{
			end -= start;
			return -end * value * (value - 2) + start;
		}

		public static string FormatTime(float duration)
		{
			string formattedTime = "";

			// Less than a minute
			if (duration < 60)
			{
				formattedTime = string.Format("{0}s", Mathf.FloorToInt(duration));
			}
			// Less than one hour
			else if (duration < 3600)
			{
				// For example, 125.7 seconds gives 2m 5s.
				int minutes = (int)duration / 60;
				int seconds = (int)duration - (minutes * 60);
				formattedTime = string.Format("{0}m {1}s", minutes, seconds);
			}
			// More than an hour
			else
			{
				// For example, 3725 seconds gives 1h 2m 5s.
				int hours = (int)duration / 3600;
				duration -= hours * 60 * 60;
				int minutes = (int)duration / 60;
				duration -= minutes * 60;
				int seconds = (int)duration;
				formattedTime = string.Format("{0}h {1}m {2}s", hours, minutes, seconds);
			}

			return formattedTime;
		}

		public static int GetHoursOfTime(float duration)
		{
			return (int)duration / 3600;
		}

		public static int GetMinutesOfTime(float duration)
		{
			// Evaluated left to right: 3725 % 3600 is 125, and 125 / 60 is 2.
			return (int)duration % 3600 / 60;
		}

		public static int GetSecondsOfTime(float duration)
		{
			return (int)duration % 60;
		}

		public static string GetHoursFormatted(float duration)
		{
			return string.Format("{0:00}", GetHoursOfTime(duration));
		}

		public static string GetMinutesFormatted(float duration)
		{
			return string.Format("{0:00}", GetMinutesOfTime(duration));
		}

		public static string GetSecondsFormatted(float duration)
		{
			return string.Format("{0:00}", GetSecondsOfTime(duration));
		}

		public static string FormatTimeWithNoLabelInMinsAndSecs(float duration)
		{
			string formattedTime = "";

			// Less than a minute
			if (duration < 60)
			{
                formattedTime = string.Format("00:{0:00}", Mathf.FloorToInt(duration));
			}
			// More than a minute
            else
			{
				int minutes = (int)duration / 60;
				int seconds = (int)duration - (minutes * 60);
				formattedTime = string.Format("{0:00}:{1:00}", minutes, seconds);
			}
			return formattedTime;
		}

		public static string FormatTimeWithNoLabelInHoursAndMins(float duration)
		{
			string formattedTime = "";

			// Less than an hour
			if (duration < 3600)
			{
                // Below an hour only whole minutes are shown after "00:", so 150 seconds gives
                // "00:02".
                float val = duration / 60;

                formattedTime = string.Format("00:{0:00}", Mathf.FloorToInt(val));
			}
			else
			{
				int hours = (int)duration / 3600;
				int minutes = (int)((duration - (hours * 60 * 60)) / 60);

				formattedTime = string.Format("{0:00}:{1:00}", hours, minutes);
			}
			return formattedTime;
		}

		/// <summary>
		/// Walks the cumulative weights until they reach a roll in [0, 1]: for {0.2, 0.5, 0.3}, a
		/// roll of 0.6 returns 1. If the weights sum below the roll, -1 is returned.
		/// </summary>
		public static int WeightedRandom(float[] spec)
		{
			float sum = 0.0f;
			float rnd = Random.value;
			for (int i = 0; i < spec.Length; ++i)
			{
				float prob = spec[i];
				sum += prob;
				if (rnd <= sum)
				{
					return i;
				}
			}
			return -1;
		}

		public static bool IsTouchOverUi()
		{
			// True when any UI raycaster reports a hit at the current mouse position.
			PointerEventData pe = new PointerEventData(EventSystem.current);
			pe.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			List<RaycastResult> hits = new List<RaycastResult>();
			EventSystem.current.RaycastAll(pe, hits);
			return hits.Count > 0;

		}

		public static float CalculateViewportDistance(Vector2 a, Vector2 b, float w, float h)
		{
			a = OffsetPointToSquareAspect(a, w, h);
			b = OffsetPointToSquareAspect(b, w, h);

			return Vector2.Distance(a, b);
		}

		public static Vector2 OffsetPointToSquareAspect(Vector3 pos, float w, float h)
		{
			// Rescales x from a fraction of width w to a fraction of height h, centred, so x and y
			// share units; with w 1080 and h 1920, x 0 maps to 0.21875 and x 0.5 stays 0.5.
			return new Vector2((pos.x * w + (h - w) / 2) / h, pos.y);
		}
	}
}
