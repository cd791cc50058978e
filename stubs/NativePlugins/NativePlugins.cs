// Stand-in for VoxelBusters Native Plugins (VoxelBusters.NativePlugins), the phone's services: billing that
// answers unpaid, game services with a leaderboard kept in Leaderboard.txt and achievements in memory, alert
// dialogs that the host answers, sharing and the store link. Each call prints one line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public static class NPBinding
    {
        public static readonly Billing Billing = new Billing();
        public static readonly GameServices GameServices = new GameServices();
        public static readonly UI UI = new UI();
        public static readonly Sharing Sharing = new Sharing();
        public static readonly Utility Utility = new Utility();
    }

    public static class NPSettings
    {
        public static readonly BillingSettings Billing = new BillingSettings();
    }

    public class BillingSettings
    {
        public BillingProduct[] Products = new BillingProduct[0];
    }

    public class BillingProduct
    {
        public string ProductIdentifier;
    }

    public enum eBillingTransactionState
    {
        PURCHASED,
        FAILED,
        RESTORED
    }

    public class BillingTransaction
    {
        public eBillingTransactionState TransactionState;
    }

    /// <summary>The store answers on the next frame, as a real one answers later.</summary>
    public class Billing
    {
        /// <summary>What the store answers: FAILED (unpaid) unless a test's own call sets PURCHASED or RESTORED.</summary>
        public static eBillingTransactionState Answer = eBillingTransactionState.FAILED;

        public static event Action<BillingProduct[], string> DidFinishRequestForBillingProductsEvent;
        public static event Action<BillingTransaction> DidFinishProductPurchaseEvent;
        public static event Action<BillingTransaction[], string> DidFinishRestoringPurchasesEvent;

        public bool IsAvailable()
        {
            // This is always true here, where the plugin reports whether the device's store can be
            // used.
            return true;
        }

        public void RequestForBillingProducts()
        {
            Engine.Log("[billing] products");
            Engine.later.Add(() => DidFinishRequestForBillingProductsEvent?.Invoke(NPSettings.Billing.Products, null));
        }

        public void RestorePurchases()
        {
            BillingTransaction[] restored = Answer == eBillingTransactionState.RESTORED
                ? new[] { new BillingTransaction { TransactionState = Answer } } : new BillingTransaction[0];
            Engine.Log("[billing] restore: " + restored.Length + " restored");
            Engine.later.Add(() => DidFinishRestoringPurchasesEvent?.Invoke(restored, null));
        }

        public void BuyProduct(BillingProduct product)
        {
            var transaction = new BillingTransaction { TransactionState = Answer == eBillingTransactionState.PURCHASED ? Answer : eBillingTransactionState.FAILED };
            Engine.Log("[billing] buy " + product.ProductIdentifier + ": " + transaction.TransactionState);
            Engine.later.Add(() => DidFinishProductPurchaseEvent?.Invoke(transaction));
        }
    }

    public enum eLeaderboardTimeScope
    {
        ALL_TIME
    }

    public class Score
    {
        public long Value;
    }

    public class Achievement
    {
        public string Identifier;
        public double PercentageCompleted;
    }

    public class LocalUser
    {
        /// <summary>Set by a test's own call to have sign-in refused.</summary>
        public static bool Refuse;

        public bool IsAuthenticated { get; private set; }

        public void Authenticate(Action<bool, string> onCompletion)
        {
            // Sign-in answers at once from the Refuse flag alone, with no platform sign-in as the
            // plugin performs.
            IsAuthenticated = !Refuse;
            Engine.Log("[signin] " + (IsAuthenticated ? "signed in" : "refused"));
            onCompletion(IsAuthenticated, IsAuthenticated ? null : "refused");
        }
    }

    public class Leaderboard
    {
        private readonly string id;

        internal Leaderboard(string id)
        {
            this.id = id;
        }

        public int MaxResults;

        /// <summary>The signed-in player's own entry: what the leaderboard holds for them, 0 while they have reported none.</summary>
        public void LoadPlayerCenteredScores(Action<Score[], Score, string> onCompletion)
        {
            // This returns only the local score from Leaderboard.txt, 0 if none, and ignores
            // MaxResults; the plugin loads entries around the player from the game service.
            long value;
            NPBinding.GameServices.scores.TryGetValue(id, out value);
            var local = new Score { Value = value };
            onCompletion(new[] { local }, local, null);
        }
    }

    /// <summary>
    /// Sign-in; the local user's scores, kept in Leaderboard.txt in the working folder so that they outlive a
    /// run as a server's do; achievement progress, kept in memory.
    /// </summary>
    public class GameServices
    {
        private readonly string file = Path.Combine(Directory.GetCurrentDirectory(), "Leaderboard.txt");
        internal readonly Dictionary<string, long> scores;
        private readonly Dictionary<string, double> progress = new Dictionary<string, double>();

        public GameServices()
        {
            scores = File.Exists(file)
                ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => long.Parse(p[1]))
                : new Dictionary<string, long>();
        }

        public LocalUser LocalUser { get; } = new LocalUser();

        public Leaderboard CreateLeaderboardWithID(string id)
        {
            return new Leaderboard(id);
        }

        public void ReportScoreWithID(string id, long score, Action<bool, string> onCompletion)
        {
            scores[id] = score;
            File.WriteAllLines(file, scores.Select(p => p.Key + "\t" + p.Value));
            Engine.Log("[leaderboard] " + id + " score " + score);
            onCompletion?.Invoke(true, null);
        }

        public void ShowLeaderboardUIWithID(string id, eLeaderboardTimeScope timeScope, Action<string> onCompletion)
        {
            long value;
            Engine.Log("[leaderboard] " + id + " shown: " + (scores.TryGetValue(id, out value) ? value.ToString() : "no score"));
            onCompletion(null);
        }

        public void ShowAchievementsUI(Action<string> onCompletion)
        {
            Engine.Log("[achievements] shown: " + string.Join(", ", progress.Select(p => p.Key + " " + p.Value + "%")));
            onCompletion(null);
        }

        public void LoadAchievements(Action<Achievement[], string> onCompletion)
        {
            onCompletion(progress.Select(p => new Achievement { Identifier = p.Key, PercentageCompleted = p.Value }).ToArray(), null);
        }

        public void ReportProgressWithID(string id, double percent, Action<bool, string> onCompletion)
        {
            progress[id] = percent;
            Engine.Log("[achievements] " + id + " " + percent + "%");
            onCompletion?.Invoke(true, null);
        }
    }

    /// <summary>Alert dialogs: printed, then open until the host answers one of their buttons.</summary>
    public class UI
    {
        public delegate void AlertDialogCompletion(string buttonPressed);

        private string[] buttons;
        private AlertDialogCompletion completion;

        public void ShowAlertDialogWithSingleButton(string title, string message, string button, AlertDialogCompletion onCompletion)
        {
            ShowAlertDialogWithMultipleButtons(title, message, new[] { button }, onCompletion);
        }

        public void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, AlertDialogCompletion onCompletion)
        {
            Engine.Log("[dialog] " + title + " | " + message + " | " + string.Join(" / ", buttons));
            this.buttons = buttons;
            completion = onCompletion;
        }

        /// <summary>
        /// This does nothing here; in the plugin it sets where iPad popovers point.
        /// </summary>
        public void SetPopoverPointAtLastTouchPosition()
        {
        }

        /// <summary>Host: presses a button of the open dialog; false when none is open or it has no such button.</summary>
        public bool Answer(string button)
        {
            string pressed = buttons?.FirstOrDefault(b => b.Equals(button, StringComparison.OrdinalIgnoreCase));
            if (pressed == null)
                return false;
            AlertDialogCompletion done = completion;
            buttons = null;
            completion = null;
            done(pressed);
            return true;
        }
    }

    public class ShareSheet
    {
        public string Text;
        public string URL;
    }

    public enum eShareResult
    {
        CLOSED
    }

    public class Sharing
    {
        public void ShowView(ShareSheet sheet, Action<eShareResult> onCompletion)
        {
            // No sheet is shown: the text and link are printed and CLOSED is reported at once.
            Engine.Log("[share] " + sheet.Text + " " + sheet.URL);
            onCompletion(eShareResult.CLOSED);
        }
    }

    public class PlatformID
    {
        public string Value;

        public static PlatformID Android(string value)
        {
            return new PlatformID { Value = value };
        }
    }

    public class Utility
    {
        public void OpenStoreLink(PlatformID id)
        {
            // This only prints the id; the plugin opens the store page for it.
            Engine.Log("[store] " + id.Value);
        }
    }
}
