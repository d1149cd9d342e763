/*
 * Renders the open radial menu each time Draw is called. It draws the wheel background first, then
 * each slot's hover slice and icon, then the center hub with the hovered entry's label, variant
 * label, arrows and pagination dots. Sizes and alphas come from the controller's theme, with
 * RadialMenuConfig as the fallback. An optional open animation scales everything and fades it in.
 * Positions are in screen-fraction units, with vertical offsets scaled by the aspect ratio so the
 * ring stays round.
 */
using System;
using System.Drawing;
using GTA;
using GTA.Native;
using RadialMenuUI.Gameplay;

namespace RadialMenuUI
{
    public sealed class RadialMenuView
    {
        /// <summary>
        /// WheelCanvasW divides the wanted diameter by this, so 0.9278 of the drawn texture width
        /// equals twice SegmentOuterRadiusW.
        /// </summary>
        private const float BgArtOuterF = 0.9278f;
        private const float CenterBgDiscF = 0.9163f;
        /// <summary>
        /// Each drawn texture gets its own level number. Hover slices use 2 + slot, so up to 12
        /// slots stay below the center's 14. Dots use 17 + index for at most 10 dots (17–26), below
        /// the icon base of 31.
        /// </summary>
        private const int LevelWheelBg = 1;
        private const int LevelHoverBase = 2;
        private const int LevelCenterBg = 14;
        private const int LevelArrowLeft = 15;
        private const int LevelArrowRight = 16;
        private const int LevelDotBase = 17;
        private const int LevelIconBase = 31;

        private readonly RadialMenuAssets _assets;

        internal RadialMenuView(RadialMenuAssets assets)
        {
            _assets = assets;
        }

        public void Draw(RadialMenuController controller)
        {
            if (controller == null || controller.Current == null)
                return;

            float animScale = 1f;
            float animFade = 1f;
            // The scale grows by 0.08 over OpenAnimMs while alpha fades in from 0. For example,
            // halfway through the animation t is 0.5, the scale is OpenScaleFrom + 0.04 and the
            // fade is 0.5. With animations off, both stay 1.
            if (RadialMenuConfig.AnimationsEnabled)
            {
                float elapsed = (Game.GameTime - controller.OpenedAtGameTime) / (float)RadialMenuConfig.OpenAnimMs;
                float t = Math.Min(elapsed, 1f);
                animScale = RadialMenuConfig.OpenScaleFrom + 0.08f * t;
                animFade = t;
            }

            float cx = RadialMenuConfig.WheelCenterX;
            float cy = RadialMenuConfig.WheelCenterY;

            // A menu without a theme falls back to GtaWeapons.
            RadialMenuTheme theme = controller.CurrentTheme ?? RadialMenuThemes.GtaWeapons;
            float wheelSize = WheelCanvasW(animScale);
            Color baseTint = theme.WheelTint;
            float baseAlpha = theme.WheelBaseAlpha ?? RadialMenuConfig.WheelBaseAlpha;
            // Final alpha is the tint's alpha times the base alpha times the fade. With a full
            // tint, base 0.8 and fade 0.5, that gives 0.4.
            _assets.Draw(theme.WheelFullFile(controller.Current.SlotCount), LevelWheelBg, cx, cy, wheelSize, wheelSize, 0f,
                baseTint.R / 255f, baseTint.G / 255f, baseTint.B / 255f, (baseTint.A / 255f) * baseAlpha * animFade);

            for (int i = 0; i < controller.Current.SlotCount; i++)
                DrawSlot(controller, i, cx, cy, wheelSize, animScale, animFade);

            DrawCenter(controller, cx, cy, animScale, animFade);

            if (RadialMenuConfig.DebugShowInputInfo)
                DrawDebugInfo(controller);
        }

        /// <summary>
        /// For example, a radius of 0.2 gives 0.4 / 0.9278 ≈ 0.431 of screen width, times
        /// animScale.
        /// </summary>
        private static float WheelCanvasW(float animScale)
        {
            return RadialMenuConfig.SegmentOuterRadiusW * 2f / BgArtOuterF * animScale;
        }

