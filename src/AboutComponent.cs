/*
 * Drives an about screen whose three link handlers play the shared button sound and open a fixed
 * web page, while Escape or the return handler hides this object and shows the one in caller. Each
 * handler body runs inside the same lock on a private object, so no handler on this instance can
 * enter while another holds it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Telrovel.Echelon
{
    public class AboutComponent : MonoBehaviour
    {
        //---------------------------------
        // LOCKING
        //--------------------
        private readonly object guard = new object();

        //---------------------------------
        // COMPONENTS
        //---------------------------------
        public GameObject caller;
        public GameObject back;

        //------------------------------------
        // UNITY METHODS
        //------------------------------------
        void Awake()
        {
            lock(guard)
            {
                
            }
        }

        // Use this for initialization
        void Start()
        {
            lock(guard)
            {
                
            }
        }

        // Update is called once per frame
        void Update()
        {
            lock(guard)
            {
                if(Input.GetKeyDown(KeyCode.Escape))
                {
                    // Escape reuses the return handler, so the key gives the same sound and screen
                    // swap as pressing the button.
                    OnReturn();              
                }
            } 
        }

        public void OnTerms()
        {
            lock(guard)
            {
                GameController.Instance.PlayButton();
                Application.OpenURL("http://telrovel.example/terms-of-service");
            }
        }

        public void OnTutorial()
        {
            lock(guard)
            {
                GameController.Instance.PlayButton();
                Application.OpenURL("http://telrovel.example/games/echelon-2d");
            }
        }

    
        public void OnTelrovel()
        {
            lock(guard)
            {
                GameController.Instance.PlayButton();
                Application.OpenURL("http://telrovel.example");
            }
        }

        public void OnReturn()
        {
            lock(guard)
            {
                GameController.Instance.PlayButton();
                // This object is hidden before caller is shown, and caller must be assigned, since
                // Activate reads activeSelf on it.
                this.gameObject.Passivate();
                caller.Activate();
            }
        }
    }



}
