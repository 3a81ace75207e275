/*
 * Shows the POS Controle list screen in the main content frame. It adds the items of the
 * layout_novapos menu resource to the toolbar options menu.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Core.ViewModels.PosControle;
using GardaRen.Droid.Activities;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Register("gardaren.droid.fragments.ListaPosFragment")]
    public class ListaPosFragment : BaseFragment<ListaPosViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            // Needed so Android calls OnCreateOptionsMenu below; without it the layout_novapos
            // items never appear.
            HasOptionsMenu = true;

            Activity.Title = "POS Controle";

            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Layout.layout_novapos, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Item selection is left entirely to the base class.
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The layout id ListaPosView is supplied to the base class through this override.
        /// </summary>
        protected override int FragmentId => Resource.Layout.ListaPosView;
    }
}
