// The host: plays the Unity engine's part for Echelon. It registers the scenes and prefabs (Scenes.cs), loads
// scene 0 as the engine does at launch, then reads one command a line and prints what the game shows and does:
//   wait S       run S seconds of frames
//   tap X Y      touch screen pixel X,Y (1080 x 1920, origin bottom left) for one frame
//   key escape   press back for one frame
//   click NAME   answer the open dialog with NAME, else press the active, interactable button NAME
//   show         print the active texts, buttons, shapes and the audio sources playing a clip
//   quit         end (so does the end of input)
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

namespace Telrovel.Echelon.Example
{
    public static class Program
    {
        public static void Main()
        {
            var host = new Host();
            string line;
            while ((line = Console.ReadLine()) != null && host.Execute(line))
            {
            }
        }
    }

    public class Host
    {
        public Host()
        {
            Scenes.Register();
            Engine.LoadScene(0);
        }

        /// <summary>Runs one command; false once the host should end.</summary>
        public bool Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            Print("> " + line.Trim());
            string rest = words.Length > 1 ? words[1].Trim() : "";
            string[] numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float seconds, x, y;
            if (words[0] == "wait" && numbers.Length == 1 && Number(numbers[0], out seconds))
            {
                for (int frame = Mathf.RoundToInt(seconds * 60); frame > 0; frame--)
                    Engine.Step();
            }
            else if (words[0] == "tap" && numbers.Length == 2 && Number(numbers[0], out x) && Number(numbers[1], out y))
                Engine.Step(tap: new Vector3(x, y));
            else if (words[0] == "key" && rest == "escape")
                Engine.Step(escape: true);
            else if (words[0] == "click" && rest.Length > 0)
                Click(rest);
            else if (words[0] == "show" && rest.Length == 0)
                Show();
            else if (words[0] == "quit" && rest.Length == 0)
                return false;
            else
                Print("unknown command: " + line.Trim());
            return true;
        }

        private static bool Number(string text, out float value)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        private void Click(string name)
        {
            if (!NPBinding.UI.Answer(name))
            {
                Button button = Engine.Objects.Where(o => o.name == name && o.activeInHierarchy)
                    .Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null && b.interactable);
                if (button == null)
                {
                    Print("no active button " + name);
                    return;
                }
                button.onClick.Invoke();
            }
            Engine.Step();
        }

        /// <summary>Shapes are printed at their shown part, in tap coordinates, while one of their two parts is shown.</summary>
        private void Show()
        {
            foreach (GameObject item in Engine.Objects.Where(o => o.activeInHierarchy).ToArray())
            {
                Text text = item.GetComponent<Text>();
                if (text != null)
                    Print("text " + item.name + ": " + text.text);
                Button button = item.GetComponent<Button>();
                if (button != null)
                    Print("button " + item.name + (button.interactable ? "" : " (disabled)"));
                if (item.GetComponent<ShapeBase>() != null && (item.GetChild(0).activeSelf || item.GetChild(1).activeSelf))
                {
                    Vector3 position = item.GetChild(item.GetChild(0).activeSelf ? 0 : 1).transform.position;
                    float angle = item.GetChild(0).GetAngle();
                    Print(string.Format("shape {0} {1} {2}{3}{4}", item.tag, Mathf.RoundToInt(position.x + 540), Mathf.RoundToInt(position.y + 960),
                        item.GetChild(0).activeSelf ? "" : " blast", angle == 0 ? "" : " angle " + Mathf.RoundToInt(angle)));
                }
                foreach (AudioSource source in item.GetComponents<AudioSource>().Where(s => s.isPlaying && s.clip != null))
                    Print("audio " + source.clip.name + (source.mute ? " (muted)" : ""));
            }
        }

        private static void Print(string line)
        {
            Engine.Output.WriteLine(line);
        }
    }
}