        private void DrawSlot(RadialMenuController c, int slot, float cx, float cy, float wheelSize, float animScale, float globalAlpha)
        {
            RadialEntryDef entry = c.Current.GetEntryAtSlot(slot);
            bool hovered = slot == c.HoveredSlot;
            float slotAngleDeg = GetSlotAngleDeg(c.Current.SlotCount, slot);
            RadialMenuTheme theme = c.CurrentTheme ?? RadialMenuThemes.GtaWeapons;

            // Resolve runtime icon: first from entry, then from per-variant logic
            RadialRuntimeTexture runtimeIcon = entry != null ? entry.ResolveRuntimeIcon() : null;
            if (entry != null && entry.Variants.Count > 0)
            {
                // Clamps the controller's index into range, so -1 becomes 0 and 5 with three
                // variants becomes 2. A variant's runtime icon then replaces the entry's own.
                int variantIdx = Math.Max(0, Math.Min(c.GetVariantIndex(entry), entry.Variants.Count - 1));
                RadialVariantDef v = entry.Variants[variantIdx];
                if (v.RuntimeIcon != null)
                    runtimeIcon = v.RuntimeIcon;
            }

            // The hover slice is drawn at full wheel size at the center. Which slice file is used
            // depends on whether a runtime icon is shown.
            if (hovered)
            {
                Color hc = theme.HoverTint;
                string hoverFile = runtimeIcon != null
                    ? theme.RuntimeIconSlotSliceFile(c.Current.SlotCount, slot)
                    : theme.SlotSliceFile(c.Current.SlotCount, slot);
                _assets.Draw(hoverFile, LevelHoverBase + slot,
                    cx, cy, wheelSize, wheelSize, 0f,
                    hc.R / 255f, hc.G / 255f, hc.B / 255f, (hc.A / 255f) * globalAlpha);
            }

            // Empty slots still get the hover highlight but no icon.
            if (entry == null)
                return;

            Color iconTint = !entry.Enabled ? theme.IconDisabledTint
                : (hovered ? theme.IconHoverTint : theme.IconNormalTint);

            // Angles run clockwise from the top. At 0° the icon sits straight above the center,
            // and at 90° it sits iconR to the right. The vertical part is scaled by AspectRatio.
            float iconAngleRad = slotAngleDeg * (float)(Math.PI / 180.0);
            float iconR = (theme.IconRadiusW ?? RadialMenuConfig.IconRadiusW) * animScale;
            float ix = cx + (float)Math.Sin(iconAngleRad) * iconR;
            float iy = cy - (float)Math.Cos(iconAngleRad) * iconR * RadialMenuConfig.AspectRatio;
            float iconSize = (theme.IconWidthW ?? RadialMenuConfig.IconWidthW) * animScale;
            iconSize *= entry.IconScale;

            // Runtime icons are drawn untinted, with full alpha when enabled or the disabled
            // tint's alpha otherwise. The method returns here so no static icon is drawn over
            // them.
            if (runtimeIcon != null)
            {
                _assets.Draw(runtimeIcon, ix, iy, iconSize, iconSize, 0f,
                    1f, 1f, 1f, (entry.Enabled ? 1f : theme.IconDisabledTint.A / 255f) * globalAlpha, true);
                return;
            }

            // The theme's icon key mapping wins over the entry's IconFile. If both are empty, the
            // slot shows no icon.
            string runtimePath;
            if (!theme.TryResolveIcon(entry.IconKey, out runtimePath))
                runtimePath = entry.IconFile;
            if (string.IsNullOrEmpty(runtimePath))
                return;

            float iconW;
            float iconH;
            // Width and height come from the assets, using iconSize as the target size.
            _assets.TryGetDrawSize(runtimePath, iconSize, out iconW, out iconH);
            _assets.Draw(runtimePath, LevelIconBase + slot, ix, iy, iconW, iconH, 0f,
                iconTint.R / 255f, iconTint.G / 255f, iconTint.B / 255f, (iconTint.A / 255f) * globalAlpha);
        }

