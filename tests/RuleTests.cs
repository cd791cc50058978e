/*
 * Pins the numeric rules that play depends on. These cover when the rating dialog appears and what
 * each answer saves, and how score crossings grant power. They also cover which theme a wave
 * plays, how the wave bonus is figured, how many missiles and drones a wave holds, and how points
 * pass along a chain. Most tests start a Game and return early when World.Outside reports true.
 * The score test builds a bare GameController instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Telrovel.Echelon.Tests
{
    /// <summary>The rules that play rests on: rating, score, themes, bonus, wave layout and chains.</summary>
    public class RuleTests
    {
        [Fact]
        public void SixthGameOverAsksForARating()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            // Five earlier game overs make this the sixth. The dialog covers the panel, so GAME
            // OVER shows only once it is answered, and Rate It Now opens the store and saves -1.
            GameController.Instance.Retries = 5;
            game.Lose();
            Assert.Contains("[dialog] Rate ECHELON | If you enjoy our game would you mind taking a moment to rate it? Thanks for your support | Rate It Now / Remind Me Later / No, Thanks",
                game.Run("wait 13"));
            Assert.DoesNotContain("text GameOver: GAME OVER", game.Run("show"));
            string[] answered = game.Run("click Rate It Now", "show");
            Assert.Contains("[store] com.Telrovel.Apps.Echelon", answered);
            Assert.Contains("text GameOver: GAME OVER", answered);
            Assert.Equal("-1", Game.Saved("ECHELON.3"));
        }

        /// <summary>
        /// ECHELON.3 holds the count. With 4 it becomes 5 and no dialog shows. At 5, Remind Me
        /// Later restarts the count at 0 and No, Thanks saves -1. A stored -1 stays -1, and neither
        /// answer opens the store.
        /// </summary>
        [Theory]
        [InlineData(5, "Remind Me Later", 0)]
        [InlineData(5, "No, Thanks", -1)]
        [InlineData(4, null, 5)]
        [InlineData(-1, null, -1)]
        public void GameOversCountTowardTheRatingUntilItIsAnswered(int retries, string answer, int expected)
        {
            if (World.Outside(this, new object[] { retries, answer, expected }))
                return;
            var game = new Game();
            GameController.Instance.Retries = retries;
            game.Lose();
            string[] over = game.Run("wait 13");
            Assert.Equal(answer != null, over.Any(l => l.StartsWith("[dialog] Rate ECHELON")));
            if (answer != null)
                over = game.Run("click " + answer);
            Assert.DoesNotContain(over, l => l.StartsWith("[store]"));
            Assert.Contains("[scene] 0", game.Run("click Restart"));
            Assert.Equal(expected.ToString(), Game.Saved("ECHELON.3"));
        }

        /// <summary>
        /// The cases put boundaries at 25000 and 50000. 24975 + 25 lands exactly on 25000 and
        /// counts, and 24000 + 27000 = 51000 crosses both, granting 2. AddScore returns true only
        /// when power was gained.
        /// </summary>
        [Theory]
        [InlineData(1000, 500, 0)]
        [InlineData(24000, 2000, 1)]
        [InlineData(24975, 25, 1)]
        [InlineData(24000, 27000, 2)]
        public void ScoreGrantsOnePowerForEachBoundaryCrossed(int score, int points, int gained)
        {
            var holder = new GameObject("GameController");
            // The holder stays inactive, so the GameController's Awake and Start never run and
            // only AddScore is exercised.
            holder.SetActive(false);
            var controller = holder.AddComponent<GameController>();
            controller.Score = score;
            controller.Power = 3;
            Assert.Equal(gained > 0, controller.AddScore(points));
            Assert.Equal(3 + gained, controller.Power);
            Assert.Equal(score + points, controller.Score);
        }

        [Fact]
        public void WavesMapToThemesThreeAtATime()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            var played = new List<string>();
            // Three waves share a theme, starting with Theme1 at wave 0: wave 3 gives Theme2, 17
            // gives Theme6 and 18 wraps back to Theme1. A negative wave plays Theme0, and the
            // second audio source must be stopped after each switch.
            foreach (int wave in new[] { -1, 0, 2, 3, 17, 18 })
            {
                GameController.Instance.SwitchTheme(wave);
                played.Add(GameController.Instance.audioSources[0].clip.name);
                Assert.False(GameController.Instance.audioSources[1].isPlaying);
            }
            Assert.Equal(new[] { "Theme0", "Theme1", "Theme1", "Theme2", "Theme6", "Theme1" }, played);
            // The last switch, to wave 18, leaves Backcolor at RGB 63, 81, 181.
            Assert.Equal(new Color(63 / 255f, 81 / 255f, 181 / 255f), GameController.Instance.GetColor("Backcolor"));
        }

        [Fact]
        public void WaveBonusPaysRocketsAndPowerAtTheMultiplier()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 3", "click Start", "wait 0.1");
            GameController.Instance.Power = 2;
            // With multiplier 3, 5 rockets, score 1000 and Power 2, rockets pay 5 x 150 = 750 and
            // power pays 2 x 300 = 600, so the total is 1000 + 1350 = 2350.
            PlayScene.Instance.succeed.Run(3, 5, 1000);
            Assert.Equal(new[] { "5 x 150", "750", "2 x 300", "600", "1000 + 1350", "2350" },
                game.Run("wait 1.2", "show").Where(l => l.StartsWith("text Formula") || l.StartsWith("text Total")).Select(l => l.Substring(l.IndexOf(':') + 2)));
        }

        [Fact]
        public void WavesGrowTheirMissilesAndDronesUpToTheCapWithASeededLayout()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 3");
            var counts = new List<int[]>();
            var layouts = new List<float[]>();
            foreach (int wave in new[] { 1, 12, 60, 1 })
            {
                // Wave is set one below the wanted wave before LoadPlay. Missiles and drones grow
                // from 11 and 1 at wave 1 to 30 and 4 at wave 12, and cap at 39 and 6 by wave 60.
                // Replaying wave 1 must give the same missile start positions.
                GameController.Instance.Wave = wave - 1;
                GameController.Instance.LoadPlay();
                game.Run("wait 4.5");
                counts.Add(new[] { Engine.Objects.Count(o => o.tag == "Missile"), Engine.Objects.Count(o => o.tag == "Drone") });
                layouts.Add(Engine.Objects.Select(o => o.GetComponent<MissileShape>()).Where(m => m != null).Select(m => m.start.x).ToArray());
            }
            Assert.Equal(new[] { new[] { 11, 1 }, new[] { 30, 4 }, new[] { 39, 6 }, new[] { 11, 1 } }, counts);
            Assert.Equal(layouts[0], layouts[3]);
        }

        [Fact]
        public void ChainsGrowFromRocketBlastsAndOnlyFromMissilesWithPoints()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            var field = new GameObject("Field");
            RocketShape rocket = RocketShape.Create(field);
            Func<MissileShape> missile = () => MissileShape.Create(field, new Vector2(0, 100), Vector2.zero, 100);
            MissileShape first = missile(), second = missile(), third = missile(), spent = missile(), caught = missile();
            // The rocket is not tweening yet, so this trigger is ignored. Once the rocket is
            // tweening, the first missile takes 25 points.
            first.OnTrigger(rocket);
            Assert.False(first.IsTweening);
            rocket.IsTweening = true;
            first.OnTrigger(rocket);
            second.OnTrigger(first);
            third.OnTrigger(second);
            // Triggering second again from third changes nothing, so the points stay 25, 50 and 75
            // along the chain.
            second.OnTrigger(third);
            Assert.Equal(new[] { 25, 50, 75 }, new[] { first.Points, second.Points, third.Points });
            spent.IsTweening = true;
            // A tweening missile with 0 points still sets off caught, but passes on no points.
            caught.OnTrigger(spent);
            Assert.True(caught.IsTweening);
            Assert.Equal(0, caught.Points);
            DroneShape drone = DroneShape.Create(field, new Vector2(1560, 1200), new Vector2(0, 1200), 1, 100, 2);
            drone.Run();
            // Hit by third, which holds 75 points, the drone is expected to end with Multiplier 4
            // and 200 points.
            drone.OnTrigger(third);
            Assert.Equal(4, drone.Multiplier);
            Assert.Equal(200, drone.Points);
        }
    }
}
