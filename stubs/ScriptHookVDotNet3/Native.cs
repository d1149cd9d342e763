// Stand-in for the game's native call API (GTA.Native): not the host. Each native the project calls
// reads or changes the per-frame game state in GameState.
using System;
using GTA.StandIn;

namespace GTA.Native
{
    /// <summary>
    /// These members carry plain sequential values here, not the native hashes the library's enum
    /// holds.
    /// </summary>
    public enum Hash
    {
        GET_CONTROL_NORMAL,
        IS_CONTROL_JUST_PRESSED,
        IS_DISABLED_CONTROL_JUST_PRESSED,
        DISABLE_CONTROL_ACTION,
        IS_WARNING_MESSAGE_ACTIVE,
        HUD_FORCE_WEAPON_WHEEL,
        HUD_SUPPRESS_WEAPON_WHEEL_RESULTS_THIS_FRAME,
        SET_SCRIPT_GFX_DRAW_ORDER,
        DRAW_RECT,
        DRAW_SPRITE_TRANSFORM,
        SET_TEXT_FONT,
        SET_TEXT_SCALE,
        SET_TEXT_COLOUR,
        SET_TEXT_OUTLINE,
        SET_TEXT_CENTRE,
        BEGIN_TEXT_COMMAND_DISPLAY_TEXT,
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        END_TEXT_COMMAND_DISPLAY_TEXT
    }

    public static class Function
    {
        public static void Call(Hash hash, params object[] arguments) { Invoke(hash, arguments); }

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            return (T)Convert.ChangeType(Invoke(hash, arguments), typeof(T));
        }

        private static object Invoke(Hash hash, object[] a)
        {
            Frame frame = GameState.Current;
            switch (hash)
            {
                case Hash.GET_CONTROL_NORMAL: return GameState.Normal(I(a, 1));
                // The plain query answers false for a control disabled this frame; the disabled
                // query answers either way.
                case Hash.IS_CONTROL_JUST_PRESSED: return !frame.Disabled.Contains(I(a, 1)) && GameState.IsJustPressed(I(a, 1));
                case Hash.IS_DISABLED_CONTROL_JUST_PRESSED: return GameState.IsJustPressed(I(a, 1));
                case Hash.DISABLE_CONTROL_ACTION: frame.Disabled.Add(I(a, 1)); return null;
                case Hash.IS_WARNING_MESSAGE_ACTIVE: return GameState.WarningActive;
                case Hash.HUD_FORCE_WEAPON_WHEEL:
                case Hash.HUD_SUPPRESS_WEAPON_WHEEL_RESULTS_THIS_FRAME:
                    frame.WeaponWheelCalls.Add(hash + (a.Length > 0 ? " " + a[0] : string.Empty)); return null;
                case Hash.SET_SCRIPT_GFX_DRAW_ORDER: frame.DrawOrder = I(a, 0); return null;
                case Hash.DRAW_RECT:
                    frame.Add(new DrawCall("rect", null, F(a, 0), F(a, 1), F(a, 2), F(a, 3), 0f, I(a, 4), I(a, 5), I(a, 6), I(a, 7)));
                    return null;
                case Hash.DRAW_SPRITE_TRANSFORM:
                    frame.Add(new DrawCall("sprite", a[0] + "/" + a[1], F(a, 2), F(a, 3), F(a, 4), F(a, 5), F(a, 6), I(a, 7), I(a, 8), I(a, 9), I(a, 10)));
                    return null;
                case Hash.SET_TEXT_SCALE: frame.Text.Scale = F(a, 1); return null;
                case Hash.SET_TEXT_COLOUR: frame.Text.R = I(a, 0); frame.Text.G = I(a, 1); frame.Text.B = I(a, 2); frame.Text.A = I(a, 3); return null;
                case Hash.SET_TEXT_CENTRE: frame.Text.Centred = (bool)a[0]; return null;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME: frame.Text.Name = (string)a[0]; return null;
                case Hash.END_TEXT_COMMAND_DISPLAY_TEXT:
                    // Text settings apply to this one string only.
                    frame.Text.X = F(a, 0); frame.Text.Y = F(a, 1);
                    frame.Add(frame.Text);
                    frame.Text = new DrawCall("text");
                    return null;
                // Natives not handled here, such as SET_TEXT_FONT, SET_TEXT_OUTLINE and
                // BEGIN_TEXT_COMMAND_DISPLAY_TEXT, do nothing and give null in this stub, unlike
                // the game, which runs them.
                default: return null;
            }
        }

        private static int I(object[] a, int i) { return Convert.ToInt32(a[i]); }
        private static float F(object[] a, int i) { return Convert.ToSingle(a[i]); }
    }
}
