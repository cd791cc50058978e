using System.Linq;
using UnityEngine;

namespace DG.Tweening{
    public static class DOTweenAnimationExtensions{
        /// <summary>
        /// Check  if the object is a subclass or inherits from the given parameter
        /// </summary>
        public static bool IsSameOrSubclassOf<T>(this Component t){
            // True when t is T, a subclass of it, or implements it; false when t is null.
            return t is T;
        }
    }
}
