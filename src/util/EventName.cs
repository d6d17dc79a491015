/*
 * Shared event-name strings for game resume and gold and crystal changes.
 */
namespace mobi.garnodor.util
{
	public class EventName
	{
		public static string GameResume = "GameResume";

		public static string GoldChanged = "GoldChanged";
		public static string CrystalChanged = "CrystalChanged";
	}
}
