/*
 * On entering a 2D trigger, passes the shape of the other object's TriggerComponent to this
 * shape's OnTrigger, so both objects must carry a TriggerComponent.
 */
using UnityEngine;

namespace Telrovel.Echelon
{
    public class TriggerComponent : MonoBehaviour
    {
        public ShapeBase shape;

        private delegate void OnTrigger (Collider2D other);

        void Awake ()
        {
        }
        void OnTriggerEnter2D (Collider2D other)
        {
            shape.OnTrigger (other.gameObject.GetComponent<TriggerComponent> ().shape);
        }
    }
}
