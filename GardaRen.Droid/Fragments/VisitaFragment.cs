/*
 * Shows a visit's edit screen with save and close actions. When the loaded visit's Situacao is
 * anything but zero, the whole form is disabled recursively, leaving only the view-orders button
 * usable.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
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
    [Register("gardaren.droid.fragments.VisitaFragment")]
    public class VisitaFragment : BaseFragment<VisitaViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            HasOptionsMenu = true;

            ((Activity)Activity).Title = "Visita";

            View view = base.OnCreateView(inflater, container, savedInstanceState);

            // A null Visita counts as Situacao 0, so the form stays editable.
            if((ViewModel.Visita?.Situacao ?? 0) != 0)
            {
                DesabilitaCampos(view as ViewGroup);
            }

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.visita_menu, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.encerrar:
                    // The encerrar item maps to the view model's Cancelar command.
                    ViewModel.Cancelar.Execute();
                    return true;
                case Resource.Id.salvar:
                    ViewModel.Salvar.Execute();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public static void DesabilitaCampos(ViewGroup view)
        {
            // Walks children depth first: verpedidos is skipped entirely and left enabled along
            // with its children. chkbxpedidonegativo is disabled itself, but its children are not
            // visited. Every other group is disabled after its children.
            var vc = view.ChildCount;
            for (var i = 0; i < vc; i++)
            {
                var child = view.GetChildAt(i);

                // Nao desabilita botao ver pedidos
                if (child.Id == Resource.Id.verpedidos)
                    continue;

                if (child is ViewGroup && child.Id != Resource.Id.chkbxpedidonegativo)
                    DesabilitaCampos((ViewGroup)child);

                child.Enabled = false;
            }

            // The root is disabled last, so even a group with no children ends up disabled.
            view.Enabled = false;
        }

        protected override int FragmentId => Resource.Layout.fragment_visita;
    }
}
