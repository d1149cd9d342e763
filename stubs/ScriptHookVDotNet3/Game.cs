// Stand-in for the game's scripting host API (GTA namespace): not the host. Every answer comes from
// the per-frame game state in GameState, which a driver (the start's host part, a test) sets.
using System;
using System.Windows.Forms;
using GTA.StandIn;

namespace GTA
{
    /// <summary>
    /// The game's control indices, for the members the project names.
    /// </summary>
    public enum Control
    {
        SelectNextWeapon = 16,
        SelectPrevWeapon = 17,
        Attack = 24,
        Aim = 25,
        SelectWeapon = 37,
        FrontendLeft = 189,
        FrontendRight = 190,
        FrontendAccept = 201,
        FrontendCancel = 202,
        FrontendLb = 205,
        FrontendRb = 206
    }

    public static class Game
    {
        public static int GameTime { get { return GameState.GameTime; } }
        public static bool IsPaused { get { return GameState.Paused; } }
        public static float TimeScale { get { return GameState.TimeScale; } set { GameState.SetTimeScale(value); } }
        public static Player Player { get; } = new Player();

        // These read the control even while a script has disabled it this frame.
        public static bool IsControlPressed(Control control) { return GameState.IsHeld((int)control); }
        public static bool IsControlJustPressed(Control control) { return GameState.IsJustPressed((int)control); }
        public static bool IsControlJustReleased(Control control) { return GameState.IsJustReleased((int)control); }
        public static bool IsKeyPressed(Keys key) { return GameState.KeysDown.Contains(key); }
    }

    public sealed class Player
    {
        public Ped Character { get { return GameState.PlayerExists ? new Ped() : null; } }
        public bool CanControlCharacter { get { return GameState.PlayerCanControl; } }
    }

    public sealed class Ped
    {
        public bool IsDead { get { return GameState.PlayerDead; } }
        public bool Exists() { return GameState.PlayerExists; }
    }

    public static class Audio
    {
        public static void PlaySoundFrontendAndForget(string soundName, string soundSet)
        {
            GameState.Note(GameState.Sounds, "sound", soundName + " " + soundSet);
        }
    }

    /// <summary>
    /// A script the host loads: its Tick event is raised once each frame that GameState runs.
    /// </summary>
    public abstract class Script
    {
        public event EventHandler Tick;

        protected Script() { GameState.Scripts.Add(this); }

        internal void RaiseTick() { if (Tick != null) Tick(this, EventArgs.Empty); }
    }
}

namespace GTA.UI
{
    public static class Notification
    {
        public static void Show(string message) { GameState.Note(GameState.Notifications, "notification", message); }
    }
}

namespace GTA.Math
{
    // Named by the project's using directives; it holds nothing the project calls.
    internal static class NamespaceMarker { }
}
