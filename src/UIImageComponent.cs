/*
 * Colors the Image on this object with GameController.GetColor for the named color and an opacity
 * from 0 to 1. Awake caches the Image, so it is ready when Start applies the color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telrovel.Echelon
{
    public class UIImageComponent : MonoBehaviour
    {
        private Image image;
        public string color = "Forecolor";
        [Range (0f, 1f)]
        public float opacity = 1f;

        void Awake ()
        {
            image = transform.GetComponent<Image> ();
        }
        void Start ()
        {
            image.color = GameController.Instance.GetColor (color, opacity);
        }
        void OnDestroy ()
        {
        }
    }
}
