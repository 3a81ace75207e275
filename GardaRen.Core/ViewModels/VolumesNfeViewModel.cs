/*
 * Backs the transport part of an order's NF-e, which covers the freight modality, the list of
 * volumes, the departure date and time, and the carrier. Inicio receives the order and its live
 * volume collection and builds a display list of wrappers. Volumes are added on a separate screen
 * that reports back through DoCallbackAdicao, and removed through the wrapper's delete callback.
 * Both paths keep the stored records and the order's collection in step. Choosing a modality
 * writes its code straight into the order, so Pedido must be set before any selection is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class VolumesNfeViewModel : BaseViewModel<Pedido>
    {
        #region Fields

        /// <summary>
        /// Stays null until a modality is chosen; the getter then falls back to the entry with code
        /// 9.
        /// </summary>
        Modalidade _selectedItemModalidade = null;
        List<Modalidade> _items = new List<Modalidade>
        {
            new Modalidade(0, "0 - Contratação por conta do Remetente(CIF)"),
            new Modalidade(1, "1 - Contratação por conta do Destinatário(FOB)"),
            new Modalidade(2, "2 - Contratação por conta de Terceiros"),
            new Modalidade(3, "3 - Transporte Próprio por conta do Remetente"),
            new Modalidade(4, "4 - Transporte Próprio por conta do Destinatário"),
            new Modalidade(9, "9 - Sem Frete")
        };
        /// <summary>
        /// The order's own volume collection handed in by Inicio, so adds and deletes here change
        /// the caller's collection too.
        /// </summary>
        MvxObservableCollection<Volume> _volumesPedidoList;

        private readonly IDataService<Volume> _dataService;
        private readonly IDataService<Pessoa> _dataServicePessoa;

        private IDialogService _dialogService;
        private MvxObservableCollection<VolumeWrapper> _volumeList;

        private IUserDialogs _userDialogs;
        #endregion

        #region Properties


        public List<Modalidade> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        public Modalidade SelectedItemModalidade
        {
            get { return _selectedItemModalidade == null ? _items.FirstOrDefault(f => f.Valor == 9) : _selectedItemModalidade; }
            set
            {
                _selectedItemModalidade = value;
                RaisePropertyChanged(() => SelectedItemModalidade);
                // The selection is stored on the order at once, not on save; this line
                // dereferences Pedido, so Inicio sets Pedido before making a selection.
                Pedido.ModalidadeFrete = value.Valor;
            }
        }

        public Pedido Pedido { get; set; }
        public MvxObservableCollection<VolumeWrapper> VolumeList
        {
            get { return _volumeList; }
            set
            {
                _volumeList = value;
                RaisePropertyChanged(() => VolumeList);
            }
        }
        #endregion

        #region Construtor
        public VolumesNfeViewModel(IDataServiceFactory dataServiceFactory,
                              IDialogService dialogService,
                              IUserDialogs userDialogs,
                              IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Volume>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
        }
        #endregion

        #region Métodos
        public async Task Inicio(Pedido pedido, MvvmCross.ViewModels.MvxObservableCollection<Volume> volumesPedido)
        {
            _volumesPedidoList = volumesPedido;
            Pedido = pedido;

            // The carrier is fetched only when the order has a carrier code but no loaded carrier.
            if (pedido.CdTransportadora > 0 && pedido.Transportadora == null)
                pedido.Transportadora = await _dataServicePessoa.Get(pedido.CdTransportadora);

            var volumeWrapperList = new MvxObservableCollection<VolumeWrapper>();
            foreach (Volume item in volumesPedido)
            {
                volumeWrapperList.Add(new VolumeWrapper(item, this, _dialogService)
                {
                    VolumeExcluido = ExcluiVolumeLista
                });
            }

            // Selects the entry whose code matches the order's saved modality, which also writes
            // that code back to the order.
            SelectedItemModalidade = _items.FirstOrDefault(f => f.Valor.Equals(pedido.ModalidadeFrete));
            VolumeList = volumeWrapperList;
        }
        #endregion

        public void ExcluirItem(Volume item)
        {
            // Only volumes with a positive code are deleted from storage.
            if (item != null && item.CdVolume > 0)
            {
                _dataService.Delete(item);
            }
        }

        public override void VoltarPressionado()
        {
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.",
                "Deseja voltar para a lista de movimentos?",
                "Sim", "Não",
                VoltarParaLista);
        }

        public override async Task<bool> PermiteSair()
        {
            return await _userDialogs.ConfirmAsync(new ConfirmConfig
            {
                CancelText = "Não",
                OkText = "Sim",
                Message = "Quaisquer alterações não salvas serão perdidas.",
                Title = "Deseja sair do movimento?"
            });
        }

        /// <summary>
        /// Requires the order to have items, then opens the volume screen with a new volume that
        /// carries the callback to call once it is filled in.
        /// </summary>
        public void DoExibeVolume()
        {
            if (Pedido.ItemPedidoList.Count <= 0)
            {
                _dialogService.Alert("Antes de editar os volumes é necessário incluir itens na NF-e.",
                    "Nenhum item incluído na NF-e",
                    "Ok");
                return;
            }
            NavigationService.Navigate<VolumeViewModel, Volume>(new Volume
            {
                CallbackAdicaoVolume = DoCallbackAdicao
            });
        }

        /// <summary>
        /// The wrapper is added to the display list first. The volume is then linked to the order,
        /// inserted, and added to the order's collection only after the insert finishes.
        /// </summary>
        private async void DoCallbackAdicao(Volume v)
        {
            VolumeList.Add(new VolumeWrapper(v, this, _dialogService)
            {
                VolumeExcluido = ExcluiVolumeLista
            });
            v.CdPedido = Pedido.CdPedidoInterno;
            await _dataService.Insert(v);
            _volumesPedidoList.Add(v);
        }

        /// <summary>
        /// Waits for the stored volume to be deleted before removing it from the order's
        /// collection.
        /// </summary>
        private async void ExcluiVolumeLista(Volume v)
        {
            await _dataService.Delete(v);
            _volumesPedidoList.Remove(v);
        }

        public IMvxCommand SelecionaDataHoraSaida
        {
            get
            {
                return new MvxCommand<EventArgs>(DoSelecionaDataHoraSaida);
            }
        }

        /// <summary>
        /// Acts only on touch-down. The user picks a date and then a time, and both prompts must be
        /// confirmed or the order is left unchanged. DateTime.MinValue marks an unset value, so the
        /// prompts then start at today and the current time. The chosen day at midnight plus a time
        /// of 14:30 gives that day at 14:30.
        /// </summary>
        private async void DoSelecionaDataHoraSaida(EventArgs obj)
        {
            if (obj.TouchDown) 
            {
                DatePromptResult result = await _userDialogs.DatePromptAsync(new DatePromptConfig
                {
                    Title = "Data Marcada",
                    IsCancellable = true,
                    CancelText = "Cancelar",
                    SelectedDate = Pedido.DataHoraSaida == DateTime.MinValue ? DateTime.Today : Pedido.DataHoraSaida.Date
                });
                if (result.Ok)
                {
                    TimePromptResult resultHora = await _userDialogs.TimePromptAsync(new TimePromptConfig
                    {
                        Title = "Hora Marcada",
                        IsCancellable = true,
                        CancelText = "Cancelar",
                        SelectedTime = Pedido.DataHoraSaida == DateTime.MinValue ? DateTime.Now.TimeOfDay : Pedido.DataHoraSaida.TimeOfDay
                    });
                    if (resultHora.Ok)
                    {
                        Pedido.DataHoraSaida = result.SelectedDate + resultHora.SelectedTime;
                    }
                }
            }
        }

        public IMvxCommand LimpaDataHoraSaida
        {
            get
            {
                return new MvxCommand(DoLimpaDataHoraSaida);
            }
        }

        private void DoLimpaDataHoraSaida()
        {
            // DateTime.MinValue is the value the date prompt treats as unset.
            Pedido.DataHoraSaida = DateTime.MinValue;
        }

        /// <summary>
        /// Holds a freight modality: Valor is the code stored on the order and Descricao is the
        /// text shown.
        /// </summary>
        public class Modalidade
        {
            public Modalidade(int valor, string descricao)
            {
                Descricao = descricao;
                Valor = valor;
            }
            public string Descricao { get; private set; }
            public int Valor { get; private set; }

            public override string ToString()
            {
                return Descricao;
            }

            /// <summary>
            /// Equality and hashing use only Descricao, not the numeric code.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is Modalidade o)) return false;

                return o.Descricao == this.Descricao;
            }

            public override int GetHashCode()
            {
                return this.Descricao == null ? 0 : this.Descricao.GetHashCode();
            }
        }

        public IMvxCommand SelecionaTransportadora
        {
            get
            {
                return new MvxCommand<EventArgs>(DoSelecionaTransportadora);
            }
        }

        /// <summary>
        /// Works only on touch-down and only for an order in situation 5 that already has items. In
        /// every blocked case the event is marked handled. Otherwise it is left unhandled, the
        /// order is put into carrier search mode, and the order itself is passed to the person
        /// list.
        /// </summary>
        private void DoSelecionaTransportadora(EventArgs e)
        {
            if (!e.TouchDown || Pedido == null || Pedido.Situacao != 5)
            {
                e.Handled = true;
                return;
            }

            if (Pedido.ItemPedidoList.Count <= 0)
            {
                e.Handled = true;
                _dialogService.Alert("Antes de editar a transportadora é necessário incluir itens na NF-e.", "Nenhum item incluído na NF-e",
                                        "Ok");
                return;
            }

            e.Handled = false;
            Pedido.ModoPesquisa = true;
            Pedido.ModoPesquisaNfe = true;
            // The discount is copied into its string form before leaving, so the order carries it
            // in that form on the next screen.
            Pedido.ValorDescontoString = Pedido.ValorDesconto.ToString();
            Pedido.TipoBusca = "T";
            NavigationService.Navigate<PessoaListViewModel, Pedido>(Pedido);
        }

        private void VoltarParaLista(object obj)
        {
            Global.OrigemPedido = true;
            // Goes back to the order list with a new order that carries only the list's filter
            // values.
            NavigationService.Navigate<PedidoNfeListViewModel, Pedido>(new Pedido
            {
                TrocaAtiva = Pedido.TrocaAtiva,
                OrdemCompraAtiva = Pedido.OrdemCompraAtiva,
                DataInicioString = Pedido.DataInicioString,
                DataFimString = Pedido.DataFimString,
                DescricaoPesquisaPessoa = Pedido.DescricaoPesquisaPessoa
            });
        }
    }
}
