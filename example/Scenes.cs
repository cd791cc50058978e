// The host's scenes and prefabs: the objects that Echelon's two Unity scenes and four prefabs would hold, with
// every field their components read set and every button wired to its handler.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

namespace Telrovel.Echelon.Example
{
    /// <summary>
    /// Builds the objects Host drives. Host's constructor runs Register before Engine.LoadScene(0),
    /// so both scene builders, the four prefab factories and the billing product list exist before
    /// the start scene is built.
    /// </summary>
    internal static class Scenes
    {
        public static void Register()
        {
            // Scene 0 is the start menu that Host loads at launch, and scene 1 is the play field.
            // The builders are only handed over here, not run.
            Engine.AddScene(0, BuildStart);
            Engine.AddScene(1, BuildPlay);
            // Each prefab factory builds a new shape per call. A part made first becomes child 0
            // and is read by Host.Show as the normal part, while child 1 is read as the blast.
            // Show prints a shape only while one of the two is active, so a fresh missile, with
            // both parts inactive, stays out of show.
            Resources.Register("Prefabs/Missile", () =>
            {
                var missile = Shape<MissileShape>("Missile", null);
                missile.sound = missile.gameObject.AddComponent<AudioSource>();
                // With round true, each missile part gets a circle trigger. The blast part is
                // scaled 0 by 0 yet still carries one.
                missile.shape1 = Part("Shape1", missile, 24, 24, false, true);
                missile.shape2 = Part("Shape2", missile, 0, 0, false, true);
                return missile.gameObject;
            });
            Resources.Register("Prefabs/Rocket", () =>
            {
                var rocket = Shape<RocketShape>("Rocket", null);
                rocket.sound1 = rocket.gameObject.AddComponent<AudioSource>();
                rocket.sound2 = rocket.gameObject.AddComponent<AudioSource>();
                rocket.shape1 = Part("Shape1", rocket, 16, 16, false, true);
                rocket.shape2 = Part("Shape2", rocket, 0, 0, false, true);
                return rocket.gameObject;
            });
            Resources.Register("Prefabs/Drone", () =>
            {
                var drone = Shape<DroneShape>("Drone", null);
                drone.sound1 = drone.gameObject.AddComponent<AudioSource>();
                drone.sound2 = drone.gameObject.AddComponent<AudioSource>();
                // Unlike the missile and rocket blasts, both drone parts are full size, 30 by 30,
                // and both have circle triggers.
                drone.shape1 = Part("Shape1", drone, 30, 30, false, true);
                drone.shape2 = Part("Shape2", drone, 30, 30, false, true);
                return drone.gameObject;
            });
            Resources.Register("Prefabs/Target", () =>
            {
                var target = Shape<TargetShape>("Target", null);
                // A target's first part starts shown with a circle trigger. Its half-size second
                // part has round null, so it gets no collider and no TriggerComponent. The target
                // also gets no audio source.
                target.shape1 = Part("Shape1", target, 20, 20, true, null);
                target.shape2 = Part("Shape2", target, 10, 10, false, null);
                return target.gameObject;
            });
            // Billing.RequestForBillingProducts hands this array to its listeners on the next
            // frame, so it must be set before any scene asks for products.
            NPSettings.Billing.Products = new[] { new BillingProduct { ProductIdentifier = "echelon.premium" } };
        }

