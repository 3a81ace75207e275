using Android.Content;
using Android.Support.V7.Widget;

namespace GardaRen.Droid.Assets
{
    // LinearLayoutManager que ignora a inconsistência do RecyclerView quando a lista muda durante o layout
    public class WrapLinearLayoutManager : LinearLayoutManager
    {
        public WrapLinearLayoutManager(Context context, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
        }

        public override void OnLayoutChildren(RecyclerView.Recycler recycler, RecyclerView.State state)
        {
            try
            {
                // Only Java IndexOutOfBoundsException is swallowed, which leaves that layout pass
                // unfinished; any other exception still propagates.
                base.OnLayoutChildren(recycler, state);
            }
            catch (Java.Lang.IndexOutOfBoundsException)
            {
            }
        }
    }
}
