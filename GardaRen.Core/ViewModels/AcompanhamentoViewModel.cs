/*
 * Drives a screen that edits the Acompanhamento entries and the preparation mode of the ItemPedido
 * held by the Acompanhamento passed in, and returns true when it closes. Prepare stores that
 * object, creates empty lists and awaits BuscarDados. BuscarDados loads the product's titles, its
 * Acompanhamento items and its ModoPreparo items, and marks those already on the item. The click
 * commands then flip the Marcado flags: many Acompanhamento items at once, but one mode at a time.
 * ClickConcluir rebuilds ItemAcompanhamentos and ModoPreparo on the item from the marked entries
 * and closes the view. Every step shares _acompanhamento and the two lists, so Prepare must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class AcompanhamentoViewModel : MvxViewModel<Acompanhamento, bool>, IBuscaLista
    {
        /// <summary>
        /// The factory in the constructor makes each data service for its own model type.
        /// </summary>
        private readonly IDataService<Acompanhamento> _dataServiceAcompanhamento;
        private readonly IDataService<ModoPreparo> _dataServiceModoPreparo;
        private readonly IDataService<Produto> _dataServiceProduto;
        private readonly IDialogService _dialogService;
        private readonly IUserDialogs _userDialogs;
        private IMvxNavigationService NavigationService { get; }

        /// <summary>
        /// Set in Prepare; its ItemPedido is read while loading and overwritten in DoClickConcluir.
        /// </summary>
        private Acompanhamento _acompanhamento;
        private MvxObservableCollection<Acompanhamento> _acompanhamentoList;
        private MvxObservableCollection<ModoPreparo> _modoPreparoList;
        private string _descricaoProduto;
        private string _tituloAcompanhamento;
        private string _tituloModoPreparo;
        private bool _temAcompanhamento;
        private bool _temModoPreparo;

        public MvxObservableCollection<Acompanhamento> AcompanhamentoList { get => _acompanhamentoList;
            set
            {
                _acompanhamentoList = value;
                RaisePropertyChanged(() => AcompanhamentoList);
            } }

        public MvxObservableCollection<ModoPreparo> ModoPreparoList
        {
            get => _modoPreparoList;
            set
            {
                _modoPreparoList = value;
                RaisePropertyChanged(() => ModoPreparoList);
            }
        }

        public string DescricaoProduto
        {
            get => _descricaoProduto;
            set
            {
                _descricaoProduto = value;
                RaisePropertyChanged(() => DescricaoProduto);
            }
        }

        public string TituloAcompanhamento
        {
            get => _tituloAcompanhamento;
            set
            {
                _tituloAcompanhamento = value;
                RaisePropertyChanged(() => TituloAcompanhamento);
            }
        }

        public string TituloModoPreparo
        {
            get => _tituloModoPreparo;
            set
            {
                _tituloModoPreparo = value;
                RaisePropertyChanged(() => TituloModoPreparo);
            }
        }

        /// <summary>
        /// Set once in Prepare after loading and not recomputed when the lists change later.
        /// </summary>
        public bool TemAcompanhamento
        {
            get => _temAcompanhamento;
            set
            {
                _temAcompanhamento = value;
                RaisePropertyChanged(() => TemAcompanhamento);
            }
        }

        public bool TemModoPreparo
        {
            get => _temModoPreparo;
            set
            {
                _temModoPreparo = value;
                RaisePropertyChanged(() => TemModoPreparo);
            }
        }

        public AcompanhamentoViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMvxNavigationService navigationService)
        {
            _dataServiceAcompanhamento = dataServiceFactory.CreateFactory<Acompanhamento>();
            _dataServiceModoPreparo = dataServiceFactory.CreateFactory<ModoPreparo>();
            _dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
            NavigationService = navigationService;
        }

        /// <summary>
        /// Prepare is async void, so it returns to MvvmCross at the first await; the lists fill and
        /// the Tem flags are set afterwards.
        /// </summary>
        public override async void Prepare(Acompanhamento acompanhamento)
        {
            // BuscarDados appends to these collections, so they must exist and be empty before it
            // runs.
            AcompanhamentoList = new MvxObservableCollection<Acompanhamento>();
            ModoPreparoList = new MvxObservableCollection<ModoPreparo>();

            _acompanhamento = acompanhamento;

            await BuscarDados(acompanhamento.ItemPedido.Produto.CdProdutoExterno);

            // Read from the fields, so a list left partly filled by a failed BuscarDados still
            // counts.
            TemAcompanhamento = _acompanhamentoList != null && _acompanhamentoList.Count > 0;
            TemModoPreparo = _modoPreparoList != null && _modoPreparoList.Count > 0;
        }

        /// <summary>
        /// Any exception yields false and keeps whatever was already added, and Prepare ignores the
        /// result. This method reads _acompanhamento, so that must be set first.
        /// </summary>
        public async Task<bool> BuscarDados(int cdProdutoExterno, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                var produto = await _dataServiceProduto.Get(cdProdutoExterno);
                // When no product comes back, the description and titles keep their previous
                // values, which are null on first load.
                if (produto != null)
                {
                    DescricaoProduto = produto.CodigoDescricao;
                    // A product title "Molhos" becomes "Molhos:"; an empty or null title falls
                    // back to "Acompanhamentos:".
                    TituloAcompanhamento = !string.IsNullOrEmpty(produto.TituloAcompanhamento) ? produto.TituloAcompanhamento + ":" : "Acompanhamentos:";
                    TituloModoPreparo = !string.IsNullOrEmpty(produto.TituloModoPreparo) ? produto.TituloModoPreparo + ":" : "Modo de Preparo:";
                }

                foreach (var itemAcomp in (await _dataServiceAcompanhamento.Get<List<Acompanhamento>>(g => g.CdProdutoExterno == cdProdutoExterno)))
                {
                    // Marked when the item already has an entry with the same CdAcompanhamento;
                    // the == true makes a null ItemAcompanhamentos count as not marked.
                    itemAcomp.Marcado = _acompanhamento.ItemPedido.ItemAcompanhamentos?.Any(a => a.CdAcompanhamento == itemAcomp.CdAcompanhamento) == true;
                    AcompanhamentoList.Add(itemAcomp);
                }

                var modoPreparoList = await _dataServiceModoPreparo.Get<List<ModoPreparo>>(g => g.CdProdutoExterno == cdProdutoExterno);
                var modoPreparoSelecionado = string.Empty;

                // The item's saved mode text wins; otherwise the first loaded mode is preselected,
                // so a new item starts with one mode marked.
                if (!string.IsNullOrEmpty(_acompanhamento.ItemPedido.ModoPreparo))
                {
                    modoPreparoSelecionado = _acompanhamento.ItemPedido.ModoPreparo;
                }
                else
                {
                    if (modoPreparoList != null && modoPreparoList.Count > 0)
                        modoPreparoSelecionado = modoPreparoList.First().Descricao;
                }

                // Marking needs an exact, case-sensitive description match, so saved text that
                // matches no mode leaves all modes unmarked. A null modoPreparoList throws here,
                // and the catch returns false.
                foreach (var modoPreparo in modoPreparoList)
                {
                    modoPreparo.Marcado = modoPreparoSelecionado.Equals(modoPreparo.Descricao);
                    ModoPreparoList.Add(modoPreparo);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Each read of the property builds a new command around the same handler.
        /// </summary>
        public MvxCommand<Acompanhamento> ClickAcompanhamento => new MvxCommand<Acompanhamento>(DoClickAcompanhamento);
        private void DoClickAcompanhamento(Acompanhamento acompanhamento)
        {
            if (acompanhamento == null) return;

            // Acompanhamento items toggle independently; the explicit notification makes bound
            // rows redraw.
            acompanhamento.Marcado = !acompanhamento.Marcado;
            acompanhamento.RaisePropertyChanged("Marcado");
        }

        public MvxCommand<ModoPreparo> ClickModoPreparo => new MvxCommand<ModoPreparo>(DoClickModoPreparo);
        private void DoClickModoPreparo(ModoPreparo modoPreparo)
        {
            // Clicking the marked mode does nothing, so the selection can move to another mode but
            // cannot be cleared here.
            if (modoPreparo == null || modoPreparo.Marcado) return;

            if (!modoPreparo.Marcado)
                modoPreparo.Marcado = true;

            // Clears every other mode and notifies each item, so only the clicked mode stays
            // marked, unless another mode shares its CdModoPreparo.
            foreach (var item in ModoPreparoList)
            {
                if (item.CdModoPreparo != modoPreparo.CdModoPreparo)
                    item.Marcado = false;

                item.RaisePropertyChanged("Marcado");
            }
        }

        public MvxCommand ClickConcluir => new MvxCommand(DoClickConcluir);
        /// <summary>
        /// Rebuilds the item's list from the marked entries: earlier entries {1, 2} with marks on 2
        /// and 3 give the old object for 2, a new one for 3, and drop 1.
        /// </summary>
        private async void DoClickConcluir()
        {
            var itensSelecionados = new MvxObservableCollection<ItemAcompanhamento>();

            if (_acompanhamento.ItemPedido.ItemAcompanhamentos != null)
                itensSelecionados = new MvxObservableCollection<ItemAcompanhamento>(_acompanhamento.ItemPedido.ItemAcompanhamentos);

            _acompanhamento.ItemPedido.ItemAcompanhamentos = new MvxObservableCollection<ItemAcompanhamento>();

            foreach (var item in _acompanhamentoList.Where(w => w.Marcado))
            {
                // Reusing the earlier object keeps its stored data; SingleOrDefault throws if two
                // earlier entries share the code.
                if (itensSelecionados.Any(a => a.CdAcompanhamento == item.CdAcompanhamento))
                {
                    _acompanhamento.ItemPedido.ItemAcompanhamentos.Add(
                        itensSelecionados.SingleOrDefault(s => s.CdAcompanhamento == item.CdAcompanhamento)
                    );
                    continue;
                }

                // New entries copy Descricao and Valor from the Acompanhamento as it is at this
                // moment.
                _acompanhamento.ItemPedido.ItemAcompanhamentos.Add(new ItemAcompanhamento
                {
                    CdAcompanhamento = item.CdAcompanhamento,
                    ItemPedido = _acompanhamento.ItemPedido,
                    Acompanhamento = item,
                    Descricao = item.Descricao,
                    Valor = item.Valor
                });
            }

            // When modes are loaded, the marked mode's description is saved; if none is marked,
            // the old ModoPreparo stays, and with no modes it is left untouched.
            if (_modoPreparoList != null && _modoPreparoList.Count > 0)
                _acompanhamento.ItemPedido.ModoPreparo = _modoPreparoList.FirstOrDefault(w => w.Marcado)?.Descricao ?? _acompanhamento.ItemPedido.ModoPreparo;

            // This always closes with true; no path here returns false.
            await NavigationService.Close(this, true);
        }
    }
}
