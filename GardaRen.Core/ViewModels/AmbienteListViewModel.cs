/*
 * Shows the Ambiente records from the data service, lets the view filter them by description, and,
 * in search mode, writes the chosen one back into the Pedido it was given. Prepare must run first:
 * it stores the Pedido and its search flag, loads the rows, and keeps a sorted copy in
 * AmbienteListOriginal. Each filter starts from that copy, so filters never narrow one another. In
 * search mode, selecting an item or pressing back returns to the pedido pager; otherwise back goes
 * home.
 */
using MvvmCross.Commands;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using Acr.UserDialogs;
using System.Linq;
using System.Collections.Generic;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace GardaRen.Core.ViewModels
{
    public class AmbienteListViewModel : BaseViewModel<Pedido>
    {
        #region Campos

        private IDataService<Ambiente> _dataService;
        private IDialogService _dialogService;
        private Pedido _pedido;
        private List<Ambiente> _ambienteList;
        private List<Ambiente> _ambienteListOriginal;
        public bool ModoPesquisa { get; set; }
        #endregion

        #region Propriedades
        public List<Ambiente> AmbienteList
        {
            get
            {
                return _ambienteList;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ambienteList, value);
            }
        }

        public List<Ambiente> AmbienteListOriginal
        {
            get
            {
                return _ambienteListOriginal;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ambienteListOriginal, value);
            }
        }
        #endregion

        #region Construtores
        public AmbienteListViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Ambiente>();
            _dialogService = dialogService;
        }
        #endregion
        public void FiltraAmbiente(IEnumerable<char> text)
        {
            var searchText = new string(text.ToArray());
            // Both sides are upper-cased, so "sala" keeps "Sala de Estar". A null Descricao counts
            // as empty, so it matches only an empty search, which keeps every item.
            this.AmbienteList = (from p in this.AmbienteListOriginal where (p.Descricao ?? "").ToUpper().Contains((searchText ?? "").ToUpper()) select p).ToList();
        }

        /// <summary>
        /// Being async void, the caller resumes at the first await, while base.Prepare runs only
        /// after the list has loaded.
        /// </summary>
        public async override void Prepare(Pedido pedido)
        {
            if (pedido != null)
            {
                // With a null pedido the flag keeps its current value.
                ModoPesquisa = pedido.ModoPesquisa;
            }

            _pedido = pedido;
            AmbienteList = await this._dataService.Query<Ambiente>("SELECT DISTINCT * FROM Ambiente");
            // The first AmbienteList keeps query order, while filtered results follow this sorted
            // order.
            AmbienteListOriginal = (from o in AmbienteList orderby o.Descricao select o).ToList();
            base.Prepare(pedido);
        }

        #region Comandos
        public MvxCommand<Ambiente> SelecionaAmbiente
        {
            get
            {
                // Each read of the property builds a new command instance.
                return new MvxCommand<Ambiente>(DoSelecionaAmbiente);
            }
        }

        private void DoSelecionaAmbiente(Ambiente elemento)
        {
            // Outside search mode a selection does nothing.
            if (ModoPesquisa)
            {
                _pedido.Ambiente = elemento;
                _pedido.CdAmbiente = elemento.CdAmbienteExterno;
                NavigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(_pedido);
            }
        }

        public override void VoltarPressionado()
        {
            if (ModoPesquisa)
            {
                NavigationService.Navigate<PedidoInternoPagerViewModel, Pedido>(_pedido);
            }
            else
            {
                NavigationService.Navigate<HomeViewModel>();
            }
        }
        #endregion
    }
}
