/*
 * Settings panel. On each enable it shows the sound or mute icon for GameController.Mute, and
 * OnSound toggles it. OnReturn sends the player back to caller and OnAbout on to about. Other
 * buttons pass straight to GameController for ranking, progress, sharing and rating.
 * OnRestorePurchase starts a billing flow, tracked by the billing flag and carried on by the
 * product-request and restore handlers, which are subscribed only while the panel is enabled.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;

namespace Telrovel.Echelon
{
    public class SettingsComponent : MonoBehaviour
    {
        public GameObject caller;
        public GameObject sound;
        public GameObject mute;
        public GameObject about;
        public GameObject back;

        private readonly object guard = new object ();
        /// <summary>
        /// True while a flow started here is running; it blocks repeated taps. When it is false,
        /// the request handler only keeps it false and the restore handler does nothing.
        /// </summary>
        private bool billing;

        void Awake ()
        {
            lock (guard)
            {
                billing = false;
            }
        }
        void Start ()
        {
            lock (guard)
            {
            }
        }
        void OnEnable ()
        {
            lock (guard)
            {
                if (GameController.Instance.Mute)
                {
                    sound.Passivate ();
                    mute.Activate ();
                }
                else
                {
                    mute.Passivate ();
                    sound.Activate ();
                }
                // Added on enable and removed on disable, so each enable holds one subscription
                // per event.
                Billing.DidFinishRequestForBillingProductsEvent += OnDidFinishRequestForBillingProducts;
                Billing.DidFinishRestoringPurchasesEvent += OnDidFinishRestoringPurchases;
            }
        }
        void OnDisable ()
        {
            lock (guard)
            {
                Billing.DidFinishRequestForBillingProductsEvent -= OnDidFinishRequestForBillingProducts;
                Billing.DidFinishRestoringPurchasesEvent -= OnDidFinishRestoringPurchases;
            }
        }
        void Update ()
        {
            lock (guard)
            {
                if (Input.GetKeyDown (KeyCode.Escape))
                {
                    OnReturn ();
                }
            }
        }

        public void OnSound ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                // Flips the flag first, then picks the icon from the new value; the next OnEnable
                // shows the same state.
                GameController.Instance.Mute = !GameController.Instance.Mute;
                if (GameController.Instance.Mute)
                {
                    sound.Passivate ();
                    mute.Activate ();
                }
                else
                {
                    mute.Passivate ();
                    sound.Activate ();
                }
            }
        }
        public void OnReturn ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                // Hides this panel before showing caller; Escape takes the same path.
                gameObject.Passivate ();
                caller.Activate ();
            }
        }
        public void OnAbout ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                gameObject.Passivate ();
                about.Activate ();
            }
        }
        public void OnProgress ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                GameController.Instance.ShowProgress ();
            }
        }
        public void OnShare ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                GameController.Instance.OnShare ();
            }
        }
        public void OnRate ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                GameController.Instance.RateUs ();
            }
        }
        public void OnRanking ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                GameController.Instance.ShowRanking ();
            }
        }
        public void OnRestorePurchase ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                if (!billing && NPBinding.Billing.IsAvailable ())
                {
                    billing = true;
                    // If the request throws, the flag is released so the button works again.
                    try
                    {
                        NPBinding.Billing.RequestForBillingProducts ();
                    }
                    catch
                    {
                        billing = false;
                    }
                }
            }
        }
        void OnDidFinishRequestForBillingProducts (BillingProduct[] products, string error)
        {
            lock (guard)
            {
                if (billing && NPBinding.Billing.IsAvailable ())
                {
                    if (products != null && products.Length > 0)
                    {
                        // With products available, the handler asks to buy the first configured
                        // product. An empty or null list, or billing being unavailable, ends the
                        // flow.
                        NPBinding.Billing.BuyProduct (NPSettings.Billing.Products [0]);
                    }
                    else
                    {
                        billing = false;
                    }
                }
                else
                {
                    billing = false;
                }
            }
        }
        void OnDidFinishRestoringPurchases (BillingTransaction[] transactions, string error)
        {
            if (billing && NPBinding.Billing.IsAvailable ())
            {
                // Only the first transaction is checked. Premium is set only when it is RESTORED,
                // and any result clears billing while a flow is running.
                if (transactions != null && transactions.Length > 0 && transactions [0].TransactionState == eBillingTransactionState.RESTORED)
                {
                    GameController.Instance.Premium = true;
                    billing = false;
                }
                else
                {
                    billing = false;
                }
            }
        }
    }
}
