/*
 * Drives one drone that crosses the play area horizontally and drops missiles at preset distances.
 * Create picks the drop distances, and Run positions the drone and appends the exit distance.
 * Update then walks a delegate chain: OnDelay counts down the start delay, OnUpdate moves and
 * spins the drone and spawns a missile each time it passes the next distance, and OnTrigger
 * switches to OnTweening when a rocket, missile or drone whose IsTweening is true touches it. The
 * multiplier taken from that collision decides the points PlayScene adds when the drone is
 * removed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

namespace Telrovel.Echelon
{
    public class DroneShape : ShapeBase
    {
        public GameObject shape1;
        public GameObject shape2;
        public AudioSource sound1;
        public AudioSource sound2;
        public Vector2 start;
        public Vector2 end;
        public float direction;
        public float speed;
        public float delay;
        public List<float> targets;
        private UpdateDelegate updateDelegate;
        private Vector2 position;
        private float distance;
        private float range;
        private int multiplier;
        private bool tweening;
        private int index;
        private readonly object guard = new object();

        public static DroneShape Create(GameObject parent, Vector2 start, Vector2 end, float direction, float speed, int missiles, float delay = 0)
        {
            var drone = Object.Instantiate(Resources.Load<DroneShape>("Prefabs/Drone"));
            drone.start = start;
            drone.end = end;
            drone.direction = direction;
            // Speed is drawn between the given value and 20% above it; each missile dropped later
            // adds a wave bonus on top of this speed.
            drone.speed = Random.Range(speed, speed * 1.2f);
            drone.delay = delay;
            drone.targets = new List<float>();
            var slots = new List<float>();
            // There are eleven candidate drop distances, 380 to 1180 in steps of 80. Picking
            // without replacement keeps each drone's drops at distinct distances, and Sort lets
            // Next walk them in ascending order.
            for (float i = 380; i <= 1180; i += 80)
            {
                slots.Add(i);
            }
            for (int i = 0; i < missiles; i++)
            {
                int index = Random.Range(0, slots.Count);
                drone.targets.Add(slots[index]);
                slots.RemoveAt(index);
            }
            drone.targets.Sort();
            drone.GO.SetParent(parent);
            return drone;
        }

        public bool IsTweening
        {
            get
            {
                lock (guard)
                {
                    return tweening;
                }
            }
            set
            {
                lock (guard)
                {
                    tweening = value;
                }
            }
        }

        public int Points
        {
            get
            {
                lock (guard)
                {
                    // Count still includes the exit distance that Run appended, hence the minus
                    // one. A drone with three drops that is destroyed through a missile of
                    // multiplier 1 scores 2 * 3 * 25 = 150. The multiplier stays 0 unless a
                    // collision sets it, so a drone that leaves the screen scores nothing.
                    return multiplier * (targets.Count - 1) * 25;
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

        private void Awake()
        {
            lock (guard)
            {
                updateDelegate = NoUpdate;
            }
        }

        void OnEnable()
        {
            lock (guard)
            {
                sound1.mute = GameController.Instance.Mute;
                sound2.mute = GameController.Instance.Mute;
            }
        }

        public void Run()
        {
            lock (guard)
            {
                // Scale grows with the square root of the drop count: two drops give 30.
                shape1.SetScale(Mathf.Sqrt(targets.Count) * 30 / Mathf.Sqrt(2));
                shape2.SetScale(shape1.GetWidth());
                // The final distance is the full horizontal trip (1560 for drones built by
                // PlayScene). It is larger than any drop slot, so reaching it ends the run.
                targets.Add(start.x - end.x);
                // With a start.x of 1560, this places the drone at x = 780 times direction, on one
                // side of the screen; OnUpdate moves it to the other side as range grows.
                position = new Vector2((start.x - 780) * direction, start.y);
                GO.SetPosition(position);
                range = 0;
                updateDelegate = OnDelay;
            }
        }

        private void OnDelay()
        {
            lock (guard)
            {
                delay -= Time.deltaTime * PlayScene.Instance.Speed;
                if (delay <= 0)
                {
                    // Loads the first drop distance before movement begins.
                    Next();
                    updateDelegate = OnUpdate;
                    shape1.Activate();
                    sound1.Play();
                }
            }
        }

        private bool Next()
        {
            if (index == targets.Count)
            {
                return false;
            }
            distance = targets[index];
            index++;
            return true;
        }

        public override void OnTrigger(ShapeBase other)
        {
            lock (guard)
            {
                if (!tweening)
                {
                    bool touched = false;
                    switch (other.gameObject.tag)
                    {
                        case "Rocket":
                            var rocket = other as RocketShape;
                            touched = rocket.IsTweening;
                            if (touched)
                            {
                                multiplier = 1;
                            }
                            break;
                        case "Missile":
                            var missile = other as MissileShape;
                            // Only a missile or drone that is already exploding sets this drone
                            // off. The drone inherits that chain's multiplier plus one, so each
                            // link in a chain reaction is worth more.
                            touched = missile.IsTweening && !IsTweening;
                            if (touched)
                            {
                                multiplier = missile.Multiplier + 1;
                            }
                            break;
                        case "Drone":
                            var drone = other as DroneShape;
                            touched = drone.IsTweening && !IsTweening;
                            if (touched)
                            {
                                multiplier = drone.Multiplier + 1;
                            }
                            break;
                    }
                    if (touched)
                    {
                        sound1.Stop();
                        sound2.Play();
                        tweening = true;
                        shape1.Passivate();
                        shape2.Activate();
                        updateDelegate = OnTweening;
                    }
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

        void OnUpdate()
        {
            // Movement and the 288-degrees-per-second spin both scale with PlayScene.Speed, which
            // the scene raises to 8 once the rockets run out.
            range += Time.deltaTime * speed * PlayScene.Instance.Speed;
            position.x = (start.x - range - 780) * direction;
            GO.SetPosition(position);
            GO.SetAngle(GO.GetAngle() + 24 * Time.deltaTime * 12 * direction * PlayScene.Instance.Speed);
            if (range > distance)
            {
                // Next succeeds for every drop distance and fails only on the appended exit
                // distance. A drone with n drops therefore fires n missiles and is removed after
                // crossing the screen.
                if (Next())
                {
                    // The missile falls straight down from the drone to y = -120. Its speed adds
                    // 10 for each block of twelve waves, so wave 13 adds 20.
                    var missile = MissileShape.Create(GO.GetParent(), position, new Vector2(position.x, -120), (speed + Mathf.CeilToInt(GameController.Instance.Wave / 12.0f) * 10), 0);
                    PlayScene.Instance.AddMissile(missile);
                    missile.Run();
                }
                else
                {
                    updateDelegate = NoUpdate;
                    PlayScene.Instance.RemoveDrone(this);
                    Destroy(GO);
                }
            }
        }

        void OnTweening()
        {
            // The blast grows from the drone's width at 120 units per second times the scene speed
            // until it reaches 180. The drone then removes itself, which lets PlayScene score it.
            float velocity = Time.deltaTime * 120 * PlayScene.Instance.Speed;
            float width = shape2.GetWidth() + velocity;
            shape2.SetScale(width);
            if (width >= 180)
            {
                updateDelegate = NoUpdate;
                shape2.Passivate();
                PlayScene.Instance.RemoveDrone(this);
                Destroy(GO);
            }
        }
    }
}
