/*
 * Shows the last-order item list in the main content frame, then adapts its labels to the order in
 * ViewModel.Pedido. A purchase order (OrdemCompra) gets its own title, a hidden observacoes label
 * and its own price footnote. An order with Troca set gets the quote wording, but only when
 * Global.ExibeOrcamento is true.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Register("gardaren.droid.fragments.UltimoPedidoFragment")]
    public class UltimoPedidoFragment : BaseFragment<UltimoPedidoViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;

            var view = base.OnCreateView(inflater, container, savedInstanceState);
            // A null Pedido counts as false through ?? false, which leaves the layout's default
            // texts.
            if (ViewModel.Pedido?.OrdemCompra ?? false)
            {
                var textView = view.FindViewById<TextView>(Resource.Id.ultimospedidos_title);

                if (textView != null)
                {
                    textView.Text = "Lista de itens da última ordem de compra";
                }

                var textView02 = view.FindViewById<TextView>(Resource.Id.observacoes);
                if (textView02 != null)
                {
                    // The label is hidden and emptied, so it neither takes up space nor keeps old
                    // text.
                    textView02.Visibility = ViewStates.Gone;
                    textView02.Text = "";
                }

                var textView03 = view.FindViewById<TextView>(Resource.Id.observacoes2);
                if (textView03 != null)
                {
                    textView03.Text = "*O Pr. Ant. é o valor de compra na última O.C.";
                }
            }

            // Checked independently of the first block. If both flags hold, this title and
            // footnote overwrite the purchase-order ones, while observacoes stays hidden.
            if ((ViewModel.Pedido?.Troca ?? false) && Global.ExibeOrcamento)
            {
                var textView = view.FindViewById<TextView>(Resource.Id.ultimospedidos_title);

                if (textView != null)
                {
                    textView.Text = "Lista de itens do último orçamento";
                }

                var textView03 = view.FindViewById<TextView>(Resource.Id.observacoes2);
                if (textView03 != null)
                {
                    textView03.Text = "*O Pr. Ant. é o valor de venda no último orçamento";
                }
            }
            
            return view;
        }

        protected override int FragmentId => Resource.Layout.UltimoPedidoView;
    }
}
