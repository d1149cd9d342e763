// Stand-in for the scripting host's part: not the host. It loads the example script, reads one
// command a line from standard input, sets the stand-in's game state and runs frames.
using System;
using System.Globalization;
using Keys = System.Windows.Forms.Keys;
using GTA;
using GTA.StandIn;

namespace RadialMenuExample
{
    public static class Program
    {
        public static void Main()
        {
            GameState.Happened += what => Console.WriteLine("[game] " + what);
            // Nothing keeps this reference. The Script base constructor adds the script to
            // GameState.Scripts, and each RunFrame raises its Tick.
            new RadialMenuExample();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Words split on spaces and tabs with empty words dropped, so "stick  0.5 -1"
                // gives stick, 0.5 and -1.
                string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0 || w[0].StartsWith("#")) continue;
                // A malformed line is reported and reading goes on: a missing word, a bad number,
                // or an unknown name or command. Any other exception ends the program.
                try
                {
                    Run(w);
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException)
                {
                    Console.WriteLine("[host] cannot read '" + line + "': " + ex.Message);
                }
            }
        }

        private static void Run(string[] w)
        {
            switch (w[0])
            {
                // A Held change shows at the next frame. Just-pressed and just-released compare
                // Held with the set copied at the end of the previous RunFrame.
                case "press": GameState.Held.Add(ControlId(w[1])); break;
                case "release": GameState.Held.Remove(ControlId(w[1])); break;
                // Stick axes go to normals 220 and 221, and the cursor to 239 and 240. Unset
                // cursor normals read 0.5 and unset stick normals read 0.
                case "stick": GameState.Normals[220] = Number(w[1]); GameState.Normals[221] = Number(w[2]); break;
                case "cursor": GameState.Normals[239] = Number(w[1]); GameState.Normals[240] = Number(w[2]); break;
                case "key":
                    Keys key = (Keys)Enum.Parse(typeof(Keys), w[1], true);
                    if (OnOff(w[2], "down", "up")) GameState.KeysDown.Add(key); else GameState.KeysDown.Remove(key);
                    break;
                case "paused": GameState.Paused = OnOff(w[1], "on", "off"); break;
                case "warning": GameState.WarningActive = OnOff(w[1], "on", "off"); break;
                case "dead": GameState.PlayerDead = OnOff(w[1], "on", "off"); break;
                case "wait":
                    int frames = int.Parse(w[1], CultureInfo.InvariantCulture);
                    // Each frame adds 16 ms of game time; "wait 0" runs no frame.
                    for (int i = 0; i < frames; i++) GameState.RunFrame();
                    break;
                case "frame":
                    // Reports the last completed frame, so "frame" before any "wait" prints an
                    // empty one.
                    Frame last = GameState.LastFrame;
                    Console.WriteLine("[frame] time={0} timescale={1} disabled={2} weaponwheel={3}", GameState.GameTime,
                        GameState.TimeScale.ToString(CultureInfo.InvariantCulture), string.Join(",", last.Disabled),
                        string.Join(",", last.WeaponWheelCalls));
                    foreach (DrawCall call in last.Draws) Console.WriteLine("[frame] " + call);
                    break;
                default: throw new ArgumentException("unknown command");
            }
        }

        private static int ControlId(string nameOrId)
        {
            int id;
            // A number is taken as the raw id even if no Control member has it. Otherwise the name
            // matches case-insensitively, so "selectweapon" gives 37.
            if (int.TryParse(nameOrId, out id)) return id;
            return (int)(Control)Enum.Parse(typeof(Control), nameOrId, true);
        }

        private static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

        private static bool OnOff(string text, string on, string off)
        {
            // Matching is exact and case-sensitive, so "On" is rejected.
            if (text == on) return true;
            if (text == off) return false;
            throw new ArgumentException("expected " + on + " or " + off);
        }
    }
}