        private static void BuildStart()
        {
            GameObject game = Node("GameController", null);
            var controller = game.AddComponent<GameController>();
            // There are four sources and seven clip entries, named Theme0 to Theme6. Each colour
            // list below also has seven entries, as many as audioClips.
            controller.audioSources = Enumerable.Range(0, 4).Select(i => game.AddComponent<AudioSource>()).ToList();
            controller.audioClips = Enumerable.Range(0, 7).Select(i => new AudioClipProperty { name = "Theme" + i }).ToList();
            controller.checkClip = new AudioClip("check");
            controller.buttonClip = new AudioClip("button");
            controller.foregroundColors = new List<string> { "White", "White", "White", "White", "Black", "White", "Black" };
            controller.backgroundColors = new List<string> { "BlueGrey", "Indigo", "Teal", "DeepPurple", "Amber", "Red", "LightGreen" };
            // The camera is a child of GameController and carries the MainCamera tag, which is the
            // tag Unity's Camera.main looks for.
            Node("Camera", game).AddComponent<Camera>().gameObject.tag = "MainCamera";

            var scene = Node("StartScene", null).AddComponent<StartScene>();
            var menu = Node("Menu", scene.gameObject).AddComponent<MenuComponent>();
            // Settings and About start inactive, so everything under them is hidden with them,
            // whatever its own active flag.
            var settings = Node("Settings", scene.gameObject, false).AddComponent<SettingsComponent>();
            var about = Node("About", scene.gameObject, false).AddComponent<AboutComponent>();
            GameObject panel = menu.gameObject;
            scene.menu = menu;
            menu.settings = settings.gameObject;
            // Store starts inactive. The Buy button and the Premium label live under it, so both
            // stay hidden while it is off.
            menu.store = Node("Store", panel, false);
            menu.targets = new List<GameObject> { Label("Title", panel, "ECHELON", false).gameObject };
            // All seven menu buttons start not interactable, and all but Buy start inactive.
            // Host's click only finds an active, interactable button, so none of them can be
            // clicked at first. Their order in this list matters to the Take and Skip below.
            scene.buttons = new List<Button>
            {
                Press("Start", panel, scene.OnStart, false, false),
                Press("Settings", panel, menu.OnSettings, false, false),
                Press("Ranking", panel, menu.OnRanking, false, false),
                Press("Buy", menu.store, menu.OnPurchase, true, false),
                Press("Facebook", panel, scene.OnFacebook, false, false),
                Press("Twitter", panel, scene.OnTwitter, false, false),
                Press("Rate", panel, scene.OnRate, false, false)
            };
            Label("Premium", menu.store, "PREMIUM");
            // Take(3) adds Start, Settings and Ranking. The store node then stands in for Buy
            // (index 3), which Skip(4) leaves out, and Facebook, Twitter and Rate follow. The
            // result is Title, Start, Settings, Ranking, Store, Facebook, Twitter, Rate.
            menu.targets.AddRange(scene.buttons.Take(3).Select(b => b.gameObject));
            menu.targets.Add(menu.store);
            menu.targets.AddRange(scene.buttons.Skip(4).Select(b => b.gameObject));

            GameObject box = settings.gameObject;
            settings.caller = panel;
            settings.about = about.gameObject;
            // Sound and Mute call the same OnSound handler; only the objects kept in sound and
            // mute tell them apart.
            settings.sound = Press("Sound", box, settings.OnSound).gameObject;
            settings.mute = Press("Mute", box, settings.OnSound).gameObject;
            // Names repeat across panels: Ranking and Rate appear in both the menu and settings,
            // and Back in both settings and about. Host's click takes the first active,
            // interactable match, so a clash is settled by which panel is shown.
            Press("About", box, settings.OnAbout);
            Press("Progress", box, settings.OnProgress);
            Press("Share", box, settings.OnShare);
            Press("Rate", box, settings.OnRate);
            Press("Ranking", box, settings.OnRanking);
            Press("Restore", box, settings.OnRestorePurchase);
            settings.back = Press("Back", box, settings.OnReturn).gameObject;

            about.caller = box;
            Press("Terms", about.gameObject, about.OnTerms);
            Press("Tutorial", about.gameObject, about.OnTutorial);
            Press("Telrovel", about.gameObject, about.OnTelrovel);
            about.back = Press("Back", about.gameObject, about.OnReturn).gameObject;
        }

