using Android.Content;
using Android.Support.V7.Widget;

namespace GardaRen.Droid.Assets
{
    // Divisória entre os itens das listas
    public class SimpleItemDecoration : RecyclerView.ItemDecoration
    {
        /// <summary>
        /// Keeps the base ItemDecoration's default offsets and drawing.
        /// </summary>
        public SimpleItemDecoration(Context context)
        {
        }
    }
}
