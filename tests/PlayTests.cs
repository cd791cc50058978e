/*
 * Plays the first waves through Game.Run commands (wait, tap, key, click and show) and checks
 * shape positions, labels, sounds and scene loads in the returned lines. The defender sits at 540
 * 120, the shield at 540 180 and the foundation at 540 30, and taps use the same coordinates.
 * Game.Lose, Game.ClearWave and Game.WaitFor move a run to a lost or cleared state and wait for a
 * label. PlayScene.Instance and GameController.Instance are set directly to fix power, trials or
 * best before the panels react.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

namespace Telrovel.Echelon.Tests
{
    /// <summary>A wave from its intro to its end, and the panels that follow.</summary>
    public class PlayTests
    {
        [Fact]
        public void IntroShowsTheWaveThenTweensInAndSetsOffTheWave()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            // Half a second in, the intro shows the wave and its multiplier with the header
            // disabled, and there is no shield or missile yet.
            string[] intro = game.Run("wait 3", "click Start", "wait 0.5", "show");
            Assert.Contains("text Wave: WAVE 1", intro);
            Assert.Contains("text Points: 1x POINTS", intro);
            Assert.Contains("button Header (disabled)", intro);
            Assert.DoesNotContain(intro, l => l.StartsWith("shape Shield") || l.StartsWith("shape Missile"));
            // By five seconds the header is enabled at height 900, the defence is in place, the
            // intro labels are gone and missiles are falling. The tutorial label is gone within
            // two more seconds.
            string[] play = game.Run("wait 4.5", "show");
            Assert.Contains("button Header", play);
            Assert.Equal(900, PlayScene.Instance.header.GetY());
            Assert.Contains("shape Shield 540 180", play);
            Assert.Contains("shape Foundation 540 30", play);
            Assert.Contains("shape Defender 540 120", play);
            Assert.Contains("text Tutorial: TAP ABOVE THE SHIELD TO FIRE", play);
            Assert.DoesNotContain(play, l => l.StartsWith("text Wave") || l.StartsWith("text Points"));
            Assert.NotEmpty(Game.Shapes(play, "Missile"));
            Assert.DoesNotContain(game.Run("wait 2", "show"), l => l.StartsWith("text Tutorial"));
        }

        [Fact]
        public void TapsSkipTheIntroWaits()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            // Two taps cut the intro short, so the header is live 1.7 s after Start, well before
            // the five seconds the full intro takes.
            Assert.Contains("button Header", game.Run("wait 3", "click Start", "tap 540 1000", "wait 0.1", "tap 540 1000", "wait 1.6", "show"));
        }

        [Fact]
        public void TapInTheFieldTurnsTheDefenderAndFiresARocketAtIt()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            // A tap at 800 1000, to the right of the defender, uses one rocket, turns the defender
            // to a negative angle, places a target on the tap point and launches the rocket from
            // 556 176.
            string[] fired = game.Run("wait 3", "click Start", "wait 5", "tap 800 1000", "show");
            Assert.Contains("text Rockets: 26", fired);
            Assert.Contains(fired, l => l.StartsWith("shape Defender 540 120 angle -"));
            Assert.Contains(fired, l => l.StartsWith("shape Target 800 1000"));
            Assert.Contains(fired, l => l.StartsWith("shape Rocket 556 176"));
            // Taps at heights 250 and 1790 must not fire, so the count stays at 26. After a second
            // the rocket blasts at its target, and the defender's line carries no angle.
            string[] burst = game.Run("tap 540 250", "tap 540 1790", "wait 1", "show");
            Assert.Contains("text Rockets: 26", burst);
            Assert.Contains(burst, l => l.StartsWith("shape Rocket 800 1000 blast"));
            Assert.Contains("shape Defender 540 120", burst);
        }

        [Fact]
        public void RocketBlastShootsAMissileDownForPoints()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            // The blast is aimed 250 below the lowest missile so that the missile falls into it.
            // One missile hit is worth 25 points, the same as the first link of a chain.
            Vector2 first = Game.Shapes(game.Run("wait 3", "click Start", "wait 5", "show"), "Missile").OrderBy(p => p.y).First();
            game.Run(string.Format("tap {0} {1}", first.x, first.y - 250));
            Assert.Contains("text Score: 25", game.Run("wait 5", "show"));
        }

        [Fact]
        public void DroneCrossesDropsMissilesAndLeaves()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            string[] shown = game.Run("wait 3", "click Start", "show");
            var seen = new List<Vector2>();
            bool dropped = false;
            // The wave is stepped a quarter second at a time for up to 40 s, stopping once a drone
            // has been seen and no drone is shown any more.
            for (float time = 0; time < 40 && (seen.Count == 0 || Game.Shapes(shown, "Drone").Count > 0); time += 0.25f)
            {
                shown = game.Run("wait 0.25", "show");
                foreach (Vector2 drone in Game.Shapes(shown, "Drone"))
                {
                    seen.Add(drone);
                    // A missile within 80 units of a drone on both axes, in the same frame, counts
                    // as one the drone dropped.
                    dropped |= Game.Shapes(shown, "Missile").Any(m => Mathf.Abs(m.x - drone.x) < 80 && Mathf.Abs(m.y - drone.y) < 80);
                }
            }
            Assert.True(dropped);
            // The drone must travel more than 1000 units across and leave without scoring
            // anything.
            Assert.True(Mathf.Abs(seen.Last().x - seen.First().x) > 1000);
            Assert.DoesNotContain(shown, l => l.StartsWith("shape Drone"));
            Assert.Contains("text Score: 0", shown);
        }

        [Fact]
        public void ShieldTakesMissilesForPowerWithoutPoints()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            // Twenty seconds of unanswered missiles cost shield power but no score, and the shield
            // stays in place.
            string[] shown = game.Run("wait 3", "click Start", "wait 20", "show");
            Assert.Contains("shape Shield 540 180", shown);
            Assert.DoesNotContain("text Power: 6", shown);
            Assert.Contains("text Score: 0", shown);
        }

        [Fact]
        public void ShieldPowerRunsDownToZeroThenLetsMissilesThrough()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 3", "click Start", "wait 0.1");
            // Power 2 allows exactly two hits. Each OnHit returns true and lowers the label, and
            // shape1 hides at 0. A third hit returns false and does not take Power below 0.
            GameController.Instance.Power = 2;
            ShieldShape shield = PlayScene.Instance.shieldShape;
            Assert.True(shield.OnHit());
            Assert.Equal("1", PlayScene.Instance.powerLabel.text);
            Assert.True(shield.shape1.activeSelf);
            Assert.True(shield.OnHit());
            Assert.Equal("0", PlayScene.Instance.powerLabel.text);
            Assert.False(shield.shape1.activeSelf);
            Assert.False(shield.OnHit());
            Assert.Equal(0, GameController.Instance.Power);
        }

        [Fact]
        public void MissileOnTheFoundationKillsTheRocketsAndEndsInTheFailurePanel()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 3", "click Start");
            Assert.Contains("text Rockets: 27", game.WaitFor("text Wave: WAVE 2"));
            // With no taps, missiles reaching the foundation are expected to bring the rockets
            // down to 0 and mark the foundation destroyed.
            game.WaitFor("text Rockets: 0");
            Assert.True(PlayScene.Instance.IsFoundationDestroyed);
            string[] lost = game.WaitFor("text Result:");
            // Any score beats the starting best of 0, hence NEW HIGH SCORE. Rockets, drones and
            // the shield are cleared from the field.
            Assert.Contains("text Result: NEW HIGH SCORE", lost);
            Assert.DoesNotContain(lost, l => l.StartsWith("shape Rocket") || l.StartsWith("shape Drone") || l.StartsWith("shape Shield"));
        }

        [Fact]
        public void FailurePanelSavesANewBestThenCountsDownTheContinueOffer()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Lose(700);
            string[] panel = game.WaitFor("text Best:");
            // With a new best, the Best line shows the wave rather than a score, and 700 is saved
            // encrypted as ECHELON.1.
            Assert.Equal(new[] { "text Result: NEW HIGH SCORE", "text Total: 700", "text Best: WAVE 1" }, panel.Where(l => l.StartsWith("text Result") || l.StartsWith("text Total") || l.StartsWith("text Best")));
            Assert.Equal("700", Game.Saved("ECHELON.1").Decrypt(Game.Key));
            Assert.Contains("text Info: 1 OF 3", panel);
            // Continue is disabled at first, and a countdown near 10 runs from 2.5 s. Ten seconds
            // later the offer is gone, GAME OVER shows, and Restart loads scene 0.
            Assert.Contains("button Continue (disabled)", panel);
            string[] counting = game.Run("wait 2.5", "show");
            Assert.Contains("button Continue", counting);
            Assert.Contains(counting, l => l == "text Counter: 10" || l == "text Counter: 9");
            string[] over = game.Run("wait 10", "show");
            Assert.Contains("text GameOver: GAME OVER", over);
            Assert.DoesNotContain(over, l => l.StartsWith("button Continue"));
            Assert.Contains("button Restart", over);
            Assert.Contains("[scene] 0", game.Run("click Restart"));
        }

        [Fact]
        public void ThirdTrialEndsAtOnceAndEscapeDuringTheRevealRestarts()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            GameController.Instance.Best = 300;
            game.Run("wait 3", "click Start", "wait 0.1");
            // Power 0 on the third trial loses at once. The panel shows no continue offer or trial
            // info, a score of 0 against the best of 300, and GAME OVER straight away.
            GameController.Instance.Power = 0;
            GameController.Instance.Trials = 3;
            string[] panel = game.WaitFor("text Best:");
            Assert.Equal(new[] { "text Result: YOUR SCORE", "text Total: 0", "text Best: BEST 300", "text GameOver: GAME OVER" },
                panel.Where(l => l.StartsWith("text Result") || l.StartsWith("text Total") || l.StartsWith("text Best") || l.StartsWith("text GameOver")));
            Assert.DoesNotContain(panel, l => l.StartsWith("button Continue") || l.StartsWith("text Info"));
            // Escape while the panel is still revealing returns to the menu scene.
            Assert.Contains("[scene] 0", game.Run("key escape", "wait 0.1"));
        }

        [Fact]
        public void ContinueShowsAnAdThenReplaysTheWaveWithFullPower()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Lose();
            // Continue plays a rewarded ad, then reloads play on the same wave 1 with Power back
            // to 6, and counts one trial.
            string[] replay = game.Run("wait 3", "click Continue", "wait 1", "show");
            Assert.Contains("[ad] rewardedVideo", replay);
            Assert.Contains("[scene] 1", replay);
            Assert.Contains("text Wave: WAVE 1", replay);
            Assert.Contains("text Power: 6", replay);
            Assert.Equal(1, GameController.Instance.Trials);
        }

        [Fact]
        public void PremiumContinuesWithoutAnAdAndALateContinueIsIgnored()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            // PURCHASED makes the Buy click grant premium, so Continue later skips the ad.
            Billing.Answer = eBillingTransactionState.PURCHASED;
            game.Run("wait 3", "click Buy", "wait 0.1");
            game.Lose();
            string[] replay = game.Run("wait 3", "click Continue");
            Assert.DoesNotContain(replay, l => l.StartsWith("[ad]"));
            Assert.Contains("[scene] 1", replay);
            game.Run("wait 0.1");
            GameController.Instance.Power = 0;
            game.WaitFor("text GameOver:");
            // Calling OnContinue after GAME OVER must not reload play or add a trial, so Trials
            // stays at the 1 from the first continue.
            PlayScene.Instance.failure.OnContinue();
            Assert.DoesNotContain("[scene] 1", game.Run("wait 0.1"));
            Assert.Equal(1, GameController.Instance.Trials);
        }

        [Fact]
        public void ClearedWavePaysItsBonusThenLoadsTheNextWave()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 3", "click Start");
            // Rockets, power and score are read as the wave clears. The bonus panel then pays
            // rockets x 50 and power x 100 at the 1x multiplier, on top of the score. For example,
            // 20 rockets, power 4 and a score of 300 give 1000, 400, 300 + 1400 and 1700.
            string[] cleared = game.ClearWave();
            int rockets = int.Parse(cleared.Single(l => l.StartsWith("text Rockets:")).Split(' ')[2]);
            int power = GameController.Instance.Power;
            int score = int.Parse(cleared.Single(l => l.StartsWith("text Score:")).Split(' ')[2]);
            Assert.True(rockets < 27 && score > 0);
            string[] panel = game.WaitFor("text Formula: " + score);
            Assert.Equal(new[] { "text Wave: WAVE 1", rockets + " x 50", (rockets * 50).ToString(), power + " x 100", (power * 100).ToString(), score + " + " + (rockets * 50 + power * 100), (score + rockets * 50 + power * 100).ToString() },
                panel.SkipWhile(l => l != "text Label: ROCKETS").Where(l => !l.StartsWith("text Label")).Select(l => l.Substring(l.IndexOf(':') + 2)).Prepend("text Wave: WAVE 1"));
            // About six seconds later wave 2 loads, carrying the total as its score.
            string[] next = game.Run("wait 6", "show");
            Assert.Contains("[scene] 1", next);
            Assert.Contains("text Wave: WAVE 2", next);
            Assert.Contains("text Score: " + (score + rockets * 50 + power * 100), next);
        }

        [Fact]
        public void SpendingEveryRocketSpeedsTheWaveUp()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 3", "click Start", "wait 5");
            // Twenty-eight taps fire only 27 rockets, each with one check sound, because the last
            // tap finds none left.
            string[] spent = game.Run(Enumerable.Repeat("tap 540 1700", 28).ToArray());
            Assert.Equal(27, spent.Count(l => l == "[sound] check"));
            Assert.Equal(1f, PlayScene.Instance.Speed);
            Assert.Contains("text Rockets: 0", game.Run("show"));
            // Three seconds after the last rocket, the header is disabled and Speed rises from 1
            // to 8.
            Assert.Contains("button Header (disabled)", game.Run("wait 3", "show"));
            Assert.Equal(8f, PlayScene.Instance.Speed);
        }

        [Fact]
        public void EscapePausesThePlayAndResumes()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 3", "click Start", "wait 6");
            // Escape swaps the header for a Resume button and freezes every missile height for the
            // next two seconds.
            string[] paused = game.Run("key escape", "show");
            Assert.Contains("button Resume", paused);
            Assert.DoesNotContain(paused, l => l.StartsWith("button Header"));
            var before = Engine.Objects.Where(o => o.tag == "Missile").Select(o => o.GetY()).ToList();
            game.Run("wait 2");
            Assert.Equal(before, Engine.Objects.Where(o => o.tag == "Missile").Select(o => o.GetY()).ToList());
            // A second escape resumes, and the missiles move again. Clicking the header also
            // pauses, and Resume brings the header back.
            Assert.Contains("button Header", game.Run("key escape", "show"));
            game.Run("wait 1");
            Assert.NotEqual(before, Engine.Objects.Where(o => o.tag == "Missile").Select(o => o.GetY()).ToList());
            game.Run("click Header");
            Assert.Contains("button Header", game.Run("click Resume", "show"));
        }
    }
}
