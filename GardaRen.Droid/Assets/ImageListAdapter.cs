/*
 * Passes the binding context straight to MvxRecyclerAdapter and adds no behaviour of its own.
 */
using Android.Content;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace GardaRen.Droid.Assets
{
    // Adaptador das listas com imagem
    public class ImageListAdapter : MvxRecyclerAdapter
    {
        public ImageListAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(bindingContext)
        {
        }
    }
}
