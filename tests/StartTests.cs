/*
 * Plays a new game session through its opening screens, checks the starting balances and the
 * weapon bought into slot 100, and checks that a restart keeps that weapon.
 */
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void NewGameStartsAndRestartRestoresWeapons()
        {
            using var game = new GameSession();
            string screen = game.Show();
            Assert.Contains("gold 2K | crystals 20 | level 1", screen);
            Assert.Contains("Wave 1", screen);
            Assert.Contains("104: locked", screen);
            game.Run("click OkButton", "wait 1", "click OkButton", "wait 1", "click BuyWeaponButton", "wait 1");
            Assert.Contains("100: lv1", game.Show());
            game.Restart();
            Assert.Contains("100: lv1", game.Show());
        }
    }
}
