/*
 * Keeps one controller object alive across scene loads. It holds run state (score, wave, power,
 * credit, trials) in memory and player settings (id, best score, mute, retries, premium) in
 * PlayerPrefs, storing the id and best score encrypted. Awake sets up the singleton, parses a
 * color table from a JSON resource, writes default preferences on first run, starts game-service
 * sign-in and loads the start scene. Theme switching swaps the music between two audio sources and
 * sets the shared colors that GetColor returns. Game-service results arrive through NPBinding
 * callbacks, which reconcile the local best score with the leaderboard and report wave
 * achievements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using VoxelBusters.NativePlugins;

namespace Telrovel.Echelon
{
    /// <summary>
    /// Any later instance, such as one from reloading the first scene, destroys its own object in
    /// Awake, so only the first one survives.
    /// </summary>
    public class GameController : MonoBehaviour
    {
        /// <summary>
        /// The same key is passed to Encrypt when writing and to Decrypt when reading, for both ID
        /// and Best.
        /// </summary>
        private const string GUID = "00000000000000000000000000000000";

        /// <summary>
        /// Used by ReportScore, the score-loading callback and ShowRanking.
        /// </summary>
        public const string LEADERBOARDID = "LEADERBOARD_ID_PLACEHOLDER";

        /// <summary>
        /// Indices 0 and 1 hold the two music sources, 2 plays the check sound and 3 the button
        /// sound, so at least four entries are required. OnMute applies to every entry.
        /// </summary>
        public List<AudioSource> audioSources;
        /// <summary>
        /// Indexed directly by theme (0 to 6), so at least seven entries are needed.
        /// </summary>
        public List<AudioClipProperty> audioClips;
        public AudioClip checkClip;
        public AudioClip buttonClip;
        /// <summary>
        /// Indexed by theme. Each entry must be a key in colorDictionary, or SwitchTheme throws.
        /// </summary>
        public List<string> backgroundColors;
        public List<string> foregroundColors;

        private static GameController instance;
        /// <summary>
        /// Maps a wave number to the achievement reported when the player reaches that wave.
        /// </summary>
        private Dictionary<int, string> achievementIds;
        /// <summary>
        /// Holds only "Forecolor" and "Backcolor", set by SwitchTheme. GetColor reads this map, not
        /// colorDictionary.
        /// </summary>
        private Dictionary<string, Color> colors;
        /// <summary>
        /// Every named color that parsed from the JSON resource. It is the source for the two theme
        /// colors.
        /// </summary>
        private Dictionary<string, Color> colorDictionary;
        private Camera gamecamera;

        private int score;
        private int trials;
        private int credit;
        private int power;
        private int wave;
        /// <summary>
        /// Starts at -1 so the first SwitchTheme call never matches it and always applies a theme.
        /// </summary>
        private int theme = -1;

        /// <summary>
        /// Static, so it is shared by every instance. C# locks are re-entrant, so nested calls such
        /// as LoadStart into SwitchTheme do not deadlock.
        /// </summary>
        private static readonly object guard = new object();

        public static GameController Instance { get { lock (guard) { return instance; } } }
        public Camera Camera { get { lock (guard) { return gamecamera; } } }

        public string ID
        {
            // Awake checks whether this key exists to tell a first run apart from later ones.
            get { lock (guard) { return PlayerPrefs.GetString("ECHELON.0").Decrypt(GUID); } }
            set { lock (guard) { PlayerPrefs.SetString("ECHELON.0", value.Encrypt(GUID)); } }
        }

        public int Best
        {
            // Stored as an encrypted decimal string. Awake writes 0 on first run so a value exists
            // to parse.
            get { lock (guard) { return int.Parse(PlayerPrefs.GetString("ECHELON.1").Decrypt(GUID)); } }
            set { lock (guard) { PlayerPrefs.SetString("ECHELON.1", value.ToString().Encrypt(GUID)); } }
        }

        public bool Mute
        {
            // Stored as 1 or 0 because PlayerPrefs has no bool type.
            get { lock (guard) { return PlayerPrefs.GetInt("ECHELON.2") == 1; } }
            set
            {
                lock (guard)
                {
                    PlayerPrefs.SetInt("ECHELON.2", value ? 1 : 0);
                    // Applies the new setting to the sources immediately, as well as persisting
                    // it.
                    OnMute(value);
                }
            }
        }

        /// <summary>
        /// Changes only the live sources and saves nothing. Awake uses it to apply the stored value
        /// at startup.
        /// </summary>
        private void OnMute(bool value)
        {
            foreach (AudioSource source in audioSources)
                source.mute = value;
        }

        public int Retries
        {
            get { lock (guard) { return PlayerPrefs.GetInt("ECHELON.3"); } }
            set { lock (guard) { PlayerPrefs.SetInt("ECHELON.3", value); } }
        }

        public bool Premium
        {
            get { lock (guard) { return PlayerPrefs.GetInt("ECHELON.4") == 1; } }
            set { lock (guard) { PlayerPrefs.SetInt("ECHELON.4", value ? 1 : 0); } }
        }

        /// <summary>
        /// Credit, Score, Power, Wave and Trials live only in memory and are not saved to
        /// PlayerPrefs.
        /// </summary>
        public int Credit
        {
            get { lock (guard) { return credit; } }
            set { lock (guard) { credit = value; } }
        }

        public int Score
        {
            get { lock (guard) { return score; } }
            set { lock (guard) { score = value; } }
        }

        public int Power
        {
            get { lock (guard) { return power; } }
            set { lock (guard) { power = value; } }
        }

        public int Wave
        {
            get { lock (guard) { return wave; } }
            set { lock (guard) { wave = value; } }
        }

        public int Trials
        {
            get { lock (guard) { return trials; } }
            set { lock (guard) { trials = value; } }
        }

        /// <summary>
        /// Grants power for each 25000-point boundary crossed. For example, 24000 plus 2000 gives
        /// 26000: floor(26000/25000)=1 minus floor(24000/25000)=0 adds 1 power. A jump across two
        /// boundaries adds 2. Returns whether any power was added.
        /// </summary>
        public bool AddScore(int value)
        {
            lock (guard)
            {
                int temp = score + value;
                bool powered = false;
                // The floor comparison detects a crossing, and the floor difference counts how
                // many boundaries were passed.
                if (Mathf.FloorToInt(score / 25000f) < Mathf.FloorToInt(temp / 25000f))
                {
                    power += Mathf.FloorToInt(temp / 25000f) - Mathf.FloorToInt(score / 25000f);
                    powered = true;
                }
                // Score is updated only after the power check, because both floor values must use
                // the old score.
                score = temp;

                return powered;
            }
        }

        public Color GetColor(string name)
        {
            Color color;
            // Unknown names return Color.clear. Before the first SwitchTheme, no names are known.
            return colors.TryGetValue(name, out color) ? color : Color.clear;
        }

        public Color GetColor(string name, float opacity)
        {
            Color color;
            if (colors.TryGetValue(name, out color))
                return opacity == 1f ? color : color.FromAlpha(opacity);

            return Color.clear;
        }

        public void PlayCheck()
        {
            // Index 2 is outside the 0 and 1 pair that SwitchTheme swaps, so this source stays
            // fixed.
            lock (guard)
                audioSources[2].PlayOneShot(checkClip);
        }

        public void PlayButton()
        {
            lock (guard)
                audioSources[3].PlayOneShot(buttonClip);
        }

        void Awake()
        {
            lock (guard)
            {
                if (instance == null)
                {
                    instance = this;
                    // Keeps the controller and its state alive through the SceneManager.LoadScene
                    // calls below.
                    DontDestroyOnLoad(gameObject);

                    useGUILayout = false;
                    // Requires an object tagged MainCamera with a Camera component in the first
                    // scene.
                    gamecamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();

                    colors = new Dictionary<string, Color>();
                    colorDictionary = new Dictionary<string, Color>();

                    // The resource is a JSON object that maps names to HTML color strings. Entries
                    // that ColorUtility cannot parse are skipped without error.
                    Dictionary<string, string> temp = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("Colors/Google").text);
                    foreach (KeyValuePair<string, string> item in temp)
                    {
                        Color color;
                        if (ColorUtility.TryParseHtmlString(item.Value, out color))
                            colorDictionary.Add(item.Key, color);
                    }

                    // Achievements ids.
                    achievementIds = new Dictionary<int, string>();
                    // Milestone waves. Waves not listed here report no achievement.
                    achievementIds.Add(1, "ACHIEVEMENT_ID_WAVE_1");
                    achievementIds.Add(3, "ACHIEVEMENT_ID_WAVE_3");
                    achievementIds.Add(6, "ACHIEVEMENT_ID_WAVE_6");
                    achievementIds.Add(12, "ACHIEVEMENT_ID_WAVE_12");
                    achievementIds.Add(24, "ACHIEVEMENT_ID_WAVE_24");
                    achievementIds.Add(48, "ACHIEVEMENT_ID_WAVE_48");
                    achievementIds.Add(72, "ACHIEVEMENT_ID_WAVE_72");
                    achievementIds.Add(96, "ACHIEVEMENT_ID_WAVE_96");
                    achievementIds.Add(108, "ACHIEVEMENT_ID_WAVE_108");
                    achievementIds.Add(120, "ACHIEVEMENT_ID_WAVE_120");
                    achievementIds.Add(132, "ACHIEVEMENT_ID_WAVE_132");
                    achievementIds.Add(144, "ACHIEVEMENT_ID_WAVE_144");

                    // Loading play parameters.
                    if (!PlayerPrefs.HasKey("ECHELON.0"))
                    {
                        // Guid format "N" gives 32 hex digits without hyphens. These setters run
                        // only when no saved ID exists.
                        ID = Guid.NewGuid().ToString("N");
                        Mute = false;
                        Best = 0;
                        Retries = 0;
                        Premium = false;
                    }

                    // Needed on every launch, because the Mute setter, which also mutes the
                    // sources, runs only on first run.
                    OnMute(Mute);

                    score = 0;
                    wave = 0;
                    // Each run starts at wave 0 and score 0 with 6 power. Credit and trials are
                    // not reset here.
                    power = 6;

                    // Sign-in is asynchronous. The score is reconciled only in the completion
                    // callback, after a successful sign-in.
                    StartCoroutine("AuthenticateToGameService");
                    // Applies theme 0 and loads scene 0, the start scene.
                    LoadStart();
                }
                else
                    DestroyObject(gameObject);
            }
        }

        IEnumerator AuthenticateToGameService()
        {
            lock (guard)
            {
                // Sign-in is requested only when not already signed in. A user who is already
                // signed in gets no ReportScore call from this path.
                if (!NPBinding.GameServices.LocalUser.IsAuthenticated)
                    NPBinding.GameServices.LocalUser.Authenticate(OnAuthenticateCompletionAndroid);

                yield return null;
            }
        }

        private void OnAuthenticateCompletionAndroid(bool succeed, string error)
        {
            lock (guard)
            {
                if (succeed)
                    ReportScore();
            }
        }

        private void OnHideUnity(bool isGameShown)
        {
            lock (guard)
            {
                // A time scale of 0 freezes time-driven updates while the game is hidden. A time
                // scale of 1 restores normal speed.
                if (!isGameShown)
                    Time.timeScale = 0f;
                else
                    Time.timeScale = 1f;
            }
        }

        void Start()
        {
            lock (guard)
            {
            }
        }

        IEnumerator LoadClips()
        {
            lock (guard)
            {
                // Calls GetClip once on every clip property and discards the results, then yields
                // one frame.
                foreach (AudioClipProperty clip in audioClips)
                    clip.GetClip();

                yield return null;
            }
        }

        public void SwitchTheme(int index)
        {
            lock (guard)
            {
                // The value -1 selects theme 0, which only the start scene uses.
                if (index == -1)
                    index = 0;
                else
                {
                    // Each block of three waves gets the next theme, cycling 1 to 6. For example,
                    // wave 0 gives ceil(1/3)=1, wave 3 gives ceil(4/3)=2, and wave 17 gives
                    // ceil(18/3)%6=0, which becomes 6. Wave 18 gives ceil(19/3)%6=1, so the cycle
                    // starts again.
                    index = Mathf.CeilToInt((index + 1) / 3f) % 6;
                    if (index == 0)
                        index = 6;
                }

                // When the theme is unchanged, the music keeps playing without a restart.
                if (theme != index)
                {
                    theme = index;

                    // The new track starts on the idle source 1, the old source 0 is stopped, and
                    // then the two are swapped, so index 0 is always the one playing.
                    AudioSource source = audioSources[1];
                    AudioClipProperty property = audioClips[theme];

                    source.clip = property.GetClip();
                    source.volume = property.volume;
                    source.Play();

                    audioSources[0].Stop();
                    audioSources[1] = audioSources[0];
                    audioSources[0] = source;

                    // Throws KeyNotFoundException if the theme's color name was not parsed from
                    // the JSON.
                    colors["Forecolor"] = colorDictionary[foregroundColors[theme]];
                    colors["Backcolor"] = colorDictionary[backgroundColors[theme]];
                }
            }
        }

        public void LoadStart()
        {
            lock (guard)
            {
                SwitchTheme(-1);
                SceneManager.LoadScene(0);
            }
        }

        public void LoadPlay()
        {
            lock (guard)
            {
                // Chooses the play theme from the current wave before loading scene 1.
                SwitchTheme(wave);
                SceneManager.LoadScene(1);
            }
        }

        public void RateUs()
        {
            lock (guard)
            {
                // Opens the store page for the Android package identifier given here.
                NPBinding.Utility.OpenStoreLink(VoxelBusters.NativePlugins.PlatformID.Android("com.Telrovel.Apps.Echelon"));
            }
        }

        public void ShowAlertDialogWithSingleButton(string title, string message, string button)
        {
            lock (guard)
            {
                // Passes a completion callback that does nothing, for callers that don't need the
                // button result.
                NPBinding.UI.ShowAlertDialogWithSingleButton(title, message, button, result => { return; });
            }
        }

        public void ShowAlertDialogWithSingleButton(string title, string message, string button, UI.AlertDialogCompletion callback)
        {
            lock (guard)
            {
                NPBinding.UI.ShowAlertDialogWithSingleButton(title, message, button, callback);
            }
        }

        public void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons)
        {
            lock (guard)
            {
                NPBinding.UI.ShowAlertDialogWithMultipleButtons(title, message, buttons, result => { return; });
            }
        }

        public void ShowAlertDialogWithMultipleButtons(string title, string message, string[] buttons, UI.AlertDialogCompletion callback)
        {
            lock (guard)
            {
                NPBinding.UI.ShowAlertDialogWithMultipleButtons(title, message, buttons, callback);
            }
        }

        /// <summary>
        /// Takes no lock, and any exception is swallowed. It loads up to 25 scores around the
        /// player, and the callback compares them with Best.
        /// </summary>
        public void ReportScore()
        {
            try
            {
                if (NPBinding.GameServices.LocalUser.IsAuthenticated)
                {
                    Leaderboard leaderboard = NPBinding.GameServices.CreateLeaderboardWithID(LEADERBOARDID);
                    if (leaderboard != null)
                    {
                        leaderboard.MaxResults = 25;
                        leaderboard.LoadPlayerCenteredScores(OnLoadScoreCompletionAndroid);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// If the local best is higher, it is submitted. If the leaderboard score is higher, for
        /// example after a reinstall, it becomes the local best. Equal values cause no action.
        /// </summary>
        private void OnLoadScoreCompletionAndroid(Score[] scores, Score score, string error)
        {
            lock (guard)
            {
                try
                {
                    if (score != null)
                    {
                        // The leaderboard value is cast to int to compare it with the stored best.
                        int best = Best, value = (int)score.Value;
                        if (best > value)
                            NPBinding.GameServices.ReportScoreWithID(LEADERBOARDID, best, OnReportScoreCompletionAndroid);
                        else if (best < value)
                            Best = value;
                    }
                }
                catch
                { }
            }
        }

        private void OnReportScoreCompletionAndroid(bool succeed, string error)
        {
            lock (guard)
            {
            }
        }

        public void ShowRanking()
        {
            lock (guard)
            {
                try
                {
                    // The leaderboard opens with all-time scope. A signed-out player sees an alert
                    // instead.
                    if (NPBinding.GameServices.LocalUser.IsAuthenticated)
                        NPBinding.GameServices.ShowLeaderboardUIWithID(LEADERBOARDID, eLeaderboardTimeScope.ALL_TIME, OnLeaderboardClosed);
                    else
                        Instance.ShowAlertDialogWithSingleButton("Play Games Not Available", "Player is not signed in.", "OK");
                }
                catch
                { }
            }
        }

        public void ShowProgress()
        {
            lock (guard)
            {
                try
                {
                    if (NPBinding.GameServices.LocalUser.IsAuthenticated)
                        NPBinding.GameServices.ShowAchievementsUI(OnAchievementsClosed);
                    else
                        Instance.ShowAlertDialogWithSingleButton("Play Games Not Available", "Player is not signed in.", "OK");
                }
                catch
                { }
            }
        }

        private void OnLeaderboardClosed(string error)
        {
            lock (guard)
            {
                // Forces portrait orientation again once the native leaderboard view closes.
                Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
            }
        }

        private void OnAchievementsClosed(string error)
        {
            lock (guard)
            {
                Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
            }
        }

        /// <summary>
        /// Shares the current run's Score, not Best, and swallows any error from the native share
        /// view.
        /// </summary>
        public void OnShare()
        {
            lock (guard)
            {
                ShareSheet sheet = new ShareSheet();

                sheet.URL = "http://www.telrovel.example";
                sheet.Text = string.Format("Can you beat my new highscore of {0} in #Echelon by @TelrovelEN? Download from App Store and Google Play", Instance.Score);

                try
                {
                    // Anchors the share popover at the most recent touch position.
                    NPBinding.UI.SetPopoverPointAtLastTouchPosition();
                    NPBinding.Sharing.ShowView(sheet, ShareCallback);
                }
                catch
                { }
            }
        }

        private void ShareCallback(eShareResult result)
        {
            lock (guard)
            {
            }
        }

        /// <summary>
        /// Loads achievements first. The callback then reports the current wave's milestone, if
        /// there is one.
        /// </summary>
        public void ReportProgress()
        {
            lock (guard)
            {
                try
                {
                    if (NPBinding.GameServices.LocalUser.IsAuthenticated)
                        NPBinding.GameServices.LoadAchievements(LoadAchievementsCompletingAndroid);
                }
                catch
                { }
            }
        }

        public void LoadAchievementsCompletingAndroid(Achievement[] achievements, string error)
        {
            lock (guard)
            {
                try
                {
                    string id;
                    // Only milestone waves report anything. For example, wave 12 reports its id at
                    // progress 100, while wave 13 reports nothing.
                    if (achievementIds.TryGetValue(wave, out id) && NPBinding.GameServices.LocalUser.IsAuthenticated)
                        NPBinding.GameServices.ReportProgressWithID(id, 100, ReportProgressCompletionAndroid);
                }
                catch
                { }
            }
        }

        private void ReportProgressCompletionAndroid(bool succeed, string error)
        {
        }
    }
}
