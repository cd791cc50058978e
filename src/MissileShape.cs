using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Telrovel.Echelon
{
    /// <summary> Missile shape class. </summary>
	public class MissileShape : ShapeBase {
		#region ## variables

		#region ## public - inspector

		/// <summary> The normal shape. </summary>
		public GameObject shape1;

		/// <summary> The destroy shape. </summary>
		public GameObject shape2;

		/// <summary> The sound. </summary>
		public AudioSource sound;

		/// <summary> The start position. </summary>
		public Vector2 start;

		/// <summary> The end position. </summary>
		public Vector2 end;

		/// <summary> The speed. </summary>
		public float speed;

		/// <summary> The delay. </summary>
		public float delay;

		#endregion

		#region ## private

		/// <summary> The update delegate. </summary>
		private UpdateDelegate updateDelegate;

		/// <summary> The vector. </summary>
		private Vector2 vector;

		/// <summary> The rotation. </summary>
		private float rotation;

		/// <summary> The distance. </summary>
		private float distance;

		/// <summary> The range. </summary>
		private float range;

		/// <summary> The multiplier. </summary>
		private int multiplier;

		/// <summary> Is tweening. </summary>
		private bool tweening;

		#endregion

		#region ## static

		/// <summary> The language parameters dictionary. </summary>
		private static Dictionary<string, int> p;

		#endregion

		#region ## const

		/// <summary> The object for lock. </summary>
		private readonly object guard = new object();

		#endregion

		#endregion
		#region ## local methods

		/// <summary>
		/// Places the missile at start under parent. It stays still and hidden until Run is called,
		/// because Awake leaves the update step at NoUpdate.
		/// </summary>
		public static MissileShape Create(GameObject parent, Vector2 start, Vector2 end,
			float speed, float delay = 0) {
			var shape = Instantiate(Resources.Load<MissileShape>("Prefabs/Missile"));
            shape.start = start;
            shape.end = end;
            shape.speed = speed;
            shape.delay = delay;
            shape.GO.SetParent(parent);
            shape.GO.SetPosition(start);
            return shape;
        }

        #endregion
		#region ## local properties

        /// <summary> Gets or sets a value indicating whether the is tweening. </summary>
        /// <value> true if this object is tweening, false if not. </value>
        public bool IsTweening {
			get {
				lock (guard) {
					return this.tweening;
                }
            }
			set {
				lock (guard) {
					this.tweening = value;
                }
            }
        }

        /// <summary> Gets the points. </summary>
        /// <value> The points. </value>
        public int Points {
			get {
				lock (guard) {
					// 25 points per chain step. A missile that burst on a shield or foundation
					// keeps multiplier 0 and is worth nothing.
					return this.multiplier * 25;
                }
            }
        }
		
		/// <summary> Gets the multiplier. </summary>
		/// <value> The multiplier. </value>
		public int Multiplier {
			get {
				lock (guard) {
					return this.multiplier;
                }
            }
        }

        #endregion
        #region ## override monobehaviour

        /// <summary> Awakes this object. </summary>
        private void Awake() {
			lock (guard) {
				this.updateDelegate = NoUpdate;
            }
        }

        /// <summary> Executes the 'enable' action. </summary>
        private void OnEnable() {
			lock (guard) {
				this.sound.mute = GameController.Instance.Mute;
            }
        }
        #endregion

        #region ## public methods

        /// <summary> Runs this object. </summary>
        public void Run() {
			lock (guard) {
				// start and end must differ, since OnUpdate divides by this distance.
				this.vector = this.end - this.start;
				// Picks a random spin direction, -1 or 1, once per run.
				this.rotation = Random.Range(0.0f, 1.0f) > 0.5f ? -1.0f : 1.0f;
				this.distance = Vector2.Distance(this.start, this.end);
				this.range = 0.0f;
				this.updateDelegate = OnDelay;
            }
        }

        /// <summary> Executes the 'delay' action. </summary>
        private void OnDelay() {
			lock (guard) {
				// The delay counts down in game-speed-scaled time. The missile only shows and
				// moves once it runs out.
				this.delay -= Time.deltaTime * PlayScene.Instance.Speed;
				if (this.delay <= 0) {
					this.updateDelegate = OnUpdate;
					this.shape1.Activate();
                }
            }
        }

        /// <summary> Updates this object. </summary>
        private void Update () {
			lock (guard) {
				// The lock is held for the whole step, so the delegate methods below change state
				// without taking it themselves.
				this.updateDelegate ();
            }
		}

        /// <summary> Executes the 'update' action. </summary>
        private void OnUpdate() {
			// range is the distance flown along the straight line from start. For example, with
			// speed 100 at game speed 1, after 1 s a missile from (0,0) to (0,300) is at (0,100).
			this.range += Time.deltaTime * this.speed * PlayScene.Instance.Speed;
			this.GO.SetPosition (this.start + this.vector / this.distance * this.range);
			// Spins at twice its speed per second, in the direction picked in Run.
			this.GO.SetAngle (this.GO.GetAngle () + Time.deltaTime * this.speed * this.rotation * 2.0f * PlayScene.Instance.Speed);
			// Reaching end unhit hides both shapes, drops the missile from the scene and destroys
			// the object with no blast.
			if (this.range >= this.distance) {
                this.tweening = false;
                this.shape1.Passivate ();
				this.shape2.Passivate ();
				this.updateDelegate = NoUpdate;
				PlayScene.Instance.RemoveMissile (this);
				Destroy (this.GO);
            }
        }

        /// <summary> Executes the 'trigger' action. </summary>
        /// <param name="other"> The other. </param>
        public override void OnTrigger(ShapeBase other) {
			lock (guard) {
				// Once bursting, further contacts are ignored, so a missile bursts at most once.
				if (!this.tweening) {
					bool hit = false;
					switch (other.tag) {
						case "Rocket":
							RocketShape rocket = other as RocketShape;
							// Only a rocket whose blast is already active sets this off, starting
							// a chain at multiplier 1.
							hit = rocket.IsTweening;
							if (hit) {
								this.multiplier = 1;
							}
							break;
						case "Missile":
							MissileShape missile = other as MissileShape;
							hit = missile.IsTweening && !this.IsTweening;
							// A chain only grows from a missile with points. For example, rocket
							// hit gives 1 (25 points), the missile it catches gets 2 (50), then 3
							// (75). A missile with multiplier 0 still sets this one off, but adds
							// no points.
							if (hit && missile.Points > 0) {
								this.multiplier = missile.multiplier + 1;
							}
							break;
						case "Drone":
							DroneShape drone = other as DroneShape;
							hit = drone.IsTweening && !this.IsTweening;
							if (hit) {
								this.multiplier = drone.Multiplier + 1;
							}
							break;
						case "Shield":
							ShieldShape shield = other as ShieldShape;
							// The shield absorbs the hit only while it has power. Otherwise the
							// missile flies on.
							hit = shield.OnHit();
							break;
						case "Foundation":
							FoundationShape foundation = other as FoundationShape;
							hit = foundation.OnHit(this.GO.GetPosition());
							break;
						default:
							break;
					}
					// Any accepted contact switches from flight to the growing blast. Other
					// missiles and drones then treat this one as an active blast.
					if (hit) {
						this.sound.Play();
						this.tweening = true;
						this.shape1.Passivate();
						this.shape2.Activate();
						this.updateDelegate = OnTweening;
					}
                }
            }
        }

        /// <summary> Executes the 'tweening' action. </summary>
        private void OnTweening() {
            // Each frame sets the scale to the current width plus 120 per second of game time. The
            // blast ends at 180.
            float scale = (Time.deltaTime * 120.0f) * PlayScene.Instance.Speed;
            float width = this.shape2.GetWidth() + scale;
			this.shape2.SetScale(width);
            if (width >= 180.0f) {
                this.updateDelegate = NoUpdate;
                this.shape2.Passivate();
                // The scene must drop its reference before the object is destroyed.
                PlayScene.Instance.RemoveMissile(this);
                Destroy(this.GO);
            }
        }
        #endregion
    }
}
