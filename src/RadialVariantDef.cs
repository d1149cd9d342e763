/*
 * Immutable variant of a radial entry. Its Id is what the controller remembers as a confirmed
 * choice, Label goes into results, and there is an optional runtime icon.
 */
namespace RadialMenuUI
{
    public sealed class RadialVariantDef
    {
        public string Id    { get; }
        public string Label { get; }
        public RadialRuntimeTexture RuntimeIcon { get; }
        public RadialVariantDef(string id, string label) : this(id, label, null) { }
        public RadialVariantDef(string id, string label, RadialRuntimeTexture runtimeIcon) { Id = id; Label = label; RuntimeIcon = runtimeIcon; }
    }
}
