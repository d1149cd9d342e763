/*
 * Loads and caches the radial menu's textures and image dimensions. The asset folder comes from
 * the current theme. Load picks the folder that ResolvePath uses to turn every file name into a
 * full path. QueueWarmup fills a queue of unique paths, and WarmupOneTexture drains it one texture
 * creation per call; Draw uses the same texture cache and creates textures on demand. Sizes come
 * from the width and height fields of the PNG header. They are scaled against the largest PNG in
 * the same folder, so every icon of a set shares one cell size.
 */
namespace RadialMenuUI
{
    internal sealed class RadialMenuAssets
    {
        public bool Loaded { get; private set; }
        private const int InstanceTimeMs = 150;

        /// <summary>
        /// Called on every drawn frame. The folder is always updated, so ResolvePath follows a
        /// theme switch. The file check and its log line run only once per theme id and folder
        /// pair. Loaded therefore reflects the last newly seen pair, not the current theme.
        /// </summary>
        public void Load(RadialMenuTheme theme)
        {
            if (theme == null) return;
            string directory = GetAssetDirectory(theme);
            _assetDirectory = directory;
            // Including the folder in the key means a theme that moves to another folder is
            // checked again.
            string validationKey = theme.Id + "|" + directory;
            if (_validatedThemes.Contains(validationKey)) return;
            _validatedThemes.Add(validationKey);
            string path = System.IO.Path.Combine(directory, theme.ReferencePath);
            Loaded = System.IO.File.Exists(path);
            RadialMenuDiagnostics.Write(Loaded ? "[radial] theme prêt id=" + theme.Id + " (" + path + ")" :
                                                  "[radial] theme introuvable id=" + theme.Id + " reference=" + path);
        }

        public string ResolvePath(string fileName)
        {
            // Before any Load, names resolve against CurrentDirectory\scripts.
            string directory = _assetDirectory ?? System.IO.Path.Combine(System.Environment.CurrentDirectory, "scripts");
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(directory, fileName));
        }

        // ----- Warm-up : crée toutes les textures au chargement du plugin -----
        public void QueueWarmup(RadialMenuTheme theme)
        {
            // Load runs first so that every name below resolves against this theme's folder. The
            // 8-slot wheel and its slices are queued ahead of the other sizes, so they are created
            // first; later repeats are dropped by _warmupPaths. That set is never cleared, so a
            // path queued by an earlier call is not queued again. Runtime icon slices are queued
            // only if the file exists. Regular entries are queued even when missing, and
            // EnsureTexture then records them as failed.
            if (theme == null) return;
            Load(theme);
            _warmupStartedAt = GTA.Game.GameTime;
            _warmupQueued = true;
            _warmupCompletionLogged = false;
            EnqueueWarmup(theme.WheelFullFile(8));
            EnqueueWarmup(theme.CenterBackgroundPath);
            EnqueueWarmup(theme.ArrowLeftPath);
            EnqueueWarmup(theme.ArrowRightPath);
            EnqueueWarmup(theme.DotActivePath);
            EnqueueWarmup(theme.DotInactivePath);
            foreach (string icon in theme.PriorityIconFilesForWarmup()) EnqueueWarmup(icon);
            for (int slot = 0; slot < 8; slot++)
            {
                EnqueueWarmup(theme.SlotSliceFile(8, slot));
                EnqueueWarmupIfPresent(theme.RuntimeIconSlotSliceFile(8, slot));
            }
            foreach (string file in theme.RegisteredIconFilesInWarmupOrder()) EnqueueWarmup(file);
            // Each size queues one full wheel plus one slice per slot, 40 slices in all.
            foreach (int wheelSlots in new[] { 4, 6, 8, 10, 12 })
            {
                EnqueueWarmup(theme.WheelFullFile(wheelSlots));
                for (int slot = 0; slot < wheelSlots; slot++)
                {
                    EnqueueWarmup(theme.SlotSliceFile(wheelSlots, slot));
                    EnqueueWarmupIfPresent(theme.RuntimeIconSlotSliceFile(wheelSlots, slot));
                }
            }
            RadialMenuDiagnostics.Write("[radial] warmup queued theme=" + theme.Id + " textures=" + _warmupQueue.Count);
        }

