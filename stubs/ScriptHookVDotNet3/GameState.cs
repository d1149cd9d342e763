// Stand-in for the game itself: not the game. A driver (the start's host part, a test) sets the
// per-frame state (controls held, control normals, keys, pause and warning screens, the player) and
// runs frames; the game-API stand-in answers from it and records what each frame draws, the sounds,
// notifications and time-scale changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GTA.StandIn
{
    /// <summary>
    /// One recorded draw: a texture, sprite, rect or text, with what the call gave it.
    /// </summary>
    public sealed class DrawCall
    {
        public string Kind;
        /// <summary>Texture file, sprite dictionary/texture, or the text's string.</summary>
        public string Name;
        public float X, Y, Width, Height, Rotation, Scale;
        /// <summary>Colour: 0..1 for textures, 0..255 for the others.</summary>
        public float R, G, B, A;
        public int Level, DrawOrder;
        public bool Centred;

        public DrawCall(string kind) { Kind = kind; }

        public DrawCall(string kind, string name, float x, float y, float width, float height, float rotation,
            float r, float g, float b, float a)
        {
            Kind = kind; Name = name; X = x; Y = y; Width = width; Height = height; Rotation = rotation;
            R = r; G = g; B = b; A = a;
        }

        public override string ToString()
        {
            string where = string.Format(CultureInfo.InvariantCulture, "pos=({0:F3},{1:F3})", X, Y);
            string colour = string.Format(CultureInfo.InvariantCulture, "colour=({0:0.##},{1:0.##},{2:0.##},{3:0.##})", R, G, B, A);
            if (Kind == "text")
                return string.Format(CultureInfo.InvariantCulture, "text \"{0}\" {1} scale={2:F2} {3}{4}", Name, where, Scale, colour, Centred ? " centred" : string.Empty);
            string size = string.Format(CultureInfo.InvariantCulture, " size=({0:F3},{1:F3}) rot={2:0.##}", Width, Height, Rotation);
            if (Kind == "texture")
                return string.Format("texture {0} level={1} {2}{3} {4}", Name, Level, where, size, colour);
            return string.Format("{0}{1} {2}{3} {4} order={5}", Kind, Name != null ? " " + Name : string.Empty, where, size, colour, DrawOrder);
        }
    }

    /// <summary>
    /// What one frame did: its draws in order, the controls disabled and the weapon-wheel calls.
    /// </summary>
    public sealed class Frame
    {
        public readonly List<DrawCall> Draws = new List<DrawCall>();
        public readonly HashSet<int> Disabled = new HashSet<int>();
        public readonly List<string> WeaponWheelCalls = new List<string>();
        internal DrawCall Text = new DrawCall("text");
        internal int DrawOrder;

        internal void Add(DrawCall call) { call.DrawOrder = DrawOrder; Draws.Add(call); }
    }

    public static class GameState
    {
        /// <summary>Game time advances this many milliseconds each frame.</summary>
        public const int FrameMs = 16;

        public static readonly HashSet<int> Held = new HashSet<int>();
        public static readonly HashSet<Keys> KeysDown = new HashSet<Keys>();
        public static readonly Dictionary<int, float> Normals = new Dictionary<int, float>();
        public static bool Paused, WarningActive, PlayerDead;
        public static bool PlayerExists = true, PlayerCanControl = true;
        public static int GameTime { get; private set; }
        public static float TimeScale { get; private set; } = 1f;
        public static Frame Current { get; private set; } = new Frame();
        public static Frame LastFrame { get; private set; } = new Frame();
        public static readonly List<string> Sounds = new List<string>();
        public static readonly List<string> Notifications = new List<string>();
        internal static readonly List<Script> Scripts = new List<Script>();

        /// <summary>Raised with each sound, notification and time-scale change as it happens.</summary>
        public static event Action<string> Happened;

        private static readonly HashSet<int> _heldLastFrame = new HashSet<int>();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void DrawSink(string file, int level, float sizeX, float sizeY, float posX, float posY,
            float rotation, float r, float g, float b, float a);

        // Kept in a field so the collector leaves the delegate the native side calls.
        private static readonly DrawSink _sink = (file, level, w, h, x, y, rotation, r, g, b, a) =>
            Current.Add(new DrawCall("texture", file, x, y, w, h, rotation, r, g, b, a) { Level = level });

        [DllImport("ScriptHookV", EntryPoint = "setDrawSink")]
        private static extern void SetDrawSink(DrawSink sink);

        static GameState() { SetDrawSink(_sink); }

        /// <summary>
        /// Runs one frame: game time steps, every script ticks, then the held controls become the
        /// ones "just pressed" and "just released" are measured against.
        /// </summary>
        public static void RunFrame()
        {
            GameTime += FrameMs;
            Current = new Frame();
            foreach (Script script in Scripts.ToArray()) script.RaiseTick();
            LastFrame = Current;
            _heldLastFrame.Clear();
            _heldLastFrame.UnionWith(Held);
        }

        /// <summary>Puts the game back to its start: nothing held, player alive, normal speed, no scripts.</summary>
        public static void Reset()
        {
            Held.Clear(); _heldLastFrame.Clear(); KeysDown.Clear(); Normals.Clear();
            Paused = WarningActive = PlayerDead = false;
            PlayerExists = PlayerCanControl = true;
            TimeScale = 1f;
            Current = new Frame(); LastFrame = new Frame();
            Sounds.Clear(); Notifications.Clear(); Scripts.Clear();
        }

        /// <summary>Cursor normals rest at the screen centre; the stick rests at zero.</summary>
        public static float Normal(int control)
        {
            float value;
            if (Normals.TryGetValue(control, out value)) return value;
            return control == 239 || control == 240 ? 0.5f : 0f;
        }

        public static bool IsHeld(int control) { return Held.Contains(control); }
        public static bool IsJustPressed(int control) { return Held.Contains(control) && !_heldLastFrame.Contains(control); }
        public static bool IsJustReleased(int control) { return !Held.Contains(control) && _heldLastFrame.Contains(control); }

        internal static void SetTimeScale(float value)
        {
            TimeScale = value;
            if (Happened != null) Happened(string.Format(CultureInfo.InvariantCulture, "timescale {0:0.##}", value));
        }

        internal static void Note(List<string> list, string kind, string what)
        {
            list.Add(what);
            if (Happened != null) Happened(kind + " " + what);
        }
    }
}
