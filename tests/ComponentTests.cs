/*
 * Checks small components one at a time on bare GameObjects, mostly inside a running Game so that
 * their Start and timing code runs. Each test returns early when World.Outside reports true. Probe
 * counts how often Ping is reached, and Activation builds the inactive instance and holder that
 * ActivationComponent needs before it wakes the holder.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Telrovel.Echelon.Tests
{
    /// <summary>The small components, on the few objects they need.</summary>
    public class ComponentTests
    {
        private class Probe : MonoBehaviour
        {
            public int calls;

            /// <summary>
            /// Ping is private and named only by the string given to ActivationComponent.method in
            /// Activation, so renaming it breaks the delay test without any compile error.
            /// </summary>
            private void Ping()
            {
                calls++;
            }
        }

        [Fact]
        public void RankingPanelReturnsToItsCaller()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 3");
            var caller = new GameObject("Caller");
            caller.SetActive(false);
            var ranking = new GameObject("Ranking").AddComponent<RankingComponent>();
            ranking.caller = caller;
            // Escape alone is expected to hide the ranking panel and show the caller, which was
            // made inactive at creation.
            game.Run("key escape");
            Assert.False(ranking.gameObject.activeSelf);
            Assert.True(caller.activeSelf);
            // Both objects are reset so that the direct OnReturn call starts from the same state
            // as the escape key.
            caller.SetActive(false);
            ranking.gameObject.SetActive(true);
            ranking.OnReturn();
            Assert.False(ranking.gameObject.activeSelf);
            Assert.True(caller.activeSelf);
        }

        [Fact]
        public void ActivationActivatesAndMessagesItsInstanceAtOnceOrAfterItsDelay()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 0.1");
            // With delay 0 the ping happens as the holder wakes inside Activation, so now has one
            // call before any time passes. With delay 0.5, later is still inactive at 0.5 s and
            // active by 0.7 s.
            Probe now = Activation(0), later = Activation(0.5f);
            Assert.True(now.gameObject.activeSelf);
            Assert.Equal(1, now.calls);
            game.Run("wait 0.4");
            Assert.False(later.gameObject.activeSelf);
            game.Run("wait 0.2");
            Assert.True(later.gameObject.activeSelf);
            Assert.Equal(1, later.calls);
        }

        private static Probe Activation(float delay)
        {
            var instance = new GameObject("Instance");
            // Both objects start inactive because Unity holds back a component's Awake and
            // OnEnable until its object is active, and ActivationComponent must not wake before
            // instance, method and delay are set.
            instance.SetActive(false);
            var probe = instance.AddComponent<Probe>();
            var holder = new GameObject("Holder");
            holder.SetActive(false);
            var activation = holder.AddComponent<ActivationComponent>();
            activation.instance = instance;
            activation.method = "Ping";
            activation.delay = delay;
            holder.SetActive(true);
            return probe;
        }

        [Fact]
        public void TintsTakeTheirPaletteColourAtTheirOpacityAtStart()
        {
            if (World.Outside(this))
                return;
            var game = new Game();
            game.Run("wait 1");
            var text = new GameObject("Label").AddComponent<Text>();
            text.gameObject.AddComponent<UITextComponent>().opacity = 0.5f;
            var image = new GameObject("Panel").AddComponent<Image>();
            image.gameObject.AddComponent<UIImageComponent>().color = "Backcolor";
            var sprite = new GameObject("Sprite").AddComponent<SpriteRenderer>();
            sprite.gameObject.AddComponent<SpriteComponent>().color = "Unknown";
            // Red is set after the component is added but before the next frame, so the clear
            // result shows that the tint is applied at Start. An unknown palette name yields
            // Color.clear.
            sprite.color = new Color(1, 0, 0);
            game.Run("wait 0.1");
            // Opacity 0.5 with no palette name gives white at half alpha, and the panel takes the
            // Backcolor entry, RGB 96, 125, 139.
            Assert.Equal(new Color(1, 1, 1, 0.5f), text.color);
            Assert.Equal(new Color(96 / 255f, 125 / 255f, 139 / 255f), image.color);
            Assert.Equal(Color.clear, sprite.color);
        }

        [Fact]
        public void IsSameOrSubclassOfTellsAComponentsType()
        {
            // This test needs no running Game, so it has no World.Outside check. The button is
            // typed as Component so that the check runs from the base type.
            Component button = new GameObject("Button").AddComponent<Button>();
            Assert.True(button.IsSameOrSubclassOf<Button>());
            Assert.True(button.IsSameOrSubclassOf<Component>());
            Assert.False(button.IsSameOrSubclassOf<Text>());
        }
    }
}