        private static void BuildPlay()
        {
            var scene = Node("PlayScene", null).AddComponent<PlayScene>();
            GameObject root = scene.gameObject;
            // Header sits at y 1100, which in Host.Show's tap coordinates (y + 960) is 2060, past
            // the 1920 top edge. The header object itself is the pause button, so clicking it uses
            // the name Header. It starts not interactable.
            scene.header = Node("Header", root, true, 0, 1100);
            Button pause = scene.header.AddComponent<Button>();
            pause.interactable = false;
            pause.onClick.AddListener(scene.OnPause);
            scene.rocketLabel = Label("Rockets", scene.header);
            scene.scoreLabel = Label("Score", scene.header);
            scene.powerLabel = Label("Power", scene.header);

            // Origin at y -960 is tap y 0, the bottom edge. The foundation, shield and defender
            // hang under it, and only the defender starts active.
            scene.origin = Node("Origin", root, true, 0, -960);
            var foundation = Shape<FoundationShape>("Foundation", scene.origin, false);
            // Base and Dome are box triggers, while Flash and Glow, with round null, get no
            // collider.
            foundation.shape1 = Part("Base", foundation, 1080, 60, true, false, 30);
            foundation.shape2 = Part("Flash", foundation, 0, 0, false, null);
            foundation.sound = foundation.gameObject.AddComponent<AudioSource>();
            var shield = Shape<ShieldShape>("Shield", scene.origin, false);
            shield.shape1 = Part("Dome", shield, 1080, 40, true, false, 180);
            shield.shape2 = Part("Glow", shield, 1080, 40, false, null, 180);
            shield.sound = shield.gameObject.AddComponent<AudioSource>();
            var defender = Shape<DefenderShape>("Defender", scene.origin, true, -120);
            defender.shape1 = Part("Turret", defender, 60, 60, true, null);
            defender.shape2 = Part("Flash", defender, 0, 0, false, null);
            defender.sound = defender.gameObject.AddComponent<AudioSource>();
            scene.foundationShape = foundation;
            scene.shieldShape = shield;
            scene.defenderShape = defender;

            scene.intro = Node("Intro", root).AddComponent<IntroComponent>();
            GameObject intro = scene.intro.gameObject;
            // The intro targets are the Wave and Points labels, then pictures Hint1 to Hint3
            // (Range(1, 3) gives 1, 2, 3), all starting inactive.
            scene.intro.targets = new List<GameObject> { Label("Wave", intro, "", false).gameObject, Label("Points", intro, "", false).gameObject };
            scene.intro.targets.AddRange(Enumerable.Range(1, 3).Select(i => Picture("Hint" + i, intro)));

            var succeed = Node("Succeed", root).AddComponent<SucceedComponent>();
            // The title node holds the Wave label. It and the three rows start inactive and make
            // up targets in that order.
            succeed.titel = Node("Title", succeed.gameObject, false);
            Label("Wave", succeed.titel);
            succeed.rockets = Row("Rockets", succeed.gameObject);
            succeed.power = Row("Power", succeed.gameObject);
            succeed.score = Row("Score", succeed.gameObject);
            succeed.targets = new List<GameObject> { succeed.titel, succeed.rockets, succeed.power, succeed.score };
            scene.succeed = succeed;

            var failure = Node("Failure", root).AddComponent<FailureComponent>();
            GameObject board = failure.gameObject;
            // Result, Total and Best start inactive. The Restart, Ranking, Share and Rate buttons
            // are appended to targets after them further down.
            failure.targets = new List<GameObject> { Label("Result", board, "", false).gameObject, Label("Total", board, "", false).gameObject, Label("Best", board, "", false).gameObject };
            // Proceed starts inactive and holds Continue, Counter and Info, so Continue, though
            // active itself, is hidden with it.
            failure.proceed = Node("Proceed", board, false);
            Button proceed = Press("Continue", failure.proceed, failure.OnContinue, true, false);
            failure.counter = Label("Counter", failure.proceed);
            failure.info = Label("Info", failure.proceed);
            failure.gameover = Label("GameOver", board, "GAME OVER", false).gameObject;
            // The order of this list matters. Indices 1, 2 and 4 are read back as sound, mute and
            // ranking. Skip(3) puts Restart onward into targets, leaving Continue, Sound and Mute
            // out. Reordering the list shifts all of these.
            scene.buttons = new List<Button>
            {
                proceed,
                Press("Sound", board, failure.OnSound, false, false),
                Press("Mute", board, failure.OnSound, false, false),
                Press("Restart", board, failure.OnRestart, false, false),
                Press("Ranking", board, failure.OnRanking, false, false),
                Press("Share", board, failure.OnShare, false, false),
                Press("Rate", board, failure.OnRate, false, false)
            };
            failure.sound = scene.buttons[1].gameObject;
            failure.mute = scene.buttons[2].gameObject;
            failure.ranking = scene.buttons[4].gameObject;
            failure.targets.AddRange(scene.buttons.Skip(3).Select(b => b.gameObject));
            scene.failure = failure;
            scene.tutorial = Label("Tutorial", root, "TAP ABOVE THE SHIELD TO FIRE", false).gameObject;

            // Pause is a root of its own, not a child of PlayScene, so that root's active state
            // does not reach it. It starts inactive and is given the scene root in sceneObject.
            var paused = Node("Pause", null, false).AddComponent<PauseComponent>();
            paused.sceneObject = root;
            Press("Resume", paused.gameObject, paused.OnContinue);
            paused.sound = Press("Sound", paused.gameObject, paused.OnSound).gameObject;
            paused.mute = Press("Mute", paused.gameObject, paused.OnSound).gameObject;
            scene.pauseObject = paused.gameObject;
        }

