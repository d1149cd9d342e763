/*
 * Ties the radial menu controller to gameplay. On each call, Process closes the menu if the game
 * is paused, a warning message is showing or the player can't act. Otherwise it either drives the
 * open menu or opens a new one on a fresh press of the open control. While the menu is open, the
 * host disables a fixed set of controls and the weapon wheel and can slow game time. The scale it
 * replaced is saved in _previousTimeScale, and RestoreWorldState puts it back once the controller
 * is closed by confirm, cancel, Close or Dispose.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;

namespace RadialMenuUI.Gameplay
{
    public sealed class RadialMenuGameplayHost : IDisposable
    {
        private const Control DefaultOpenControl = Control.SelectWeapon;
        private const float DefaultSlowMotionScale = 0.2f;

        private readonly RadialMenuController _controller;
        private readonly IRadialMenuInput _input;
        private readonly Control _openControl;
        private readonly float _slowMotionScale;
        private readonly bool _useSlowMotion;
        private readonly Action<string> _logger;

        /// <summary>
        /// True only between an Open that slowed time and the RestoreWorldState that undoes it.
        /// </summary>
        private bool _ownsSlowMotion;
        private float _previousTimeScale = 1f;

        public bool IsOpen { get { return _controller.IsOpen; } }

        public RadialMenuController Controller { get { return _controller; } }

        public RadialMenuGameplayHost(
            RadialMenuController controller,
            IRadialMenuInput input,
            Control openControl = DefaultOpenControl,
            bool useSlowMotion = true,
            float slowMotionScale = DefaultSlowMotionScale,
            Action<string> logger = null)
        {
            _controller = controller ?? throw new ArgumentNullException("controller");
            _input = input ?? throw new ArgumentNullException("input");
            _openControl = openControl;
            _useSlowMotion = useSlowMotion;
            // Clamps the scale to 0.01–1, so 0 becomes 0.01 and 1.5 becomes 1.
            _slowMotionScale = Math.Max(0.01f, Math.Min(1f, slowMotionScale));
            _logger = logger;
        }

        public void Process(Func<bool> canOpen, Func<RadialMenuDef> buildMenu)
        {
            _controller.WarmupOneTexture();

            if (Game.IsPaused || Function.Call<bool>(Hash.IS_WARNING_MESSAGE_ACTIVE))
            {
                if (_controller.IsOpen)
                    Close();
                return;
            }

            Ped player = Game.Player.Character;
            if (player == null || !player.Exists() || player.IsDead || !Game.Player.CanControlCharacter)
            {
                if (_controller.IsOpen)
                    Close();
                return;
            }

            // Reads both the disabled and the normal just-pressed state, so a press still counts
            // when the open control has been disabled. It is only used by the closed branch below.
            bool openPressed = Function.Call<bool>(Hash.IS_DISABLED_CONTROL_JUST_PRESSED, 0, (int)_openControl)
                || Function.Call<bool>(Hash.IS_CONTROL_JUST_PRESSED, 0, (int)_openControl);

            if (_controller.IsOpen)
            {
                // These natives act for the current frame, so the blocks are applied again on
                // every frame the menu stays open.
                ApplyGameplayBlocks();

                // Sets slow motion again if something else changed the time scale while the menu
                // is open; the 0.001 tolerance skips rewriting an equal value.
                if (_useSlowMotion && _ownsSlowMotion && Math.Abs(Game.TimeScale - _slowMotionScale) > 0.001f)
                    Game.TimeScale = _slowMotionScale;

                _input.BeginFrame();
                _controller.Update();

                if (_controller.PressedThisFrame || _input.ConfirmReleased())
                    _controller.ConfirmAndClose(true);

                // Update or the confirm above may have closed the menu, so the time scale is
                // restored on that same frame.
                if (!_controller.IsOpen)
                    RestoreWorldState();
                return;
            }

            // Handles a controller that was closed outside the host while the host still owns slow
            // motion.
            if (_ownsSlowMotion)
                RestoreWorldState();

            // A null canOpen allows opening. A null builder, a null menu or a menu with no entries
            // keeps it closed.
            if (openPressed && (canOpen == null || canOpen()))
            {
                RadialMenuDef menu = buildMenu != null ? buildMenu() : null;
                if (menu != null && menu.Entries.Count > 0)
                    Open(menu);
            }
        }

        public void Open(RadialMenuDef menu)
        {
            if (menu == null)
                return;

            // Saving only when not already owned keeps the scale from before the menu; otherwise a
            // second Open would store the slowed scale as the one to restore.
            if (_useSlowMotion && !_ownsSlowMotion)
            {
                _previousTimeScale = Game.TimeScale;
                Game.TimeScale = _slowMotionScale;
                _ownsSlowMotion = true;
            }

            ApplyGameplayBlocks();
            _controller.Open(menu);

            if (_logger != null)
                _logger(string.Format("[RadialMenuGameplayHost] Opened menu '{0}' (slots={1})", menu.Id, menu.SlotCount));
        }

        public void Close()
        {
            // Cancels rather than confirms, so no selection is made. The scale is restored and the
            // log written even when nothing was open.
            if (_controller.IsOpen)
                _controller.CancelAndClose();

            RestoreWorldState();

            if (_logger != null)
                _logger("[RadialMenuGameplayHost] Closed menu.");
        }

        private void ApplyGameplayBlocks()
        {
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 24, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 25, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 257, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 263, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 264, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 37, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 262, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 261, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 157, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 158, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 159, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 160, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 161, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 162, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 163, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 164, true);
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, 165, true);

            Function.Call(Hash.HUD_FORCE_WEAPON_WHEEL, false);
            Function.Call(Hash.HUD_SUPPRESS_WEAPON_WHEEL_RESULTS_THIS_FRAME);
        }

        private void RestoreWorldState()
        {
            if (_ownsSlowMotion)
            {
                // A saved scale at or below 0.05 is replaced by 1. For example, a saved 0.5 comes
                // back as 0.5 and a saved 0 comes back as 1.
                Game.TimeScale = _previousTimeScale > 0.05f ? _previousTimeScale : 1f;
                _ownsSlowMotion = false;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
