/*
 * Binds TitlesPedidoInternoViewModel to the fragment_titles_pedido_interno layout inside the
 * content_frame of the MainViewModel host. Unlike the other fragments here, it sets no hamburger
 * or menu flags, and its OnCreate only calls the base.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("gardaren.droid.fragments.TitlesPedidoInternoFragment")]
    public class TitlesPedidoInternoFragment : BaseFragment<TitlesPedidoInternoViewModel>
    {
        protected override int FragmentId
        {
            get { return Resource.Layout.fragment_titles_pedido_interno; }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
