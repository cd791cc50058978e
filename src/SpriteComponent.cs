/*
 * Colors the SpriteRenderer on this object with GameController.GetColor for the named color and an
 * opacity from 0 to 1. Awake caches the renderer, so it is ready when Start applies the color.
 */
using UnityEngine;

namespace Telrovel.Echelon
{
    public class SpriteComponent : MonoBehaviour
    {
        private SpriteRenderer sprite;
        public string color = "Forecolor";
        [Range (0f, 1f)]
        public float opacity = 1f;

        void Awake ()
        {
            sprite = transform.GetComponent<SpriteRenderer> ();
        }
        void Start ()
        {
            sprite.color = GameController.Instance.GetColor (color, opacity);
        }
        void OnDestroy ()
        {
        }
    }
}
