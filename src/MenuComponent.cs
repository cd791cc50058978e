/*
 * Runs the main menu. Run reveals the targets one at a time and then tells StartScene the start
 * sequence is done. The menu also shows one of two store children depending on Premium. It drives
 * a purchase through the native billing events: request the products, try restoring, and buy the
 * first configured product if nothing was restored. Handlers are subscribed only while the menu is
 * enabled and act only while the billing flag marks a flow started here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VoxelBusters.NativePlugins;

namespace Telrovel.Echelon
{
    public class MenuComponent : MonoBehaviour
    {
        public List<GameObject> targets;
        public GameObject settings;
        public GameObject store;

        private readonly object guard = new object ();
        private UpdateDelegate update;
        private float delay = 0.25f;
        private float delta = 0f;
        private int index = -1;
        /// <summary>
        /// True while a purchase flow started here is running. It blocks a second OnPurchase, and
        /// while it is false the handlers do nothing except keep it false.
        /// </summary>
        private bool billing;

        void Awake ()
        {
            lock (guard)
            {
                update = new UpdateDelegate (NoUpdate);
                billing = false;
            }
        }
        void Update ()
        {
            lock (guard)
            {
                update.Invoke ();
            }
        }

        public void Run ()
        {
            lock (guard)
            {
                update = new UpdateDelegate (OnUpdate);
            }
        }
        void OnEnable ()
        {
            lock (guard)
            {
                // Non-premium players see child 0 and premium players see child 1; the purchase
                // handlers switch the two the same way.
                if (GameController.Instance.Premium)
                {
                    store.GetChild (0).Passivate ();
                    store.GetChild (1).Activate ();
                }
                else
                {
                    store.GetChild (1).Passivate ();
                    store.GetChild (0).Activate ();
                }
                // Subscribing here and removing the handlers in OnDisable keeps one subscription
                // per enable and stops events while the menu is hidden.
                Billing.DidFinishRequestForBillingProductsEvent += OnDidFinishRequestForBillingProducts;
                Billing.DidFinishProductPurchaseEvent += OnDidFinishProductPurchase;
                Billing.DidFinishRestoringPurchasesEvent += OnDidFinishRestoringPurchases;
            }
        }
        void OnDisable ()
        {
            lock (guard)
            {
                Billing.DidFinishRequestForBillingProductsEvent -= OnDidFinishRequestForBillingProducts;
                Billing.DidFinishProductPurchaseEvent -= OnDidFinishProductPurchase;
                Billing.DidFinishRestoringPurchasesEvent -= OnDidFinishRestoringPurchases;
            }
        }
        void NoUpdate ()
        {
        }
        void OnUpdate ()
        {
            lock (guard)
            {
                delta += Time.deltaTime;
                if (delta > delay)
                {
                    delta = 0f;
                    index += 1;
                    if (index < targets.Count)
                    {
                        GameController.Instance.PlayButton ();
                        targets [index].Activate ();
                    }
                    else
                    {
                        update = new UpdateDelegate (NoUpdate);
                        // Called once, after the last target, when the handler has already become
                        // NoUpdate.
                        StartScene.Instance.OnStartCompleted ();
                    }
                }
            }
        }
        public void End ()
        {
            lock (guard)
            {
                foreach (GameObject target in targets)
                {
                    target.Passivate ();
                }
            }
        }
        public void OnSettings ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                gameObject.Passivate ();
                settings.Activate ();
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
        public void OnPurchase ()
        {
            lock (guard)
            {
                GameController.Instance.PlayButton ();
                if (!GameController.Instance.Premium && !billing && NPBinding.Billing.IsAvailable ())
                {
                    billing = true;
                    // If the request throws, the flag is released so the player can try again.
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
                    // When products are found, the flow tries restoring first;
                    // OnDidFinishRestoringPurchases buys only when nothing is restored. A null or
                    // empty list ends the flow.
                    if (products != null && products.Length > 0)
                    {
                        NPBinding.Billing.RestorePurchases ();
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
        void OnDidFinishProductPurchase (BillingTransaction transaction)
        {
            lock (guard)
            {
                if (billing && NPBinding.Billing.IsAvailable ())
                {
                    // Any other state, or a null transaction, leaves Premium unchanged. The flow
                    // ends either way.
                    if (transaction != null && transaction.TransactionState == eBillingTransactionState.PURCHASED)
                    {
                        GameController.Instance.Premium = true;
                        store.GetChild (0).Passivate ();
                        store.GetChild (1).Activate ();
                    }
                    billing = false;
                }
                else
                {
                    billing = false;
                }
            }
        }
        void OnDidFinishRestoringPurchases (BillingTransaction[] transactions, string error)
        {
            lock (guard)
            {
                if (billing && NPBinding.Billing.IsAvailable ())
                {
                    // Only the first transaction's state is checked. Otherwise the flow buys the
                    // first configured product, and the result arrives in
                    // OnDidFinishProductPurchase.
                    if (transactions != null && transactions.Length > 0 && transactions [0].TransactionState == eBillingTransactionState.RESTORED)
                    {
                        GameController.Instance.Premium = true;
                        store.GetChild (0).Passivate ();
                        store.GetChild (1).Activate ();
                        billing = false;
                    }
                    else
                    {
                        try
                        {
                            NPBinding.Billing.BuyProduct (NPSettings.Billing.Products [0]);
                        }
                        catch
                        {
                            billing = false;
                        }
                    }
                }
            }
        }
    }
}
