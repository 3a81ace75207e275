/*
 * Order screen in content_frame; after the base setup, it hooks the product code field so that
 * both focus changes and text edits run the view model's product code lookups.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("gardaren.droid.fragments.PedidoFragment")]
    public class PedidoFragment : BaseFragment<PedidoViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_pedido;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            View view = base.OnCreateView(inflater, container, savedInstanceState);

            // If the layout has no such field, no lookup is wired.
            var editTextCodigoProduto = view.FindViewById<Android.Widget.EditText>(Resource.Id.input_codigo_produto);
            if (editTextCodigoProduto != null)
            {
                // Runs on every focus change, gained or lost, since HasFocus is not checked.
                editTextCodigoProduto.FocusChange += async (v, e) =>
                {
                    await ViewModel.DoBuscaCodigoProdutoLostFocus();
                };
                // Each text change starts a lookup with the current text; an earlier one is not
                // awaited before the next starts.
                editTextCodigoProduto.TextChanged += async (v, e) =>
                {
                    await ViewModel.DoBuscaCodigoProdutoTextChange(editTextCodigoProduto.Text);
                };
            }

            return view;
        }
    }
}
