/*
 * Turns game input into what the radial menu reads each frame: a selection angle and magnitude,
 * taken from the stick when it is past its deadzone and otherwise from the cursor, plus answers to
 * the press queries. BeginFrame must run once per frame before the variant queries, because it
 * computes the arrow-key edge flags they read. ResetForOpen seeds the key and cursor baselines
 * when the menu opens, so keys already held and a cursor that has not moved do not count as input.
 * Device changes are logged through RadialMenuDiagnostics.
 */
using System;
using GTA;
using GTA.Native;

namespace RadialMenuUI {
    /// <summary>
    /// Immutable pair naming a texture dictionary and a texture inside it; construction throws
    /// ArgumentException unless both names are non-blank.
    /// </summary>
    public sealed class RadialRuntimeTexture {
        public string DictionaryName { get; }
        public string TextureName { get; }
        public RadialRuntimeTexture(string dictionaryName, string textureName) {
            if (string.IsNullOrWhiteSpace(dictionaryName)) throw new ArgumentException("Texture dictionary is required.", "dictionaryName");
            if (string.IsNullOrWhiteSpace(textureName)) throw new ArgumentException("Texture name is required.", "textureName");
            DictionaryName = dictionaryName;
            TextureName = textureName;
        }
    }

    public static class RadialMenuDiagnostics {
        public static Action<string> Logger { get; set; }
        /// <summary>
        /// Logger may be null, and any exception it throws is swallowed, so a failing logger cannot
        /// interrupt input handling.
        /// </summary>
        internal static void Write(string message) { try { if (Logger != null) Logger(message); } catch { } }
    }

