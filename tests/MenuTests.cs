/*
 * Drives the start menu, settings, about, buy and ranking panels through Game.Run commands, then
 * checks the printed log, the lines from show, PlayerPrefs.txt and GameController state.
 * Billing.Answer and LocalUser.Refuse are set before the action they steer. Game.Saved, together
 * with Encrypt and Decrypt under Game.Key, reads back what the game stored. The leaderboard test
 * deletes the saved prefs and hands its second half to World.Enter.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

namespace Telrovel.Echelon.Tests
{
    /// <summary>Launch, the start menu and its panels, and the phone's services that they reach.</summary>
    public class MenuTests
    {
        [Fact]
        public void LaunchSavesDefaultsSignsInPlaysThemeZeroAndKeepsOneController()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            string[] shown = game.Run("wait 1", "show");
            // Keys are expected in this write order, each line holding the key before a tab.
            // ECHELON.0 and ECHELON.1 are stored encrypted and the other three as plain text.
            Assert.Equal(new[] { "ECHELON.0", "ECHELON.2", "ECHELON.1", "ECHELON.3", "ECHELON.4" }, File.ReadAllLines("PlayerPrefs.txt").Select(l => l.Split('\t')[0]));
            // On a first launch ECHELON.0 decrypts to 32 characters, and ECHELON.1, the saved
            // best, decrypts to 0.
            Assert.Equal(32, Game.Saved("ECHELON.0").Decrypt(Game.Key).Length);
            Assert.Equal("0", Game.Saved("ECHELON.1").Decrypt(Game.Key));
            Assert.Equal(new[] { "0", "0", "0" }, new[] { "ECHELON.2", "ECHELON.3", "ECHELON.4" }.Select(Game.Saved));
            // Scene 0 is reported twice during launch, yet exactly one object may carry a
            // GameController.
            Assert.Equal(2, game.Printed.Split('\n').Count(l => l == "[scene] 0"));
            Assert.Contains("[signin] signed in", game.Printed);
            Assert.Contains("audio Theme0", shown);
            Assert.Single(Engine.Objects, o => o.GetComponent<GameController>() != null);
            Assert.Equal(new Color(96 / 255f, 125 / 255f, 139 / 255f), GameController.Instance.GetColor("Backcolor"));
        }

        [Fact]
        public void SavedMuteIsAppliedAtLaunch()
        {
            if (World.Outside(this))
                return;
            // The prefs are written before the Game exists so that launch reads them: an encrypted
            // best of 900, and ECHELON.2 set to 1, which the sound test ties to muting.
            File.WriteAllLines("PlayerPrefs.txt", new[] { "ECHELON.0\t" + "id".Encrypt(Game.Key), "ECHELON.1\t" + "900".Encrypt(Game.Key), "ECHELON.2\t1" });
            var game = new Game();
            Assert.Contains("audio Theme0 (muted)", game.Run("wait 1", "show"));
            Assert.Equal(900, GameController.Instance.Best);
        }

        [Fact]
        public void MenuRevealsItsTargetsThenEnablesTheButtons()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            string[] early = game.Run("wait 1", "show");
            // One second in, the menu is still revealing: Start is present but disabled, and Rate
            // has not appeared yet.
            Assert.Contains("button Start (disabled)", early);
            Assert.DoesNotContain(early, l => l.StartsWith("button Rate"));
            string[] shown = game.Run("wait 2", "show");
            // Eight button sounds are expected, the same count as the eight text and button lines
            // compared next.
            Assert.Equal(8, game.Printed.Split('\n').Count(l => l == "[sound] button"));
            Assert.Equal(new[] { "text Title: ECHELON", "button Start", "button Settings", "button Ranking", "button Buy", "button Facebook", "button Twitter", "button Rate" },
                shown.Where(l => l.StartsWith("text") || l.StartsWith("button")));
        }

        [Fact]
        public void StartResetsTheRunAndLoadsThePlayScene()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 3");
            // Leftover run state is set before Start, which must bring Score to 0, Power to 6,
            // Wave to 1 and Trials to 0 whatever these held.
            GameController.Instance.Score = 700;
            GameController.Instance.Power = 1;
            GameController.Instance.Trials = 2;
            GameController.Instance.Wave = 5;
            string[] shown = game.Run("click Start", "wait 0.1", "show");
            Assert.Contains("[scene] 1", shown);
            Assert.Contains("audio Theme1", shown);
            Assert.Equal(new[] { "text Rockets: 27", "text Score: 0", "text Power: 6" }, shown.Where(l => l.StartsWith("text R") || l.StartsWith("text S") || l.StartsWith("text P")).Take(3));
            Assert.Equal(new[] { 1, 0 }, new[] { GameController.Instance.Wave, GameController.Instance.Trials });
        }

        [Fact]
        public void SoundButtonsMuteSaveAndSwap()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            // Muting saves ECHELON.2 as 1, mutes every controller audio source and swaps the Sound
            // button for Mute.
            string[] muted = game.Run("wait 3", "click Settings", "click Sound", "show");
            Assert.Contains("audio Theme0 (muted)", muted);
            Assert.Contains("button Mute", muted);
            Assert.DoesNotContain("button Sound", muted);
            Assert.Equal("1", Game.Saved("ECHELON.2"));
            Assert.All(GameController.Instance.audioSources, s => Assert.True(s.mute));
            game.Run("click Back", "click Start", "wait 0.1");
            // The first rocket created in play must start muted, so mute carries into objects made
            // after the click.
            Assert.True(Engine.Objects.Select(o => o.GetComponent<RocketShape>()).First(r => r != null).sound1.mute);
            // Escape during play opens a panel where Mute is clicked to unmute. Theme1 then plays
            // unmuted and ECHELON.2 goes back to 0.
            string[] sounding = game.Run("wait 5", "key escape", "click Mute", "show");
            Assert.Contains("audio Theme1", sounding);
            Assert.Contains("button Sound", sounding);
            Assert.Equal("0", Game.Saved("ECHELON.2"));
        }

        [Fact]
        public void SettingsOpensOverTheMenuAndReturns()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            string[] settings = game.Run("wait 3", "click Settings", "show");
            // The settings panel shows only buttons, no text lines, in this order.
            Assert.Equal(new[] { "button Sound", "button About", "button Progress", "button Share", "button Rate", "button Ranking", "button Restore", "button Back" },
                settings.Where(l => l.StartsWith("button") || l.StartsWith("text")));
            // Escape and Back both close settings and bring back the menu, recognised by its Start
            // button.
            Assert.Contains("button Start", game.Run("key escape", "show"));
            game.Run("click Settings");
            Assert.Contains("button Start", game.Run("click Back", "show"));
        }

        [Fact]
        public void AboutOpensItsLinksAndReturnsToSettings()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            string[] links = game.Run("wait 3", "click Settings", "click About", "click Terms", "click Tutorial", "click Telrovel");
            Assert.Equal(new[] { "[url] http://telrovel.example/terms-of-service", "[url] http://telrovel.example/games/echelon-2d", "[url] http://telrovel.example" },
                links.Where(l => l.StartsWith("[url]")));
            // Escape and Back from About both land on settings, recognised by its Restore button.
            Assert.Contains("button Restore", game.Run("key escape", "show"));
            game.Run("click About");
            Assert.Contains("button Restore", game.Run("click Back", "show"));
        }

        [Fact]
        public void BuyAsksProductsRestoreThenBuysAndOnlyAPaidAnswerMakesPremium()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            // The first Buy click asks for products and restores, finding nothing. The second
            // click buys, and with the default answer the purchase fails and ECHELON.4 stays 0.
            string[] unpaid = game.Run("wait 3", "click Buy", "click Buy", "wait 0.1", "show");
            Assert.Equal(new[] { "[billing] products", "[billing] restore: 0 restored", "[billing] buy echelon.premium: FAILED" }, unpaid.Where(l => l.StartsWith("[billing]")));
            Assert.Contains("button Buy", unpaid);
            Assert.Equal("0", Game.Saved("ECHELON.4"));
            // Only PURCHASED makes premium: the buy line, the PREMIUM label, the removal of the
            // Buy button and ECHELON.4 set to 1 all follow from it.
            Billing.Answer = eBillingTransactionState.PURCHASED;
            string[] paid = game.Run("click Buy", "wait 0.1", "show");
            Assert.Contains("[billing] buy echelon.premium: PURCHASED", paid);
            Assert.Contains("text Premium: PREMIUM", paid);
            Assert.DoesNotContain("button Buy", paid);
            Assert.Equal("1", Game.Saved("ECHELON.4"));
            // Once premium, a further Buy click must not ask for products again.
            Assert.DoesNotContain("[billing] products", game.Run("click Buy", "wait 0.1"));
        }

        [Fact]
        public void RestoredPurchaseMakesPremiumWithoutBuying()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            // This is set before any click so that the restore step answers RESTORED, and premium
            // is then granted with no buy request.
            Billing.Answer = eBillingTransactionState.RESTORED;
            string[] shown = game.Run("wait 3", "click Buy", "wait 0.1", "show");
            Assert.Contains("[billing] restore: 1 restored", shown);
            Assert.DoesNotContain(shown, l => l.StartsWith("[billing] buy"));
            Assert.Contains("text Premium: PREMIUM", shown);
        }

        [Fact]
        public void RestoreInSettingsAsksProductsThenBuys()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            string[] shown = game.Run("wait 3", "click Settings", "click Restore", "wait 0.1");
            // Restore in settings skips the restore step and goes from products straight to a buy.
            // The buy fails by default, so Premium stays false.
            Assert.Equal(new[] { "[billing] products", "[billing] buy echelon.premium: FAILED" }, shown.Where(l => l.StartsWith("[billing]")));
            Assert.False(GameController.Instance.Premium);
        }

        [Fact]
        public void RankingShowsTheLeaderboardAndSetsPortrait()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            Assert.Contains("[leaderboard] LEADERBOARD_ID_PLACEHOLDER shown: no score", game.Run("wait 3", "click Ranking"));
            // Opening the leaderboard leaves the screen in portrait.
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
        }

        [Fact]
        public void RankingWithoutSignInSaysSo()
        {
            if (World.Outside(this))
                return;
            // This is set before the Game is built so that the sign-in at launch is refused. The
            // ranking click then shows a dialog instead of the leaderboard.
            LocalUser.Refuse = true;
            var game = new Game();
            string[] shown = game.Run("wait 3", "click Ranking");
            Assert.Contains("[signin] refused", game.Printed);
            Assert.Contains("[dialog] Play Games Not Available | Player is not signed in. | OK", shown);
            // Clicking OK prints nothing but the echo of the command.
            Assert.Equal(new[] { "> click OK" }, game.Run("click OK"));
        }

        [Fact]
        public void LeaderboardSyncsTheBestScoreBothWays()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            // Losing with 700 reports that score to the leaderboard. Deleting the prefs afterwards
            // makes the next launch start with no saved values.
            game.Lose(700);
            Assert.Contains("[leaderboard] LEADERBOARD_ID_PLACEHOLDER score 700\n", game.Printed);
            File.Delete("PlayerPrefs.txt");
            // ReinstalledGameTakesItsBestFromTheLeaderboard has no Fact attribute, so xUnit never
            // runs it directly. It is reached only by name through World.Enter.
            World.Enter(this, nameof(ReinstalledGameTakesItsBestFromTheLeaderboard));
        }

        public void ReinstalledGameTakesItsBestFromTheLeaderboard()
        {
            var game = new Game();
            game.Lose();
            // A zero score still shows BEST 700, which can only come from the leaderboard because
            // the prefs were deleted, and no score line is printed in this run.
            string[] lost = game.WaitFor("text Best:");
            Assert.Equal(new[] { "text Result: YOUR SCORE", "text Total: 0", "text Best: BEST 700" }, lost.Where(l => l.StartsWith("text Result") || l.StartsWith("text Total") || l.StartsWith("text Best")));
            Assert.DoesNotContain(game.Printed.Split('\n'), l => l.StartsWith("[leaderboard] LEADERBOARD_ID_PLACEHOLDER score"));
        }

        [Fact]
        public void ProgressShowsAchievementsAndMilestoneWavesReportThem()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            Assert.Contains("[achievements] shown: ", game.Run("wait 3", "click Settings", "click Progress"));
            // Only waves 3 and 144 are milestones among these five. Waves 2, 5 and 145 sit on
            // either side of them and must report nothing.
            foreach (int wave in new[] { 2, 3, 5, 144, 145 })
            {
                GameController.Instance.Wave = wave;
                GameController.Instance.ReportProgress();
            }
            Assert.Equal(new[] { "[achievements] ACHIEVEMENT_ID_WAVE_3 100%", "[achievements] ACHIEVEMENT_ID_WAVE_144 100%" },
                game.Printed.Split('\n').Where(l => l.StartsWith("[achievements] ACH")));
            // A second Progress click lists the achievements just reported, each at 100%.
            Assert.Contains("[achievements] shown: ACHIEVEMENT_ID_WAVE_3 100%, ACHIEVEMENT_ID_WAVE_144 100%", game.Run("click Progress"));
        }

        [Fact]
        public void ShareOffersTheRunsScore()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 3", "click Settings");
            GameController.Instance.Score = 1450;
            Assert.Contains("[share] Can you beat my new highscore of 1450 in #Echelon by @TelrovelEN? Download from App Store and Google Play http://www.telrovel.example",
                game.Run("click Share"));
        }

        [Fact]
        public void LinksOpenFacebookTwitterAndTheStore()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            string[] shown = game.Run("wait 3", "click Facebook", "click Twitter", "click Rate");
            // Each click adds exactly one line, in click order: two links and one store page.
            Assert.Equal(new[] { "[url] fb://page/000000000000000", "[url] twitter://user?user_id=0000000000", "[store] com.Telrovel.Apps.Echelon" },
                shown.Where(l => l.StartsWith("[url]") || l.StartsWith("[store]")));
        }

        [Fact]
        public void EncryptRoundTripsAndLeavesEmptyInputNull()
        {
            // No Game is needed here. Encrypt changes the text and Decrypt with the same key
            // restores it. Empty text encrypts to null, null decrypts to null, and a null key
            // leaves the text unchanged.
            Assert.Equal("25000", "25000".Encrypt(Game.Key).Decrypt(Game.Key));
            Assert.NotEqual("25000", "25000".Encrypt(Game.Key));
            Assert.Null("".Encrypt(Game.Key));
            Assert.Null(((string)null).Decrypt(Game.Key));
            Assert.Equal("plain", "plain".Encrypt(null));
        }
    }
}
