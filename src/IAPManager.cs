/*
 * Declares an empty class that has only a parameterless constructor.
 */
using UnityEngine;
namespace Telrovel.Echelon
{
    public class IAPManager
    {
        public IAPManager()
        {

        }
    }
}
