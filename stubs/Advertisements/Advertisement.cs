// Stand-in for the Unity Ads service (UnityEngine.Advertisements): every placement is ready, and showing one
// prints it and reports the video finished.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool IsReady(string placementId)
        {
            return true;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Engine.Log("[ad] " + placementId);
            showOptions.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}
