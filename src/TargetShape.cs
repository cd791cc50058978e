using UnityEngine;
using UnityEngine.UI;

namespace Telrovel.Echelon
{
    /// <summary> Target shape class. </summary>
    public class TargetShape : ShapeBase {
		#region ## variables

		#region ## public - inspector

		/// <summary> The normal shape. </summary>
		public GameObject shape1;

		/// <summary> The destroy shape. </summary>
		public GameObject shape2;
		#endregion

		#region ## private

		/// <summary> The time offset. </summary>
		private float offset;
		#endregion

		#endregion
		#region ## override monobehaviour

		/// <summary> Awakes this object. </summary>
		private void Awake() {
            // A random phase per marker keeps markers placed together from blinking in step.
            this.offset = Random.Range(-1.0f, 1.0f);
        }

		/// <summary> Executes the 'start' action. </summary>
		private void Start () {

        }
        #endregion

        #region ## public methods

        /// <summary> Updates this object. </summary>
        private void Update() {
			// Round(t*4) changes every quarter second, so the two shapes swap every 0.25 s.
			// Negative sums still alternate, since -1 % 2 is -1, not 0.
			if (Mathf.Round((Time.time + this.offset) * 4) % 2 == 0) {
				this.shape1.Passivate();
				this.shape2.Activate();
            } else {
				this.shape1.Activate();
				this.shape2.Passivate();
			}
		}

        #endregion
    }
}
