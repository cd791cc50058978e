using UnityEngine;
using UnityEngine.UI;

namespace Telrovel.Echelon
{
    /// <summary> Shield shape class. </summary>
	public class ShieldShape : ShapeBase {
		#region ## variables

		#region ## public - inspector

		/// <summary> The normal shape. </summary>
		public GameObject shape1;

		/// <summary> The destroy shape. </summary>
		public GameObject shape2;

		/// <summary> The sound. </summary>
		public AudioSource sound;
		#endregion

		#region ## private

		/// <summary> The update delegate. </summary>
		private UpdateDelegate updateDelegate;
		#endregion

		#region ## const

		/// <summary> The object for lock. </summary>
		private readonly object guard = new object();
		#endregion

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

        /// <summary> Updates this object. </summary>
        private void Update () {
			lock (guard) {
				// This class never leaves NoUpdate, so the step does nothing.
				this.updateDelegate ();
            }
		}

        /// <summary> Executes the 'hit' action. </summary>
        /// <returns> true if it succeeds, false if it fails. </returns>
        public bool OnHit() {
			lock (guard) {
				bool result = false;
				// Power is the global count shared with the scene, not per shield.
				int power = GameController.Instance.Power;
				if (power > 0) {
					this.sound.Play();
					// RemovePower returns the power left. Hitting 0 hides the shield, and later
					// hits return false. For example, power 3 absorbs three hits.
					power = PlayScene.Instance.RemovePower();
					if (power == 0) {
						this.shape1.Passivate();
						this.shape2.Passivate();
					}
					result = true;
                }
                return result;
            }
        }

        #endregion
    }
}