        /// <summary>
        /// Entries already created or failed are skipped without ending the call. The loop stops
        /// after the first entry it actually processes, so each call creates at most one texture.
        /// This spreads creation over several script frames.
        /// </summary>
        public void WarmupOneTexture()
        {
            while (_warmupQueue.Count > 0)
            {
                string path = _warmupQueue.Dequeue();
                if (_textures.ContainsKey(path) || _failed.Contains(path)) continue;
                // For icons, the size caches are filled here so the first draw does not scan the
                // folder.
                if (IsIconPath(path))
                {
                    GetPixelSize(path);
                    GetSetCell(path);   // scan des frères avant le 1er draw
                }
                // The false argument only suppresses the per-texture success log.
                if (EnsureTexture(path, false) && _textures.TryGetValue(path, out int id))
                {
                    PrimeTextureOffScreen(id);
                    _warmupCreated++;
                }
                break;
            }
            // Also reached when the queue was already empty. LogWarmupCompletion's flags keep the
            // message to once per QueueWarmup.
            if (_warmupQueue.Count == 0) LogWarmupCompletion();
        }

        private void EnqueueWarmup(string fileName)
        {
            string path = ResolvePath(fileName);
            // HashSet.Add returns false for a path seen before, case-insensitively, so each path
            // is queued at most once.
            if (_warmupPaths.Add(path)) _warmupQueue.Enqueue(path);
        }

        private void EnqueueWarmupIfPresent(string fileName)
        {
            string path = ResolvePath(fileName);
            if (System.IO.File.Exists(path) && _warmupPaths.Add(path)) _warmupQueue.Enqueue(path);
        }

        /// <summary>
        /// The match is on a backslash-delimited icons folder anywhere in the path, ignoring case.
        /// </summary>
        private static bool IsIconPath(string path) => !string.IsNullOrEmpty(path) && path.IndexOf("\\icons\\", System.StringComparison.OrdinalIgnoreCase) >= 0;

        private static void PrimeTextureOffScreen(int textureId)
        {
            // Uses Draw's argument order, but passes a 0.001 size and a position of -2,-2 with
            // full white. The texture goes through one draw call during warm-up.
            ScriptHookVNative.DrawTexture(textureId, 0, 0, InstanceTimeMs, 0.001f, 0.001f,
                0.5f, 0.5f, -2f, -2f, 0f, RadialMenuConfig.AspectRatio, 1f, 1f, 1f, 1f);
        }

        private void LogWarmupCompletion()
        {
            if (_warmupCompletionLogged || !_warmupQueued) return;
            _warmupCompletionLogged = true;
            // Clamped at zero in case game time went backwards since QueueWarmup.
            int elapsed = System.Math.Max(0, GTA.Game.GameTime - _warmupStartedAt);
            RadialMenuDiagnostics.Write("[radial] warmup complete created=" + _warmupCreated +
                                        " failed=" + _failed.Count + " elapsedGameMs=" + elapsed);
        }

        // ----- Gabarit logique -----
        // Facteurs basés sur les dimensions réelles des PNG (lues dans l'en-tête IHDR).
        public bool TryGetDrawSize(string fileName, float box, out float width, out float height)
        {
            // Width and height start at box so that every false return still leaves a square box.
            // The result is the image's pixels times box divided by the larger side of the
            // folder's cell. Example: box 0.05, cell 128x128, image 64x32 gives 0.025 by 0.0125.
            // Smaller icons keep their relative size instead of being stretched to the box.
            width = box;
            height = box;
            if (string.IsNullOrEmpty(fileName)) return false;
            string path = ResolvePath(fileName);
            int[] pixels = GetPixelSize(path);
            if (pixels == null) return false;
            int[] set = GetSetCell(path);
            float referencePx = System.Math.Max(set[0], set[1]);
            if (referencePx <= 0f) return false;

            float factor = box / referencePx;
            width = pixels[0] * factor;
            height = pixels[1] * factor;
            return true;
        }

        private int[] GetPixelSize(string path)
        {
            // Only successful reads are cached; a failed read is retried on the next call.
            if (_pixelSizes.TryGetValue(path, out int[] cached)) return cached;
            int[] size = TryReadPngSize(path, out int pw, out int ph) ? new[] { pw, ph } : null;
            if (size != null) _pixelSizes[path] = size;
            return size;
        }

