/*
 * Abstract base for scene scripts, exposing the object as GO and an empty NoUpdate hook.
 */
using UnityEngine;

namespace Telrovel.Echelon
{
    public abstract class SceneBase : MonoBehaviour
    {
        public GameObject GO
        {
            get { return gameObject; }
        }

        public void NoUpdate()
        {
        }
    }
}
