// Test helpers: each test that plays the game runs in a world of its own. The game's, the host's and the
// stand-ins' static state are loaded afresh in an assembly load context, in a new working folder (for its
// PlayerPrefs), and the test's commands go to the example's host, whose output it reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Text.RegularExpressions;
using Telrovel.Echelon.Example;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Telrovel.Echelon.Tests
{
    public static class World
    {
        private class Context : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName name)
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                bool own = name.Name == "Tests" || name.Name == "Example" || name.Name == "Echelon" || name.Name == "Stubs";
                return own ? LoadFromAssemblyPath(path) : null;
            }
        }

        /// <summary>
        /// In the runner's own context, runs the calling test again in a new world and returns true: the
        /// caller then returns at once. Inside that world it returns false and the test goes on.
        /// </summary>
        public static bool Outside(object test, object[] arguments = null, [CallerMemberName] string method = "")
        {
            if (AssemblyLoadContext.GetLoadContext(typeof(World).Assembly) != AssemblyLoadContext.Default)
                return false;
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("echelon").FullName);
            Enter(test, method, arguments);
            return true;
        }

        /// <summary>Runs the test's method in a new world in the same working folder, as the game's next launch.</summary>
        public static void Enter(object test, string method, object[] arguments = null)
        {
            Type type = new Context().LoadFromAssemblyPath(typeof(World).Assembly.Location).GetType(test.GetType().FullName);
            try
            {
                type.GetMethod(method).Invoke(Activator.CreateInstance(type), arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    /// <summary>The game started by the example's host, as `dotnet run --project example` starts it.</summary>
    public class Game
    {
        private readonly StringWriter output = new StringWriter();
        private readonly Host host;

        public Game()
        {
            Engine.Output = output;
            host = new Host();
        }

        public string Printed { get { return output.ToString(); } }

        /// <summary>The key that the game's PlayerPrefs values are encrypted with.</summary>
        public const string Key = "00000000000000000000000000000000";

        /// <summary>Runs the commands and returns the lines they printed.</summary>
        public string[] Run(params string[] commands)
        {
            int from = output.GetStringBuilder().Length;
            foreach (string command in commands)
                host.Execute(command);
            return output.ToString().Substring(from).Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Runs frames until a shown line starts with the text, and returns that show.</summary>
        public string[] WaitFor(string text, float seconds = 90)
        {
            for (float time = 0; time < seconds; time += 0.25f)
            {
                string[] shown = Run("wait 0.25", "show");
                if (shown.Any(l => l.StartsWith(text)))
                    return shown;
            }
            throw new Xunit.Sdk.XunitException("never shown: " + text);
        }

        /// <summary>From the menu, a new run with no power left and this score: the first missile reaches the foundation.</summary>
        public string[] Lose(int score = 0)
        {
            Run("wait 3", "click Start", "wait 0.1");
            GameController.Instance.Power = 0;
            GameController.Instance.Score = score;
            return WaitFor("text Result:");
        }

        /// <summary>Fires a little ahead of the lowest missile or drone in the field until the wave ends.</summary>
        public string[] ClearWave()
        {
            var aimed = new List<Tuple<Vector2, float>>();
            for (float time = 0; time < 90; time += 0.25f)
            {
                string[] shown = Run("wait 0.25", "show");
                if (shown.Any(l => l.StartsWith("text Formula:") || l.StartsWith("text Result:")))
                    return shown;
                aimed.RemoveAll(a => time - a.Item2 > 1.6f);
                Vector2 aim = Shapes(shown, "Missile").Concat(Shapes(shown, "Drone"))
                    .Where(p => p.y > 300 && p.y < 1750 && p.x > 0 && p.x < 1080)
                    .Where(p => aimed.All(a => Math.Abs(p.x - a.Item1.x) > 80 || Math.Abs(p.y - 70 - a.Item1.y) > 140))
                    .OrderBy(p => p.y).DefaultIfEmpty(new Vector2(-1, -1)).First();
                if (aim.y < 0)
                    continue;
                Run(string.Format("tap {0} {1}", aim.x, aim.y - 70));
                aimed.Add(Tuple.Create(new Vector2(aim.x, aim.y - 70), time));
            }
            throw new Xunit.Sdk.XunitException("the wave never ended");
        }

        /// <summary>Where the shown shapes with this tag are, leaving out those bursting.</summary>
        public static List<Vector2> Shapes(IEnumerable<string> shown, string tag)
        {
            return shown.Select(l => Regex.Match(l, "^shape " + tag + @" (-?\d+) (-?\d+)$")).Where(m => m.Success)
                .Select(m => new Vector2(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value))).ToList();
        }

        /// <summary>The value that the PlayerPrefs file holds for the key.</summary>
        public static string Saved(string key)
        {
            return File.ReadAllLines("PlayerPrefs.txt").Select(l => l.Split('\t')).Single(p => p[0] == key)[1];
        }
    }
}