        // Gabarit du set = plus grande image PNG du dossier (cells uniformes + alignement global).
        private int[] GetSetCell(string path)
        {
            // Cached per folder, so the directory scan happens once per folder, including when the
            // fallback is used. The cell takes the largest width and the largest height
            // independently, and these may come from different files. If nothing could be read,
            // the cell falls back to the file's own size, then to 1x1.
            string dir = System.IO.Path.GetDirectoryName(path) ?? string.Empty;
            if (_setCells.TryGetValue(dir, out int[] cached)) return cached;

            int[] cell = null;
            try
            {
                foreach (string file in System.IO.Directory.GetFiles(dir, "*.png"))
                {
                    if (!TryReadPngSize(file, out int w, out int h)) continue;
                    if (cell == null) cell = new[] { w, h };
                    else
                    {
                        if (w > cell[0]) cell[0] = w;
                        if (h > cell[1]) cell[1] = h;
                    }
                }
            }
            catch (System.Exception ex)
            {
                RadialMenuDiagnostics.Write("[radial] gabarit illisible " + dir + " (" + ex.GetType().Name + ")");
            }

            // With a 1x1 cell, TryGetDrawSize multiplies pixel sizes directly by box.
            if (cell == null) cell = GetPixelSize(path) ?? new[] { 1, 1 };
            _setCells[dir] = cell;
            RadialMenuDiagnostics.Write("[radial] gabarit " + dir + " = " + cell[0] + "x" + cell[1]);
            return cell;
        }

        public void Draw(string fileName, int level,
                         float posX, float posY, float sizeW, float sizeH,
                         float rotationNormalized, float r, float g, float b, float alpha)
        {
            string path = ResolvePath(fileName);
            // EnsureTexture records failures, so a missing file is logged and checked on disk only
            // once, not on every frame.
            EnsureTexture(path);
            if (!_textures.TryGetValue(path, out int id) || id < 0) return;

            ScriptHookVNative.DrawTexture(id, level, level, InstanceTimeMs,
                sizeW, sizeH, 0.5f, 0.5f, posX, posY, rotationNormalized,
                RadialMenuConfig.AspectRatio, r, g, b, alpha);
        }

        /// <summary>
        /// Draws a texture from a game texture dictionary through natives rather than from a file.
        /// Draw order 7 is set for these calls and set back to 0 at the end. Heights are multiplied
        /// by AspectRatio, so sizeH is given in width units: 0.044 becomes about 0.078 at 16:9.
        /// </summary>
        public void Draw(RadialRuntimeTexture texture, float posX, float posY, float sizeW, float sizeH,
                         float rotationDegrees, float r, float g, float b, float alpha,
                         bool drawBackdrop = true)
        {
            if (texture == null) return;
            GTA.Native.Function.Call(GTA.Native.Hash.SET_SCRIPT_GFX_DRAW_ORDER, 7);
            if (drawBackdrop)
            {
                // The optional backdrop is a black rectangle at 92% of the sprite size, alpha 220
                // of 255.
                GTA.Native.Function.Call(GTA.Native.Hash.DRAW_RECT, posX, posY,
                    sizeW * 0.92f, sizeH * RadialMenuConfig.AspectRatio * 0.92f, 0, 0, 0, 220);
            }
            GTA.Native.Function.Call(GTA.Native.Hash.DRAW_SPRITE_TRANSFORM,
                texture.DictionaryName, texture.TextureName,
                posX, posY, sizeW, sizeH * RadialMenuConfig.AspectRatio, rotationDegrees,
                ColorChannel(r), ColorChannel(g), ColorChannel(b), ColorChannel(alpha));
            // A second identical pass at 45% of the alpha is drawn over the first unless alpha is
            // almost zero.
            if (alpha > 0.01f)
            {
                float bloomAlpha = System.Math.Min(1f, alpha * 0.45f);
                GTA.Native.Function.Call(GTA.Native.Hash.DRAW_SPRITE_TRANSFORM,
                    texture.DictionaryName, texture.TextureName,
                    posX, posY, sizeW, sizeH * RadialMenuConfig.AspectRatio, rotationDegrees,
                    ColorChannel(r), ColorChannel(g), ColorChannel(b), ColorChannel(bloomAlpha));
            }
            GTA.Native.Function.Call(GTA.Native.Hash.SET_SCRIPT_GFX_DRAW_ORDER, 0);
        }

        private static int ColorChannel(float value)
        {
            // Clamps to 0..1, then truncates: 0.5 gives 127, and 1.2 gives 255.
            return (int)(System.Math.Max(0f, System.Math.Min(1f, value)) * 255f);
        }

