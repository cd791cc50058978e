/*
 * Runs one wave of play. Start increments the wave, seeds Random from it, sets the score
 * multiplier and creates the rockets. After the intro and a header/defender tween, OnScenePrepared
 * generates and launches the wave's missiles and drones and switches Update to OnUpdate, which
 * turns taps into rockets. Shapes report back through RemoveRocket, RemoveMissile, RemoveDrone and
 * FoundationDestroyed, which set stopped; the defender's or foundation's closing effect then calls
 * Stop, which shows the success or failure screen. Most members lock one static guard, and because
 * C# locks are reentrant, nested calls from Update do not block.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace Telrovel.Echelon
{
    public class PlayScene : SceneBase
    {
        /// <summary>
        /// This is the number of rockets available to the player per wave; any left at success earn
        /// bonus points.
        /// </summary>
        private const int ROCKETS = 27;

        private static PlayScene instance;
        public List<Button> buttons;
        public IntroComponent intro;
        public SucceedComponent succeed;
        public FailureComponent failure;
        public GameObject tutorial;

        public GameObject header;
        public GameObject origin;
        public FoundationShape foundationShape;
        public DefenderShape defenderShape;
        public ShieldShape shieldShape;
        public Text rocketLabel;
        public Text scoreLabel;
        public Text powerLabel;
        public GameObject pauseObject;
        private UpdateDelegate updateDelegate;
        /// <summary>
        /// The wave's score multiplier, set in Start from the wave number; it scales the success
        /// bonus.
        /// </summary>
        private int multiplier = 1;
        private Vector2 screen;
        private float defenderAngle = 0;
        private float defenderVelocity = 0;
        /// <summary>
        /// Smooth time, in seconds, used when the defender eases back to angle 0.
        /// </summary>
        private float defenderSmooth = 0.3f;
        private bool started;
        private bool stopped;
        /// <summary>
        /// Holds the rockets created in Start that have not yet been fired; StartRocket moves them
        /// to startedRockets.
        /// </summary>
        private Queue<RocketShape> availableRockets;
        private List<RocketShape> startedRockets;
        private List<MissileShape> queuedMissiles;
        private List<DroneShape> queuedDrones;
        /// <summary>
        /// A tap is accepted only when its y lies strictly between downRange and topRange after
        /// GetTouchPoint's shift.
        /// </summary>
        private float topRange = 1790;
        private float downRange = 250;
        private static readonly object guard = new object();
        /// <summary>
        /// The defender's pivot; each rocket is launched from 40 units along the line from here
        /// toward the tap.
        /// </summary>
        private static Vector2 start = new Vector2(0, 120);
        /// <summary>
        /// This value multiplies drone movement and delay countdowns; RemoveRocket raises it to 8
        /// once no rockets remain.
        /// </summary>
        private float speed = 1;

        public static PlayScene Instance
        {
            get
            {
                lock (guard)
                {
                    return instance;
                }
            }
        }

        public int Multiplier
        {
            get
            {
                lock (guard)
                {
                    return multiplier;
                }
            }
        }

        public float Speed
        {
            get
            {
                lock (guard)
                {
                    return speed;
                }
            }
            set
            {
                lock (guard)
                {
                    speed = value;
                }
            }
        }

        /// <summary>
        /// Power is decremented only while it is above zero, so the result never goes below zero;
        /// the method returns the power after the change.
        /// </summary>
        public int RemovePower()
        {
            lock (guard)
            {
                if (GameController.Instance.Power > 0)
                {
                    GameController.Instance.Power--;
                    Instance.powerLabel.text = GameController.Instance.Power.ToString();
                }
                return GameController.Instance.Power;
            }
        }

        public void AddPower()
        {
            lock (guard)
            {
                GameController.Instance.Power++;
                Instance.powerLabel.text = GameController.Instance.Power.ToString();
            }
        }

        public void StartRocket(Vector2 start, Vector2 end)
        {
            lock (guard)
            {
                // Taps made after all the rockets are used do nothing.
                if (availableRockets.Count > 0)
                {
                    GameController.Instance.PlayCheck();
                    RocketShape rocket = availableRockets.Dequeue();
                    rocket.start = start;
                    rocket.end = end;
                    startedRockets.Add(rocket);
                    rocketLabel.text = availableRockets.Count.ToString();
                    rocket.Run();
                }
            }
        }

        public void RemoveRocket(RocketShape rocket)
        {
            lock (guard)
            {
                // When the last rocket finishes and none are left to fire, input ends, and speed 8
                // hurries the remaining drones, whose movement scales with Speed.
                if (startedRockets.Remove(rocket) && availableRockets.Count == 0 && startedRockets.Count == 0)
                {
                    stopped = true;
                    speed = 8;
                }
            }
        }

        public void FoundationDestroyed()
        {
            lock (guard)
            {
                // Kills every unused rocket, queued drone and rocket in flight, then empties those
                // lists.
                while (availableRockets.Count != 0)
                {
                    var rocket = availableRockets.Dequeue();
                    rocket.Kill();
                }
                foreach (var drone in queuedDrones)
                {
                    drone.Kill();
                }
                queuedDrones.Clear();
                foreach (var rocket in startedRockets)
                {
                    rocket.Kill();
                }
                startedRockets.Clear();
                rocketLabel.text = availableRockets.Count.ToString();
                // A null foundationShape is the destroyed flag read by IsFoundationDestroyed and
                // by Stop.
                foundationShape = null;
                stopped = true;
            }
        }

        public bool IsFoundationDestroyed
        {
            get
            {
                lock (guard)
                {
                    return foundationShape == null;
                }
            }
        }

        public void AddMissile(MissileShape missile)
        {
            lock (guard)
            {
                queuedMissiles.Add(missile);
            }
        }

        public void AddMissiles(IEnumerable<MissileShape> missiles)
        {
            lock (guard)
            {
                queuedMissiles.AddRange(missiles);
            }
        }

        public void RemoveMissile(MissileShape missile)
        {
            lock (guard)
            {
                // Remove returns false for a missile that is not in the list, so repeated calls
                // score a missile only once.
                if (queuedMissiles.Remove(missile))
                {
                    if (missile.Points > 0)
                    {
                        AddScore(missile.Points);
                    }
                    // When both queues are empty the wave is cleared: rockets still in flight are
                    // killed and the defender's success effect starts, which ends in Stop.
                    if (queuedMissiles.Count == 0 && queuedDrones.Count == 0)
                    {
                        foreach (var rocket in startedRockets)
                        {
                            rocket.Kill();
                        }
                        startedRockets.Clear();
                        stopped = true;
                        defenderShape.OnSucceed();
                    }
                }
            }
        }

        public void RemoveDrone(DroneShape drone)
        {
            lock (guard)
            {
                // This runs the same cleared-wave check as RemoveMissile, reached when a drone is
                // the last enemy removed.
                if (queuedDrones.Remove(drone))
                {
                    if (drone.Points > 0)
                    {
                        AddScore(drone.Points);
                    }
                    if (queuedDrones.Count == 0 && queuedMissiles.Count == 0)
                    {
                        foreach (var rocket in startedRockets)
                        {
                            rocket.Kill();
                        }
                        startedRockets.Clear();
                        stopped = true;
                        defenderShape.OnSucceed();
                    }
                }
            }
        }

        private void AddScore(int points)
        {
            // When GameController.AddScore returns true, the power label is redrawn along with the
            // score label.
            if (GameController.Instance.AddScore(points))
            {
                Instance.powerLabel.text = GameController.Instance.Power.ToString();
            }
            Instance.scoreLabel.text = GameController.Instance.Score.ToString();
        }

        private void Awake()
        {
            lock (guard)
            {
                // Sets the static instance and creates the collections before Start fills them.
                instance = this;
                availableRockets = new Queue<RocketShape>();
                startedRockets = new List<RocketShape>();
                queuedMissiles = new List<MissileShape>();
                queuedDrones = new List<DroneShape>();
                updateDelegate = NoUpdate;
            }
        }

        private void Start()
        {
            lock (guard)
            {
                screen = new Vector2(1920 * GameController.Instance.Camera.aspect, 1920);
                // Wave is incremented on each load, so a new game that set it to 0 starts at wave
                // 1, and a continue that decremented it replays the same wave.
                GameController.Instance.Wave++;
                // Seeding from the wave number means the random draws that follow, including
                // PrepareWave's layout, start from the same state for a given wave.
                Random.seed = GameController.Instance.Wave * 4711;
                // The multiplier is ceil(wave / 3): waves 1–3 give 1, wave 4 gives 2, wave 35
                // gives 12, and later waves stay at 12.
                multiplier = GameController.Instance.Wave > 35 ? 12 : Mathf.CeilToInt(GameController.Instance.Wave / 3.0f);
                for (var i = 0; i < ROCKETS; i++)
                {
                    availableRockets.Enqueue(RocketShape.Create(origin));
                }
                rocketLabel.text = availableRockets.Count.ToString();
                scoreLabel.text = GameController.Instance.Score.ToString();
                powerLabel.text = GameController.Instance.Power.ToString();
                intro.Run(GameController.Instance.Wave, multiplier);
            }
        }

        System.Collections.IEnumerator ShowTutorial()
        {
            tutorial.Activate();
            // HideTutorial hides the tutorial two seconds later, called through Invoke.
            Invoke("HideTutorial", 2);
            yield return null;
        }

        void HideTutorial()
        {
            tutorial.Passivate();
        }

        public void OnIntroCompleted()
        {
            intro.End();
            Sequence sequence = DOTween.Sequence();
            // The header moves to y 900 in 0.75 s while the defender rises to y 120, the launch
            // pivot, in 1.5 s. OnComplete fires after the longer of the two tweens.
            sequence.Append(header.TF().DOLocalMoveY(900, 0.75f).SetEase(Ease.OutQuad)).Join(defenderShape.GO.TF().DOLocalMoveY(120, 1.5f).SetEase(Ease.OutQuad)).OnComplete(OnScenePrepared);
        }

        private void OnScenePrepared()
        {
            lock (guard)
            {
                // The shield is shown only when some power remains.
                if (GameController.Instance.Power != 0)
                {
                    shieldShape.GO.Activate();
                }
                foundationShape.GO.Activate();
                started = true;
                updateDelegate = OnUpdate;
                header.GetComponent<Button>().interactable = true;
                if (GameController.Instance.Wave == 1)
                {
                    StartCoroutine("ShowTutorial");
                }
                // PrepareWave must run before the loops below, which start every missile and drone
                // it queued; each one then waits out its own delay.
                PrepareWave();
                foreach (var missile in queuedMissiles)
                {
                    missile.Run();
                }
                foreach (var drone in queuedDrones)
                {
                    drone.Run();
                }
            }
        }

        private void Update()
        {
            lock (guard)
            {
                updateDelegate();
            }
        }

        private void OnUpdate()
        {
            if (started)
            {
                if (!stopped)
                {
                    if (Input.GetKeyDown(KeyCode.Escape))
                    {
                        OnPause();
                    }
                    else if (Input.GetMouseButtonDown(0))
                    {
                        Vector2 point = GetTouchPoint(Input.mousePosition);
                        if (point.y > downRange && point.y < topRange)
                        {
                            // The angle between straight up and the tap, seen from the pivot, is
                            // signed so that taps to the right rotate the defender negatively.
                            defenderAngle = Vector2.Angle(Vector2.up, point - start) * (point.x > 0 ? -1 : 1);
                            defenderShape.SetAngle(defenderAngle);
                            float distance = Vector2.Distance(start, point);
                            // The launch point lies 40 units from the pivot toward the tap: a
                            // pivot of (0,120) and a tap at (0,520) give a distance of 400 and a
                            // start of (0,160).
                            StartRocket(point - (point - start) * (distance - 40) / distance, point);
                        }
                    }
                    else if (defenderAngle != 0)
                    {
                        // Without a new tap, the defender eases back toward 0 with a 0.3 s smooth
                        // time. It snaps to rest below 3 degrees and clears the velocity so the
                        // next ease starts fresh.
                        defenderAngle = Mathf.SmoothDampAngle(defenderAngle, 0, ref defenderVelocity, defenderSmooth);
                        if (Mathf.Abs(defenderAngle) < 3)
                        {
                            defenderAngle = 0;
                            defenderVelocity = 0;
                        }
                        defenderShape.SetAngle(defenderAngle);
                    }
                }
                else if (stopped)
                {
                    if (defenderAngle != 0)
                    {
                        defenderAngle = Mathf.SmoothDampAngle(defenderAngle, 0, ref defenderVelocity, defenderSmooth);
                        if (Mathf.Abs(defenderAngle) < 3)
                        {
                            defenderAngle = 0;
                            defenderVelocity = 0;
                        }
                        defenderShape.SetAngle(defenderAngle);
                    }
                    else
                    {
                        // Once the scene is stopped and the defender is at rest, the header button
                        // is disabled and per-frame work ends; Stop later arrives from the
                        // defender or foundation effect.
                        header.GetComponent<Button>().interactable = false;
                        updateDelegate = NoUpdate;
                    }
                }
            }
        }

        private Vector2 GetTouchPoint(Vector2 input)
        {
            Vector2 point = GameController.Instance.Camera.ScreenPointToRay(input).origin;
            // Shifts the world y up by 960, which is half of the 1920-unit height used in Start.
            point.y += 1920 * 0.5f;
            return point;
        }

        public void Stop()
        {
            lock (guard)
            {
                if (foundationShape == null)
                {
                    OnFailure();
                }
                else
                {
                    OnSucceed();
                }
            }
        }

        private void OnSucceed()
        {
            lock (guard)
            {
                // The bonus is 50 per unused rocket plus 100 per unit of power, both multiplied by
                // the multiplier: a multiplier of 2 with 10 rockets and 3 power gives 1000 + 600 =
                // 1600.
                int rocketPoints = 50 * multiplier * availableRockets.Count;
                int powerPoints = 100 * multiplier * GameController.Instance.Power;
                int stagePoints = rocketPoints + powerPoints;
                // The score is read before the bonus is added, then passed to the success screen
                // along with the multiplier and the rocket count.
                int totalScore = GameController.Instance.Score;
                GameController.Instance.AddScore(stagePoints);
                succeed.Run(multiplier, availableRockets.Count, totalScore);
            }
        }

        private void OnFailure()
        {
            lock (guard)
            {
                failure.Run();
            }
        }

        public void OnSucceedCompleted()
        {
            lock (guard)
            {
                header.GetComponent<Button>().interactable = false;
                updateDelegate = NoUpdate;
                succeed.End();
                header.Passivate();
                // Loading the play scene again runs Start, which advances to the next wave.
                GameController.Instance.LoadPlay();
            }
        }

        public void OnFailureCompleted()
        {
            lock (guard)
            {
                header.GetComponent<Button>().interactable = false;
                updateDelegate = NoUpdate;
                header.Passivate();
                foreach (var button in buttons)
                {
                    // The buttons are re-enabled only after the failure screen finishes.
                    button.interactable = true;
                }
            }
        }

        public void Continue()
        {
            lock (guard)
            {
                if (GameController.Instance.Premium)
                {
                    // Premium players skip the ad and take the same path as a finished ad.
                    HandleContinueResult(ShowResult.Finished);
                }
                else
                {
                    var placement = "rewardedVideo";
                    foreach (var button in buttons)
                    {
                        // The buttons are disabled first so the choice cannot be repeated while
                        // the ad is shown.
                        button.interactable = false;
                    }
                    try
                    {
                        if (Advertisement.IsReady(placement))
                        {
                            Advertisement.Show(placement, new ShowOptions { resultCallback = HandleContinueResult });
                        }
                        else
                        {
                            GameController.Instance.LoadStart();
                        }
                    }
                    catch
                    {
                        // Any exception from the ad call also returns the player to the start
                        // scene.
                        GameController.Instance.LoadStart();
                    }
                }
            }
        }

        void HandleContinueResult(ShowResult result)
        {
            lock (guard)
            {
                switch (result)
                {
                    case ShowResult.Finished:
                        // A finished ad restores power to 6, counts a trial and decrements Wave,
                        // so that Start's increment replays the lost wave.
                        GameController.Instance.Power = 6;
                        GameController.Instance.Trials++;
                        GameController.Instance.Wave--;
                        GameController.Instance.LoadPlay();
                        break;
                    case ShowResult.Skipped:
                        GameController.Instance.LoadStart();
                        break;
                    case ShowResult.Failed:
                        GameController.Instance.LoadStart();
                        break;
                    default:
                        GameController.Instance.LoadStart();
                        break;
                }
            }
        }

        public void OnRestart()
        {
            lock (guard)
            {
                foreach (var button in buttons)
                {
                    button.interactable = false;
                }
                GameController.Instance.LoadStart();
            }
        }

        public void OnPause()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton();
                // Deactivating the scene object stops its Update until something reactivates it.
                gameObject.Passivate();
                pauseObject.Activate();
            }
        }

        private void PrepareWave()
        {
            // droneWaves counts blocks of twelve waves, and speedWaves gives the position, 1 to
            // 12, within the block: wave 13 gives 2 and 1, and wave 12 gives 1 and 12.
            int droneWaves = Mathf.CeilToInt(GameController.Instance.Wave / 12.0f);
            int speedWaves = GameController.Instance.Wave % 12 == 0 ? 12 : GameController.Instance.Wave % 12;
            // Wave 1 gives 7 + 2 + 3 = 12 objects, capped at 45. droneWaves is capped at 4 only
            // after this count has used it.
            int missiles = 7 + speedWaves * 2 + droneWaves * 3;
            missiles = missiles > 45 ? 45 : missiles;
            droneWaves = droneWaves > 4 ? 4 : droneWaves;
            // Wave 1 gives 120 * 1.0417 * 1.0833, about 135.4, capped at 250; each object then
            // draws its own speed from 80% to 100% of this value.
            float velocity = 120.0f * (1 + speedWaves / 24.0f) * (1 + droneWaves / 12.0f);
            velocity = velocity > 250 ? 250 : velocity;
            float delay = 0;
            float direction = Random.Range(-1.0f, 1.0f) < 0 ? -1.0f : 1.0f;
            float rangeX = Random.Range(-480.0f, -240.0f);
            float rangeY = Random.Range(-240.0f, 240.0f);
            for (var i = 1; i <= missiles; i++)
            {
                // Every seventh object is a drone instead of a missile, so 12 objects yield 1
                // drone and 11 missiles.
                if (i % 7 == 0)
                {
                    rangeY += Random.Range(90.0f, 180.0f) * (Random.Range(-1.0f, 1.0f) < 0 ? -1.0f : 1.0f);
                    // Drone heights wrap within ±480 around y 1200, and the missile columns below
                    // wrap within ±520; both wrap by moving a full span.
                    if (rangeY > 480)
                    {
                        rangeY -= 960;
                    }
                    else if (rangeY < -480)
                    {
                        rangeY += 960;
                    }
                    var position = new Vector2(1560, rangeY + 1200);
                    var end = new Vector2(0, rangeY + 1200);
                    // Each drone gets 1 + ceil(speedWaves / 3) drops, so 2 to 5, which fits within
                    // the 11 slots DroneShape.Create offers.
                    int targets = 1 + Mathf.CeilToInt(speedWaves / 3.0f);
                    // Drones take the current delay without adding to it, so a drone starts
                    // together with the next missile.
                    var drone = DroneShape.Create(origin, position, end, Random.Range(-1.0f, 1.0f) < 0 ? -1.0f : 1.0f, Random.Range(velocity * 0.8f, velocity), targets, delay);
                    queuedDrones.Add(drone);
                }
                else
                {
                    // Missiles fall vertically at rangeX, from y 1980 to -60.
                    AddMissile(MissileShape.Create(origin, new Vector2(rangeX, 1980), new Vector2(rangeX, -60), Random.Range(velocity * 0.8f, velocity), delay));
                    // Later wave blocks shrink the horizontal step between missiles; the sign of
                    // each step is random.
                    rangeX += Random.Range(96.0f - droneWaves * 3.0f, 192.0f - droneWaves * 6.0f) * (Random.Range(-1.0f, 1.0f) < 0 ? -1.0f : 1.0f);
                    if (rangeX > 520)
                    {
                        rangeX -= 1040;
                    }
                    else if (rangeX < -520)
                    {
                        rangeX += 1040;
                    }
                    float interval = 0.5f * (1 + speedWaves / 48.0f) * (1 + droneWaves / 24.0f);
                    // Start delays accumulate. At wave 1 the base interval is 0.5 * 1.0208 *
                    // 1.0417, about 0.53 s, varied by ±20%.
                    delay += Random.Range(interval * 0.8f, interval * 1.2f);
                }
            }
        }
    }
}
