using Android.Support.V7.Widget;

namespace GardaRen.Droid.Assets
{
    // Encaixa a lista num item só quando AplicarSnap está ligado
    public class WrapLinearSnapHelper : LinearSnapHelper
    {
        public bool AplicarSnap { get; set; }

        public override int FindTargetSnapPosition(RecyclerView.LayoutManager layoutManager, int velocityX, int velocityY)
        {
            // Returning NoPosition skips snapping for the fling, so the list scrolls freely while
            // AplicarSnap is false.
            return AplicarSnap ? base.FindTargetSnapPosition(layoutManager, velocityX, velocityY) : -1; // RecyclerView.NoPosition
        }
    }
}