        private void DrawCenter(RadialMenuController c, float cx, float cy, float animScale, float globalAlpha)
        {
            RadialMenuTheme theme = c.CurrentTheme ?? RadialMenuThemes.GtaWeapons;

            // The center disc uses the same idea as the wheel: a hub radius of 0.05 gives 0.1 /
            // 0.9163 ≈ 0.109 before animScale.
            float centerDiscSize = RadialMenuConfig.HubRadiusW * 2f / CenterBgDiscF * animScale;
            float centerBgAlpha = theme.HubBackgroundAlpha ?? RadialMenuConfig.HubBgAlpha;
            Color bgTint = theme.HubBackgroundTint;
            _assets.Draw(theme.CenterBackgroundPath, LevelCenterBg, cx, cy, centerDiscSize, centerDiscSize, 0f,
                bgTint.R / 255f, bgTint.G / 255f, bgTint.B / 255f, (bgTint.A / 255f) * centerBgAlpha * globalAlpha);

            RadialRuntimeTexture runtimeIcon = c.Current.CenterRuntimeIcon;
            float textCenterX = cx;

            // If the theme sets all three overlay values, the icon goes at that fixed position,
            // and only its size follows the animation. Otherwise it sits inside the disc at 0.6 of
            // its size by default, and the text may shift by CenterTextOffsetRatio.
            if (runtimeIcon != null)
            {
                bool hasOverlayPos = theme.RuntimeIconOverlayX.HasValue
                    && theme.RuntimeIconOverlayY.HasValue
                    && theme.RuntimeIconOverlayWidthW.HasValue;

                if (hasOverlayPos)
                {
                    float iconSize = theme.RuntimeIconOverlayWidthW.Value * animScale;
                    _assets.Draw(runtimeIcon,
                        theme.RuntimeIconOverlayX.Value,
                        theme.RuntimeIconOverlayY.Value,
                        iconSize, iconSize, 0f, 1f, 1f, 1f, globalAlpha, false);
                }
                else
                {
                    float iconSize = centerDiscSize * (theme.CenterRuntimeIconScale ?? 0.6f);
                    float iconX = cx + centerDiscSize * (theme.CenterRuntimeIconOffsetRatio ?? 0f);
                    textCenterX = cx + centerDiscSize * (theme.CenterTextOffsetRatio ?? 0f);
                    _assets.Draw(runtimeIcon, iconX, cy, iconSize, iconSize, 0f, 1f, 1f, 1f, globalAlpha, false);
                }
            }

            RadialEntryDef hovered = c.Current.GetEntryAtSlot(c.HoveredSlot);
            // With nothing hovered, a dash is shown in the disabled text tint.
            if (hovered == null)
            {
                DrawCenteredText("—", textCenterX, cy + RadialMenuConfig.CenterTitleDyW,
                    theme.CenterLabelScale ?? RadialMenuConfig.CenterLabelScale, theme.CenterDisabledTextTint, globalAlpha);
                return;
            }

            bool hoverDisabled = !hovered.Enabled;
            int vc = hovered.Variants.Count;
            // The index is only clamped from below here; the upper clamp happens where the variant
            // label is read.
            int vi = vc > 0 ? Math.Max(c.GetVariantIndex(hovered), 0) : 0;
            Color labelCol = hoverDisabled ? theme.CenterDisabledTextTint : theme.CenterTextTint;

            DrawCenteredText(hovered.Label ?? hovered.Id, textCenterX,
                cy + RadialMenuConfig.CenterTitleDyW,
                theme.CenterLabelScale ?? RadialMenuConfig.CenterLabelScale, labelCol, globalAlpha);

            if (vc == 0) return;

            string varLabel = hovered.Variants[Math.Min(vi, vc - 1)].Label;
            float yV = cy + RadialMenuConfig.CenterVariantDyW;

            // Arrows appear only when there are at least two variants to cycle through.
            if (vc >= 2)
            {
                float arrowSize = RadialMenuConfig.HubRadiusW * 0.8f * animScale;
                float arrowOff = RadialMenuConfig.HubRadiusW * 0.22f * animScale;
                _assets.Draw(theme.ArrowLeftPath, LevelArrowLeft, textCenterX - arrowSize, yV, arrowOff, arrowOff, 0f, 1f, 1f, 1f, globalAlpha);
                _assets.Draw(theme.ArrowRightPath, LevelArrowRight, textCenterX + arrowSize, yV, arrowOff, arrowOff, 0f, 1f, 1f, 1f, globalAlpha);
            }

            DrawCenteredText(varLabel, textCenterX, yV,
                theme.CenterVariantScale ?? RadialMenuConfig.CenterVariantScale, labelCol, globalAlpha);

            if (vc < 2) return;

            // At most 10 dots are drawn, centered on the text. For example, 3 dots with step s sit
            // at -s, 0 and +s from textCenterX.
            float dotR = RadialMenuConfig.HubRadiusW * 0.13f * animScale;
            float dotStep = dotR * 1.7f;
            int maxDots = Math.Min(vc, 10);
            float startX = textCenterX - (maxDots - 1) * dotStep * 0.5f;
            int lineCount = 1;
            // Each newline in the variant label moves the dots down 0.024, so a two-line label
            // lowers them once.
            for (int li = 0; li < varLabel.Length; li++)
            {
                if (varLabel[li] == '\n')
                    lineCount++;
            }

            float dotY = cy + RadialMenuConfig.CenterPaginationDyW + (lineCount - 1) * 0.024f;
            for (int d = 0; d < vc && d < 10; d++)
            {
                // Only the dot whose index equals the variant index is drawn active. With an index
                // of 10 or more, no dot is active.
                string dotPath = d == vi ? theme.DotActivePath : theme.DotInactivePath;
                _assets.Draw(dotPath, LevelDotBase + d,
                    startX + d * dotStep, dotY,
                    dotR, dotR, 0f, 1f, 1f, 1f, globalAlpha);
            }
        }