        /// <summary>
        /// The node is parented first and its active flag set last. An inactive parent hides active
        /// children, since activeInHierarchy needs every ancestor active.
        /// </summary>
        private static GameObject Node(string name, GameObject parent, bool active = true, float x = 0, float y = 0)
        {
            var node = new GameObject(name);
            if (parent != null)
                node.transform.parent = parent.transform;
            node.SetPosition(x, y);
            node.SetActive(active);
            return node;
        }

        private static Text Label(string name, GameObject parent, string text = "", bool active = true)
        {
            // Each label gets a UITextComponent beside its Text, and the text is empty unless one
            // is given.
            var label = Node(name, parent, active).AddComponent<Text>();
            label.text = text;
            label.gameObject.AddComponent<UITextComponent>();
            return label;
        }

        private static GameObject Picture(string name, GameObject parent)
        {
            // Pictures always start inactive; Press turns its button back on when asked.
            GameObject picture = Node(name, parent, false);
            picture.AddComponent<Image>();
            picture.AddComponent<UIImageComponent>();
            return picture;
        }

        private static Button Press(string name, GameObject parent, UnityAction action, bool active = true, bool interactable = true)
        {
            // Picture makes the node inactive, so SetActive(active) here decides whether a button
            // starts shown. Passing interactable false keeps Host's click from finding the button
            // even while it is shown.
            var button = Picture(name, parent).AddComponent<Button>();
            button.gameObject.SetActive(active);
            button.interactable = interactable;
            button.onClick.AddListener(action);
            return button;
        }

        /// <summary>A summary row: its label, then the formula (child 1) and the total (child 2).</summary>
        private static GameObject Row(string name, GameObject parent)
        {
            // The row starts inactive while its three labels are active, so showing the row shows
            // them. The first label holds the name in capitals, for example Rockets becomes
            // ROCKETS.
            GameObject row = Node(name, parent, false);
            Label("Label", row, name.ToUpperInvariant());
            Label("Formula", row);
            Label("Total", row);
            return row;
        }

        private static T Shape<T>(string tag, GameObject parent, bool active = true, float y = 0) where T : ShapeBase, new()
        {
            // The node's name and tag are both the given tag, and Host.Show prints the tag, as in
            // "shape Missile".
            GameObject node = Node(tag, parent, active, 0, y);
            node.tag = tag;
            return node.AddComponent<T>();
        }

        /// <summary>A tinted part of a shape; round or box parts carry a trigger that points at the shape.</summary>
        private static GameObject Part(string name, ShapeBase shape, float width, float height, bool active, bool? round, float y = 0)
        {
            // Parts become children of the shape in call order, which fixes which one is child 0
            // and which is child 1. The width and height go into the scale.
            GameObject part = Node(name, shape.gameObject, active, 0, y);
            part.SetScale(width, height);
            part.AddComponent<SpriteRenderer>();
            part.AddComponent<SpriteComponent>();
            // round picks the collider: true gives a CircleCollider2D, false a BoxCollider2D, and
            // null neither.
            if (round == true)
                part.AddComponent<CircleCollider2D>();
            else if (round == false)
                part.AddComponent<BoxCollider2D>();
            // Only parts with a collider get a TriggerComponent, pointed back at the owning shape.
            if (round.HasValue)
                part.AddComponent<TriggerComponent>().shape = shape;
            return part;
        }
    }
}
