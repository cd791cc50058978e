/*
 * Colors the Text on this object with GameController.GetColor for the named color and an opacity
 * from 0 to 1. Awake caches the Text, so it is ready when Start applies the color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telrovel.Echelon
{
    public class UITextComponent : MonoBehaviour
    {
        private Text text;
        public string color = "Forecolor";
        [Range (0f, 1f)]
        public float opacity = 1f;

        void Awake ()
        {
            text = transform.GetComponent<Text> ();
        }
        void Start ()
        {
            text.color = GameController.Instance.GetColor (color, opacity);
        }
        void OnDestroy ()
        {
        }
    }
}
