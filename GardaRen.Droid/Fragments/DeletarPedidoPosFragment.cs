/*
 * Presents the POS order-deletion screen in the main activity's content frame and fills a spinner
 * with registered POS devices. OnCreate starts an asynchronous setup that waits until OnCreateView
 * has stored the inflated view in _view. The setup then loads the devices from the view model and
 * lists each by description and serial. Each selection is reported back to the view model as its
 * serial.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using GardaRen.Core.Helpers;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Activities;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    [Register("gardaren.droid.fragments.DeletarPedidoPosFragment")]
    public class DeletarPedidoPosFragment : BaseFragment<DeletarPedidoPosViewModel>
    {
        /// <summary>
        /// Set by OnCreateView; InitializeViewContents polls it to know when the layout exists.
        /// </summary>
        private View _view;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            ((MainActivity)Activity).Title = "Deletar Pedido POS";
            _view = base.OnCreateView(inflater, container, savedInstanceState);            
            return _view;
        }        

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // OnCreate runs before OnCreateView in the fragment lifecycle, so the started setup
            // must wait for the view. OnCreate returns without waiting for it.
            InitializeViewAsync();
        }

        async void InitializeViewAsync()
        {
            await InitializeViewContents();
        }

        async Task InitializeViewContents()
        {
            // Checks every 100 ms until OnCreateView has assigned _view.
            while (_view == null)
                await Task.Delay(100);


            var spinnerSituacao = _view.FindViewById<Spinner>(Resource.Id.deletarpedidospinnerPos);

            if (spinnerSituacao != null)
            {
                var poslist = await ViewModel.BuscarPosCadastrados();
                var listaPos = new List<string>();
                foreach (var item in poslist)
                {
                    // Each entry is the description, " - ", then the serial; the selection handler
                    // relies on this format.
                    listaPos.Add(item.Descricao + " - " + item.SerialPos);
                }

                var adapter = new ArrayAdapter(_view.Context, Resource.Layout.spinner_categoria, listaPos);

                adapter.SetDropDownViewResource(Resource.Layout.spinner_categoria_drop);
                spinnerSituacao.Adapter = adapter;
                spinnerSituacao.Prompt = "POS";
                spinnerSituacao.ItemSelected += async (object sender, AdapterView.ItemSelectedEventArgs e) =>
                {
                    // Takes the text after the last " - ", so "Caixa 1 - ABC123" yields "ABC123",
                    // the serial passed to the view model.
                    var posSelect = listaPos[spinnerSituacao.SelectedItemPosition].Split(" - ").Last();
                    ViewModel.DoPosSelectionChanged(posSelect);
                };
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }

        protected override int FragmentId => Resource.Layout.DeletarPedidoPosView;
    }
}
