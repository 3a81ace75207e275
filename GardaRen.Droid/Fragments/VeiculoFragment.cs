/*
 * Shows the vehicle edit screen in the main page container, with an edit/save menu whose save item
 * runs the view model's Salvar command.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using GardaRen.Core.Helpers;
using MvvmCross.Platforms.Android.Binding.Views;
using Android.Support.V7.Widget;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.page_container, false)]
    [Register("gardaren.droid.fragments.VeiculoFragment")]
    public class VeiculoFragment : BaseFragment<VeiculoViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            // Needed for Android to create edit_save_menu and route its clicks to
            // OnOptionsItemSelected.
            HasOptionsMenu = true;

            ((Activity)Activity).Title = "Veículo";

            View view = base.OnCreateView(inflater, container, savedInstanceState);

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.edit_save_menu, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.salvar:

                    // Saving is delegated entirely to the view model's Salvar command; returning
                    // true stops the click from reaching the base handler.
                    ViewModel.Salvar.Execute();
                    return true;
            }

            // Items other than salvar, including any the base adds, go to the base implementation.
            return base.OnOptionsItemSelected(item);
        }

        protected override int FragmentId => Resource.Layout.veiculo_fragment;
    }
}