        private bool EnsureTexture(string path, bool logSuccess = true)
        {
            // A path either has an id or is in _failed, never both. Once it is in either, no
            // further disk or create call is made for it.
            if (_textures.ContainsKey(path) || _failed.Contains(path)) return _textures.ContainsKey(path);
            if (!System.IO.File.Exists(path))
            {
                RadialMenuDiagnostics.Write("[radial] texture introuvable: " + path);
                _failed.Add(path);
                return false;
            }

            // A negative id from CreateTexture counts as failure and is not retried.
            int id = ScriptHookVNative.CreateTexture(path);
            if (logSuccess) RadialMenuDiagnostics.Write("[radial] texture " + path + " -> id=" + id);
            if (id >= 0)
            {
                _textures[path] = id;
                return true;
            }
            _failed.Add(path);
            return false;
        }

        // ----- PNG : taille lue dans l'en-tête IHDR (sans charger l'image) -----
        private static bool TryReadPngSize(string path, out int pixelWidth, out int pixelHeight)
        {
            // Only the first 24 bytes are read. In a PNG these are the 8-byte signature plus the
            // IHDR length and type. They are followed by width and height as big-endian 32-bit
            // integers at offsets 16 and 20.
            pixelWidth = 0;
            pixelHeight = 0;
            try
            {
                byte[] header = new byte[24];
                using (System.IO.FileStream stream = System.IO.File.OpenRead(path))
                {
                    int offset = 0;
                    // Read may return fewer bytes than asked, so reading continues until 24 bytes
                    // arrive. A file shorter than 24 bytes returns false.
                    while (offset < header.Length)
                    {
                        int read = stream.Read(header, offset, header.Length - offset);
                        if (read <= 0) return false;
                        offset += read;
                    }
                }

                int w = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
                int h = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
                // A set top bit makes the int negative, so such values are rejected along with
                // zero.
                if (w <= 0 || h <= 0) return false;
                pixelWidth = w;
                pixelHeight = h;
                return true;
            }
            catch (System.Exception ex)
            {
                RadialMenuDiagnostics.Write("[radial] lecture dimensions échouée " + path + " (" + ex.GetType().Name + ")");
                return false;
            }
        }

        // Priorité : BaseDirectory du thème → sinon dossier de la DLL → sinon scripts\
        private static string GetAssetDirectory(RadialMenuTheme theme)
        {
            // A relative BaseDirectory is combined with CurrentDirectory\scripts. The DLL folder
            // is chosen only if the theme's reference file exists there; otherwise scripts\ is
            // used.
            string scriptsDir = System.IO.Path.Combine(System.Environment.CurrentDirectory, "scripts");
            if (!string.IsNullOrWhiteSpace(theme.BaseDirectory))
            {
                string configured = theme.BaseDirectory;
                return System.IO.Path.GetFullPath(System.IO.Path.IsPathRooted(configured)
                    ? configured
                    : System.IO.Path.Combine(scriptsDir, configured));
            }
            try
            {
                string dllDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                if (!string.IsNullOrEmpty(dllDir) &&
                    System.IO.File.Exists(System.IO.Path.Combine(dllDir, theme.ReferencePath)))
                    return dllDir;
            }
            catch (System.Exception ex)
            {
                RadialMenuDiagnostics.Write("[radial] localisation DLL échouée (" + ex.GetType().Name + "), fallback scripts\\");
            }
            return scriptsDir;
        }
        /// <summary>
        /// Texture ids by full path. Like the caches below, keys ignore case, matching Windows
        /// paths.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, int> _textures = new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
        private readonly System.Collections.Generic.Dictionary<string, int[]> _pixelSizes = new System.Collections.Generic.Dictionary<string, int[]>(System.StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set cell sizes keyed by folder, not by file.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, int[]> _setCells = new System.Collections.Generic.Dictionary<string, int[]>(System.StringComparer.OrdinalIgnoreCase);
        private readonly System.Collections.Generic.HashSet<string> _failed = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        private readonly System.Collections.Generic.HashSet<string> _validatedThemes = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Paths waiting for warm-up; _warmupPaths keeps every path ever queued, for
        /// de-duplication.
        /// </summary>
        private readonly System.Collections.Generic.Queue<string> _warmupQueue = new System.Collections.Generic.Queue<string>();
        private readonly System.Collections.Generic.HashSet<string> _warmupPaths = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        private string _assetDirectory;
        private int _warmupStartedAt;
        private int _warmupCreated;
        private bool _warmupQueued;
        private bool _warmupCompletionLogged;
    }
}
