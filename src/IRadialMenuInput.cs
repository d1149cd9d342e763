/*
 * Input the radial menu reads. The gameplay host calls BeginFrame before each controller update
 * and uses ConfirmReleased to confirm the hovered selection.
 */
using GTA;
using GTA.Math;
using GTA.Native;

namespace RadialMenuUI
{
    public interface IRadialMenuInput
    {
        void BeginFrame();
        void ResetForOpen();

        bool TryGetDirection(out float angleDegTopBased, out float magnitude);

        bool NextVariantPressed();
        bool PrevVariantPressed();
        bool OpenSubmenuPressed();
        bool BackToParentPressed();
        bool ConfirmPressed();
        bool HoldPressed();
        bool ConfirmReleased();
        bool CancelPressed();
   }
}
