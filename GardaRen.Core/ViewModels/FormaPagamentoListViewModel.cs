/*
 * Shows the active payment methods for picking or browsing. Prepare loads them and keeps an
 * unfiltered copy that FiltraPessoas filters by description. In search mode, choosing a method
 * writes it into the order received in Prepare and returns to the order pager chosen by
 * Global.TipoPedido and the order's ModoPesquisaNfe flag. Back returns to that same pager without
 * changing the order, or goes Home outside search mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    /// <summary>  
    /// Class FormaPagamentoListViewModel.  
    /// </summary>  
    /// <seealso cref="GardaRen.Core.ViewModels.BaseViewModel{GardaRen.Core.Models.Pedido}" />  
    public class FormaPagamentoListViewModel : BaseViewModel<Pedido>
    {
        IDataService<FormaPagamento> _dataService;
        IDialogService _dialogService;
        /// <summary>
        /// The order received in Prepare, which may be null. Selection changes it in place before
        /// handing it to the pager.
        /// </summary>
        Pedido _pedido;

        List<FormaPagamento> _formaPagtoList;
        /// <summary>
        /// Source list for filtering; it is never reassigned by FiltraPessoas.
        /// </summary>
        List<FormaPagamento> _formaPagtoListOriginal;

        /// <summary>
        /// Taken from the order in Prepare, so it can be true only when an order was passed in.
        /// </summary>
        public bool ModoPesquisa { get; set; }

        public List<FormaPagamento> FormaPagtoList
        {
            get { return _formaPagtoList; }
            set => this.RaiseAndSetIfChanged(ref _formaPagtoList, value);
        }

        public List<FormaPagamento> FormaPagtoListOriginal
        {
            get { return _formaPagtoListOriginal; }
            set => this.RaiseAndSetIfChanged(ref _formaPagtoListOriginal, value);
        }


        public FormaPagamentoListViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<FormaPagamento>();
            _dialogService = dialogService;
        }

        /// <summary>  
        /// Filtras the pessoas.  
        /// </summary>  
        /// <param name="text">The text.</param>  
        public void FiltraPessoas(IEnumerable<char> text)
        {
            var filter = new string(text.ToArray());

            // Case-insensitive substring match on Descricao, with a null description or null
            // filter treated as empty. An empty filter therefore returns every active method; for
            // example, "cart" matches "CARTÃO". Prepare must have set FormaPagtoListOriginal
            // first.
            FormaPagtoList = FormaPagtoListOriginal.Where(p => p.Inativo == false && (p.Descricao ?? "").ToUpper().Contains((filter ?? "").ToUpper())).ToList();
        }

        /// <summary>  
        /// Prepares the specified pedido.  
        /// </summary>  
        /// <param name="pedido">The pedido.</param>  
        public override async void Prepare(Pedido pedido)
        {
            if (pedido != null)
            {
                ModoPesquisa = pedido.ModoPesquisa;
            }

            _pedido = pedido;

            // Only active methods are loaded; the filter checks Inativo again as well.
            var result = await _dataService.Get<FormaPagamento>(w => w.Inativo == false);

            FormaPagtoList = result;
            // Both properties start as the same list instance. Filtering builds new lists, so the
            // original stays complete.
            FormaPagtoListOriginal = FormaPagtoList;

            base.Prepare(pedido);
        }

        public MvxCommand<FormaPagamento> SelecionaFormaPagto => new MvxCommand<FormaPagamento>(DoSelecionaFormaPagto);

        /// <summary>
        /// Does the seleciona forma pagto.
        /// </summary>
        /// <param name="elemento">The elemento.</param>
        void DoSelecionaFormaPagto(FormaPagamento elemento)
        {
            // Outside search mode, selecting a method does nothing.
            if (ModoPesquisa)
            {
                _pedido.FormaPagamento = elemento;
                _pedido.CdFormaPagamento = elemento.CdFormaPagtoExterno;

                // Web orders go to the NFe pager when ModoPesquisaNfe is set and to the PDV pager
                // otherwise; every other order type goes to the standard pager.
                if (Global.TipoPedido == TipoPedido.Web)
                {
                    if (_pedido.ModoPesquisaNfe)
                    {
                        NavigationService.Navigate<PedidoPagerNfeViewModel, Pedido>(_pedido);
                    }
                    else
                    {
                        NavigationService.Navigate<PedidoPagerPdvViewModel, Pedido>(_pedido);
                    }
                }
                else
                {
                    NavigationService.Navigate<PedidoPagerViewModel, Pedido>(_pedido);
                }
            }
        }

        /// <summary>
        /// Voltars the pressionado.
        /// </summary>
        public override void VoltarPressionado()
        {
            // Uses the same pager routing as selection, but leaves the order's payment method
            // unchanged.
            if (ModoPesquisa)
            {
                if (Global.TipoPedido == TipoPedido.Web)
                {
                    if (_pedido.ModoPesquisaNfe)
                    {
                        NavigationService.Navigate<PedidoPagerNfeViewModel, Pedido>(_pedido);
                    }
                    else
                    {
                        NavigationService.Navigate<PedidoPagerPdvViewModel, Pedido>(_pedido);
                    }
                }
                else
                {
                    NavigationService.Navigate<PedidoPagerViewModel, Pedido>(_pedido);
                }
            }
            else
            {
                NavigationService.Navigate<HomeViewModel>();
            }
        }
    }
}
