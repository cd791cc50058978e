using UnityEngine;
using UnityEngine.UI;

namespace Telrovel.Echelon
{
    /// <summary> Rocket shape class. </summary>
    public class RocketShape : ShapeBase {
        #region ## variables

        #region ## public - inspector

        /// <summary> The normal shape. </summary>
        public GameObject shape1;

        /// <summary> The destroy shape. </summary>
        public GameObject shape2;

        /// <summary> The fly sound. </summary>
        public AudioSource sound1;

        /// <summary> The destroy sound. </summary>
        public AudioSource sound2;

        /// <summary> The start position. </summary>
        public Vector2 start;

        /// <summary> The end position. </summary>
        public Vector2 end;

        #endregion

        #region ## private

        /// <summary> The update delegate. </summary>
        private UpdateDelegate updateDelegate;

        /// <summary> Target shape. </summary>
        private GameObject target;

        /// <summary> The vector. </summary>
        private Vector2 vector;

        /// <summary> The distance. </summary>
        private float distance;

        /// <summary> The range. </summary>
        private float range;

        /// <summary> Is tweening. </summary>
        private bool tweening;

        #endregion

        #region ## const

        /// <summary> The object for lock. </summary>
        private readonly object guard = new object();

        #endregion

        #endregion
        #region ## local methods

        /// <summary> Creates the given parent. </summary>
        /// <param name="parent"> The parent. </param>
        /// <returns> A RocketShape. </returns>
        public static RocketShape Create(GameObject parent) {
			// Only instantiates and parents the rocket. The caller sets start and end, then calls
			// Run.
			var shape = Instantiate(Resources.Load<RocketShape>("Prefabs/Rocket"));
            shape.GO.SetParent(parent);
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
				this.sound1.mute = GameController.Instance.Mute;
                this.sound2.mute = GameController.Instance.Mute;
            }
        }
        #endregion

        #region ## public methods

        /// <summary> Runs this object. </summary>
        public void Run() {
			lock (guard) {
				this.GO.SetPosition(this.start);
                this.vector = this.end - this.start;
                // Vector2.Angle is unsigned and measures the flight direction from straight up. The
                // sign is negative when the rocket flies to the right.
                float angle = Vector2.Angle (Vector2.up, this.vector) * (this.start.x < this.end.x ? -1.0f : 1.0f);
                // A blinking marker shows the aim point until the rocket arrives, then it is
                // destroyed.
                this.target = Instantiate(Resources.Load<TargetShape>("Prefabs/Target")).GO;
                this.target.SetParent(this.GO.GetParent());
                this.target.SetPosition(this.end);
                this.shape1.SetAngle(angle);
                // If start equals end, the first frame with positive range bursts at once, before
                // the division in OnUpdate is reached.
                this.distance = Vector2.Distance(this.start, this.end);
                this.range = 0.0f;
                this.shape1.Activate();
                this.updateDelegate = OnUpdate;
                this.sound1.Play();
            }
        }

        /// <summary> Updates this object. </summary>
        private void Update () {
			lock (guard) {
				this.updateDelegate ();
            }
		}

        /// <summary> Executes the 'update' action. </summary>
        private void OnUpdate() {
			// Fixed speed of 1080 per second scaled by game speed. A 540-unit flight takes 0.5 s
			// at speed 1.
			this.range += Time.deltaTime * 1080.0f * PlayScene.Instance.Speed;
			if (this.range > this.distance) {
                this.sound1.Stop();
                this.sound2.Play();
                // Snaps to the marker, so the blast sits exactly on the aim point despite
                // overshoot.
                this.GO.SetPosition(this.target.GetPosition());
                Destroy(this.target);
                // While set, missiles touching the blast burst with multiplier 1.
                this.tweening = true;
                this.shape1.Passivate();
                this.shape2.Activate();
                this.updateDelegate = OnTweening;
            } else {
				this.GO.SetPosition(this.start + this.vector / this.distance * this.range);
			}
        }

        /// <summary> Executes the 'tweening' action. </summary>
        private void OnTweening() {
            // Same blast growth and end width as the missile.
            float scale = (Time.deltaTime * 120.0f) * PlayScene.Instance.Speed;
            float width = this.shape2.GetWidth() + scale;
			this.shape2.SetScale(width);
            if (width >= 180.0f) {
                this.updateDelegate = NoUpdate;
                this.shape2.Passivate();
                PlayScene.Instance.RemoveRocket(this);
                Destroy(this.GO);
            }
        }
        #endregion
    }
}