        /// <summary>
        /// Shows the last input angle and magnitude, the hovered slot out of the total, and the
        /// entry id and variant index, in small text near the bottom left.
        /// </summary>
        private void DrawDebugInfo(RadialMenuController c)
        {
            RadialEntryDef hovered = c.Current.GetEntryAtSlot(c.HoveredSlot);
            string variantPart = hovered != null && hovered.Variants.Count > 0
                ? string.Format(" variant={0}", c.GetVariantIndex(hovered))
                : string.Empty;

            DrawLeftText(
                string.Format("angle={0:F0} mag={1:F2} ", c.LastInputAngleDeg, c.LastInputMagnitude) +
                string.Format("slot={0}/{1} action={2}{3}", c.HoveredSlot, c.Current.SlotCount,
                    hovered != null ? hovered.Id : "-", variantPart),
                0.012f, 0.94f, 0.30f);
        }

        /// <summary>
        /// The SET_TEXT_* calls configure the next text command, so they must come before
        /// END_TEXT_COMMAND_DISPLAY_TEXT. The alpha multiplies the color's own alpha, so 0.5 on
        /// alpha 200 gives 100.
        /// </summary>
        private static void DrawCenteredText(string text, float x, float y, float scale, Color color, float alpha)
        {
            Function.Call(Hash.SET_TEXT_FONT, 0);
            Function.Call(Hash.SET_TEXT_SCALE, 0f, scale);
            Function.Call(Hash.SET_TEXT_COLOUR, color.R, color.G, color.B, (int)(alpha * color.A));
            Function.Call(Hash.SET_TEXT_OUTLINE, true);
            Function.Call(Hash.SET_TEXT_CENTRE, true);
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, x, y);
        }

        private static void DrawLeftText(string text, float x, float y, float scale)
        {
            Function.Call(Hash.SET_TEXT_FONT, 0);
            Function.Call(Hash.SET_TEXT_SCALE, 0f, scale);
            Function.Call(Hash.SET_TEXT_COLOUR, 200, 200, 200, 220);
            Function.Call(Hash.SET_TEXT_OUTLINE, true);
            Function.Call(Hash.SET_TEXT_CENTRE, false);
            Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
            Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
            Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, x, y);
        }

        /// <summary>
        /// With 8 slots, slot 2 and no rotation offset, the angle is 2 × 45 = 90°.
        /// </summary>
        private static float GetSlotAngleDeg(int slotCount, int slot)
        {
            return slot * (360f / slotCount) + RadialMenuConfig.RingRotationOffsetDeg;
        }

        private static float NormalizeRotation(float rot)
        {
            float r = rot % 1f;
            return r < 0f ? r + 1f : r;
        }
    }
}
