namespace RadialMenuUI
{
    /// <summary>
    /// Global tuning, read live each frame. Widths ending in W are fractions of screen width;
    /// heights are scaled by AspectRatio.
    /// </summary>
    public static class RadialMenuConfig
    {
        public const int OpenAnimMs = 120;
        public const float OpenScaleFrom = 0.92f;
        public static bool DebugOverlayActive = false;
        public static bool DebugShowInputInfo = false;

        // Tuning mannette — hold : inputs actifs tant que la touche menu est enfoncée.
        public static bool HoldToOpen = true;
        /// <summary>
        /// Stick magnitude below this value counts as no direction.
        /// </summary>
        public static float StickDeadzone = 0.25f;
        /// <summary>
        /// Mouse distance from centre, in pixels, below which there is no direction.
        /// </summary>
        public static float CursorDeadzonePx = 50f;

        /// <summary>
        /// Used to turn widths into heights so circles stay round; it needs changing for screens
        /// that are not 16:9.
        /// </summary>
        public static float AspectRatio = 16f / 9f;

        public static float WheelCenterX = 0.5f;
        public static float WheelCenterY = 0.40f;

        public static float SegmentOuterRadiusW = 0.146f;
        public static float SegmentInnerRadiusW = 0.0663f;
        public static float IconRadiusW = 0.106f;
        public static float HubRadiusW = 0.058f;
        public static float WheelBaseAlpha = 0.65f;
        /// <summary>
        /// Rotates the slot mapping by this many degrees; SlotFromAngle subtracts it before picking
        /// a slot.
        /// </summary>
        public static float RingRotationOffsetDeg = 0f;
        public static float IconWidthW = 0.044f;

        // Geometry tuning.
        public static float CenterTitleDyW = -0.035f;
        public static float CenterVariantDyW = 0.005f;
        public static float CenterPaginationDyW = 0.045f;

        public static System.Drawing.Color TintIconNormal   = System.Drawing.Color.FromArgb(255, 170, 170, 170);
        public static System.Drawing.Color TintIconHover    = System.Drawing.Color.FromArgb(255, 240, 240, 240);
        public static System.Drawing.Color TintIconDisabled = System.Drawing.Color.FromArgb(255,  90,  90,  90);

        // Typo centre.
        public static float CenterLabelScale = 0.46f;
        public static float CenterVariantScale = 0.37f;

        // Hub fill drawn behind the wheel.
        public static float HubBgAlpha = 0.22f;

        // --- Animations ---

        public static bool AnimationsEnabled = true;

        // GTA Radial Overhaul: no camera control / no shooting / no weapon wheel while the radial is open.
        public static bool BlockCamera       = true;
        public static bool BlockFire         = true;
        public static bool BlockWeaponWheel  = true;

        // GTA Radial Overhaul: slow motion while a radial is open.
        // Set SlowMotion = false to disable. SlowMotionScale is a multiplier (0.25 = world at quarter speed).
        public static bool  SlowMotion      = true;
        public static float SlowMotionScale = 0.25f;
    }
}