    public sealed class GtaRadialMenuInput : IRadialMenuInput {
        private const float VirtualCanvasWidth = 1280f;
        private const float VirtualCanvasHeight = 720f;
        private float _lastCursorPx = -1f;
        private float _lastCursorPy = -1f;
        private enum InputDevice { None, Mouse, Stick }
        /// <summary>
        /// Which source last drove the selection; a stationary cursor is ignored unless this is
        /// already Mouse.
        /// </summary>
        private InputDevice _device;
        private bool _rightKeyWasDown;
        private bool _leftKeyWasDown;
        private bool _rightKeyJustPressed;
        private bool _leftKeyJustPressed;
        public void BeginFrame() {
            // Game.IsKeyPressed reports a held key, so an arrow key counts as pressed only on the
            // frame it goes down.
            bool rightDown = Game.IsKeyPressed(System.Windows.Forms.Keys.Right);
            bool leftDown = Game.IsKeyPressed(System.Windows.Forms.Keys.Left);
            _rightKeyJustPressed = rightDown && !_rightKeyWasDown;
            _leftKeyJustPressed = leftDown && !_leftKeyWasDown;
            _rightKeyWasDown = rightDown;
            _leftKeyWasDown = leftDown;
        }
        public void ResetForOpen() {
            // Taking the current key state as the previous state means an arrow held while the
            // menu opens does not fire on the first frame.
            _rightKeyWasDown = Game.IsKeyPressed(System.Windows.Forms.Keys.Right);
            _leftKeyWasDown = Game.IsKeyPressed(System.Windows.Forms.Keys.Left);
            _lastCursorPx = Function.Call<float>(Hash.GET_CONTROL_NORMAL, 0, 239) * VirtualCanvasWidth;
            _lastCursorPy = Function.Call<float>(Hash.GET_CONTROL_NORMAL, 0, 240) * VirtualCanvasHeight;
            SwitchDevice(InputDevice.None);
        }
        public bool TryGetDirection(out float angleDegTopBased, out float magnitude) {
            float sx = Function.Call<float>(Hash.GET_CONTROL_NORMAL, 0, 220);
            float sy = Function.Call<float>(Hash.GET_CONTROL_NORMAL, 0, 221);
            float stickMag = (float)Math.Sqrt(sx * sx + sy * sy);
            if (stickMag > RadialMenuConfig.StickDeadzone) {
                SwitchDevice(InputDevice.Stick);
                // Adding 90 moves zero from the right to the top: for sx 0 and sy -1, Atan2 gives
                // -90, which becomes 0; for sx 1 and sy 0 it gives 0, which becomes 90.
                angleDegTopBased = NormalizeAngle((float)(Math.Atan2(sy, sx) * 180.0 / Math.PI) + 90f);
                magnitude = stickMag;
                return true;
            }
            float cursorX = Function.Call<float>(Hash.GET_CONTROL_NORMAL, 0, 239) * VirtualCanvasWidth;
            float cursorY = Function.Call<float>(Hash.GET_CONTROL_NORMAL, 0, 240) * VirtualCanvasHeight;
            bool cursorJustMoved = Math.Abs(cursorX - _lastCursorPx) > 0.5f || Math.Abs(cursorY - _lastCursorPy) > 0.5f;
            _lastCursorPx = cursorX;
            _lastCursorPy = cursorY;
            float deltaX = cursorX - (VirtualCanvasWidth * 0.5f);
            float deltaY = cursorY - (VirtualCanvasHeight * 0.5f);
            float cursorRadiusPx = (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
            bool outsideDeadzone = cursorRadiusPx > RadialMenuConfig.CursorDeadzonePx;
            // Until the mouse is the active device, the cursor counts only on a frame where it
            // moves more than half a pixel on an axis, so a resting off-center cursor neither
            // overrides the stick nor selects right after opening.
            if (_device != InputDevice.Mouse && !cursorJustMoved) {
                angleDegTopBased = 0f;
                magnitude = 0f;
                return false;
            }
            if (outsideDeadzone) {
                SwitchDevice(InputDevice.Mouse);
                angleDegTopBased = NormalizeAngle((float)(Math.Atan2(deltaY, deltaX) * 180.0 / Math.PI) + 90f);
                // Magnitude is the distance from canvas center divided by 100 pixels: a cursor at
                // (740, 360) gives deltaX 100, deltaY 0, magnitude 1.0 and angle 90.
                magnitude = cursorRadiusPx / 100f;
                return true;
            }
            angleDegTopBased = 0f;
            magnitude = 0f;
            return false;
        }
        public bool NextVariantPressed() { return Game.IsControlJustPressed(Control.SelectNextWeapon) || Game.IsControlJustPressed(Control.FrontendRb) || Game.IsControlJustPressed(Control.FrontendRight) || _rightKeyJustPressed; }
        public bool PrevVariantPressed() { return Game.IsControlJustPressed(Control.SelectPrevWeapon) || Game.IsControlJustPressed(Control.FrontendLb) || Game.IsControlJustPressed(Control.FrontendLeft) || _leftKeyJustPressed; }
        public bool OpenSubmenuPressed() { return Function.Call<bool>(Hash.IS_DISABLED_CONTROL_JUST_PRESSED, 0, 24); }
        public bool BackToParentPressed() { return Function.Call<bool>(Hash.IS_DISABLED_CONTROL_JUST_PRESSED, 0, 25); }
        /// <summary>
        /// Confirm by press and cancel work only when HoldToOpen is off; when it is on,
        /// confirmation comes from ConfirmReleased as the SelectWeapon control is let go.
        /// </summary>
        public bool ConfirmPressed() { return !RadialMenuConfig.HoldToOpen && (Game.IsControlJustPressed(Control.FrontendAccept) || Game.IsControlJustPressed(Control.Attack)); }
        public bool ConfirmReleased() { return RadialMenuConfig.HoldToOpen && Game.IsControlJustReleased(Control.SelectWeapon); }
        public bool HoldPressed() { return Game.IsControlPressed(Control.SelectWeapon); }
        public bool CancelPressed() { return Game.IsControlJustPressed(Control.FrontendCancel) && !RadialMenuConfig.HoldToOpen; }
        private void SwitchDevice(InputDevice device) {
            if (_device == device) return;
            RadialMenuDiagnostics.Write(string.Format("[radial] device {0} -> {1}", _device, device));
            _device = device;
        }
        /// <summary>
        /// C# % keeps the sign of the dividend, so a negative result is shifted up: -90 % 360 is
        /// -90, which becomes 270, and 450 becomes 90.
        /// </summary>
        private static float NormalizeAngle(float deg) { float n = deg % 360.0f; if (n < 0) n += 360.0f; return n; }
    }
}
