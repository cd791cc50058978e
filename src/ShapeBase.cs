/*
 * Base for the game's shapes: it provides a GameObject shortcut, the idle NoUpdate delegate
 * target, a no-op collision hook, and destroy-on-Kill.
 */
using DG.Tweening;
using UnityEngine;

namespace Telrovel.Echelon
{
    public abstract class ShapeBase : MonoBehaviour
    {
        public GameObject GO { get { return gameObject; } }

        public void NoUpdate()
        {
        }

        public virtual void OnTrigger(ShapeBase other)
        {

        }

        public virtual void Kill()
        {
            Object.Destroy(gameObject);
        }
    }
}
