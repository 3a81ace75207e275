/*
 * Backs the screen for adding and removing documents referenced by an order's NF-e. Inicio
 * receives the order and its live collection of referenced documents, then builds a wrapper list
 * for display. Each wrapper gets ExcluiDocumentoReferenciadoLista as its delete callback. Choosing
 * a document type sets which input fields are visible. Adding a document validates the inputs for
 * that type, inserts the record and appends it to both collections. The access key can also be
 * filled from the barcode reader screen through a callback.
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
    public class RefNfeViewModel : BaseViewModel<DocumentoReferenciado>
    {
        #region Fields

        /// <summary>
        /// Stays null until a type is chosen; the property getter then falls back to the "NF"
        /// entry.
        /// </summary>
        TipoDocumento _selectedItemTipoDocumento = null;
        List<TipoDocumento> _items = new List<TipoDocumento>
        {
            new TipoDocumento("NF", "NF-e ou NFC-e"),
            new TipoDocumento("1A", "1/1-A"),
            new TipoDocumento("CF", "Cupom Fiscal"),
            new TipoDocumento("NP", "Produtor Rural"),
            new TipoDocumento("NFP", "Produtor Rural (NFP-e)")
        };
        /// <summary>
        /// The order's own collection handed in by Inicio, so additions and removals here are made
        /// on the caller's collection as well.
        /// </summary>
        MvvmCross.ViewModels.MvxObservableCollection<DocumentoReferenciado> _refsPedidoList;

        private readonly IDataService<DocumentoReferenciado> _dataService;
        private readonly IDataService<Pessoa> _dataServicePessoa;

        private IDialogService _dialogService;
        /// <summary>
        /// Display list of wrappers; it is built in Inicio and added to on each successful insert.
        /// </summary>
        private MvxObservableCollection<RefWrapper> _documentoReferenciadoList;

        private IUserDialogs _userDialogs;
        #endregion

        #region Properties


        public List<TipoDocumento> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        public TipoDocumento SelectedItemTipoDocumento
        {
            // A null backing field reads as the "NF" entry, so the validation switch always has a
            // type when nothing has been chosen yet.
            get { return _selectedItemTipoDocumento == null ? _items.FirstOrDefault(f => f.Valor.Equals("NF")) : _selectedItemTipoDocumento; }
            set
            {
                _selectedItemTipoDocumento = value;
                // The visibility flags are plain auto-properties that raise no notification, so
                // RaiseAllPropertiesChanged is what pushes the new flags and the selection to the
                // view.
                DefineCamposVisiveis(value);
                this.RaiseAllPropertiesChanged();
            }
        }

        public bool NumeroVisivel { get; set; }

        public bool SerieVisivel { get; set; }

        /// <summary>
        /// Starts true, but Inicio selects "NF", which leaves only the key field visible.
        /// </summary>
        public bool ChaveVisivel { get; set; } = true;

        public bool FunruralVisivel { get; set; } = true;

        public string ChaveDocumento { get; set; }
        public int NumeroDocumento { get; set; }
        public int SerieDocumento { get; set; }
        public string AnoMesDocumento { get; set; }
        public decimal Funrural { get; set; }
        public Pedido Pedido { get; set; }
        public MvxObservableCollection<RefWrapper> DocumentoReferenciadoList
        {
            get { return _documentoReferenciadoList; }
            set
            {
                _documentoReferenciadoList = value;
                RaisePropertyChanged(() => DocumentoReferenciadoList);
            }
        }
        #endregion

        #region Construtor
        public RefNfeViewModel(IDataServiceFactory dataServiceFactory,
                              IDialogService dialogService,
                              IUserDialogs userDialogs,
                              IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<DocumentoReferenciado>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dialogService = dialogService;
            _userDialogs = userDialogs;
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Must run before any other member is used, because the validation, add and delete paths
        /// read Pedido and _refsPedidoList.
        /// </summary>
        public async Task Inicio(Pedido pedido, MvvmCross.ViewModels.MvxObservableCollection<DocumentoReferenciado> refsPedido)
        {
            _refsPedidoList = refsPedido;
            Pedido = pedido;

            // The carrier is fetched only when the order has a carrier code but no loaded carrier.
            if (pedido.CdTransportadora > 0 && pedido.Transportadora == null)
                pedido.Transportadora = await _dataServicePessoa.Get(pedido.CdTransportadora);

            var refWrapperList = new MvvmCross.ViewModels.MvxObservableCollection<RefWrapper>();
            foreach (var item in refsPedido)
            {
                // Every wrapper gets the same delete callback, so a removal from the list deletes
                // the stored record and removes it from the order's collection.
                refWrapperList.Add(new RefWrapper(item, this, _dialogService)
                {
                    DocumentoReferenciadoExcluido = ExcluiDocumentoReferenciadoLista,
                });
            }

            // Setting the property rather than the field also runs DefineCamposVisiveis, so the
            // visible fields match the "NF" type.
            SelectedItemTipoDocumento = _items.FirstOrDefault(f => f.Valor.Equals("NF"));
            DocumentoReferenciadoList = refWrapperList;
        }
        #endregion

        public void ExcluirItem(DocumentoReferenciado item)
        {
            // Only records with a positive code are deleted; any other item skips the data
            // service.
            if (item != null && item.CdDocumentoReferenciado > 0)
            {
                _dataService.Delete(item);
            }
        }

        public override void VoltarPressionado()
        {
            // The "Sim" button runs VoltarParaLista; "Não" leaves the screen as it is.
            _dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", "Deseja voltar para a lista de movimentos?",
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
        /// Waits for the stored record to be deleted before removing it from the order's
        /// collection.
        /// </summary>
        private async void ExcluiDocumentoReferenciadoLista(DocumentoReferenciado d)
        {
            await _dataService.Delete(d);
            _refsPedidoList.Remove(d);
        }
        public IMvxCommand AdicionaDocumentoReferenciado
        {
            get
            {
                // A new command is built on each read of the property.
                return new MvxCommand(async () => await DoAdicionaDocumentoReferenciado());
            }
        }

        /// <summary>
        /// Computes a modulo 11 check digit. Weights 2 through 9 are applied from the rightmost
        /// digit leftward and start again at 2 after 9. Example "123": 3×2 + 2×3 + 1×4 = 16, 16 %
        /// 11 = 5, 11 − 5 = 6, so it returns "6". Every character must be a decimal digit,
        /// otherwise Convert.ToInt32 throws.
        /// </summary>
        private string CalculoModulo11(string chave)
        {
            int digito = 0;
            int resto = -1;
            int aux2 = -1;
            int multiplicador = 2;
            for (int i = chave.Length - 1; i != -1; i--)
            {
                int aux1 = Convert.ToInt32(chave[i].ToString());
                digito += (aux1 * multiplicador);
                if (multiplicador < 9)
                    multiplicador++;
                else
                    multiplicador = 2;
            }
            resto = digito % 11;
            // A remainder of 0 or 1 gives digit 0, so the result is always a single digit from "0"
            // to "9".
            if ((resto == 0) || (resto == 1))
                aux2 = 0;
            else
                aux2 = 11 - resto;
            return aux2.ToString();
        }

        private bool ConfereDigitoVerificadorNfe()
        {
            // The all-digits test keeps CalculoModulo11 from meeting a non-digit character. A null
            // key is not handled here, so the caller checks the length first.
            if (ChaveDocumento.Length != 44 || !ChaveDocumento.All(c => c >= '0' && c <= '9'))
                return false;

            // The first 43 characters produce the check digit, which must equal the 44th
            // character.
            string dvChave = CalculoModulo11(ChaveDocumento.Substring(0, 43));
            return ChaveDocumento.Substring(43, 1).Equals(dvChave);
        }

        private bool ValidaAdicaoChaveNfe()
        {
            // The null-conditional makes a null key fail this length test, so the check-digit step
            // never sees null.
            if (ChaveDocumento?.Length != 44)
            {
                _dialogService.Alert("A chave da nota deve conter 44 caracteres.", "Quantidade inválida de caracteres",
                                       "Ok");
                return false;
            }

            if (!ConfereDigitoVerificadorNfe())
            {
                _dialogService.Alert("É necessário informar uma chave NF-e válida.", "Chave inválida",
                                       "Ok");
                return false;
            }

            // Rejects a key that is already in the order's collection. The comparison is an exact,
            // case-sensitive string match on CodigoChave.
            if (_refsPedidoList.Any(a => ChaveDocumento.Equals(a.CodigoChave)))
            {
                _dialogService.Alert("A nota informada já está referenciada.", "Nota já referenciada",
                                       "Ok");
                return false;
            }

            return true;
        }

        private bool ValidaAdicaoNumeroSerieNfe()
        {
            if (NumeroDocumento <= 0)
            {
                _dialogService.Alert("É necessário informar o número da nota referenciada.", "Informe o número da nota referenciada",
                                       "Ok");
                return false;
            }

            if (SerieDocumento <= 0)
            {
                _dialogService.Alert("É necessário informar a série da nota referenciada.", "Informe a série da nota referenciada",
                                       "Ok");
                return false;
            }

            if (String.IsNullOrWhiteSpace(AnoMesDocumento))
            {
                _dialogService.Alert("O Ano/Mês da nota referenciada deve ser informado.", "Ano/Mês não informado",
                                       "Ok");
                return false;
            }
            // The value must split on '/' into exactly two parts of two characters each; "2024/05"
            // fails because its first part has four characters.
            var anoMes = AnoMesDocumento.Split('/');
            if ((anoMes.Length != 2) || anoMes.Any(a => a.Length != 2))
            {
                _dialogService.Alert("O Ano/Mês da nota referenciada deve ser informado.", "Ano/Mês inválido",
                                       "Ok");
                return false;
            }
            int mes = 0;
            // When parsing fails the month stays 0, so text such as "ab" is rejected by the range
            // check, as is "13".
            int.TryParse(anoMes[1], out mes);
            if (mes < 1 || mes > 12)
            {
                _dialogService.Alert("O Ano/Mês da nota referenciada deve ser informado corretamente.", "Ano/Mês inválido",
                                       "Ok");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the checks for the selected type. "CF" requires only a number. "NF" requires a
        /// valid key that is not already referenced. "1A" requires number, series and year/month.
        /// "NP" and "NFP" also check Funrural. Any other type passes without checks.
        /// </summary>
        private async Task<bool> ValidaAdicionaDocumentoReferenciado()
        {
            switch (SelectedItemTipoDocumento.Valor)
            {
                case "CF":
                    if (NumeroDocumento <= 0)
                    {
                        _dialogService.Alert("É necessário informar o número da nota referenciada.", "Informe o número da nota referenciada",
                                               "Ok");
                        return false;
                    }
                    break;
                case "NF":
                    if (!ValidaAdicaoChaveNfe())
                        return false;
                    break;
                case "NP":
                    if (!ValidaAdicaoNumeroSerieNfe())
                        return false;
                    // A zero or negative Funrural does not block the add; the user's answer to the
                    // confirmation becomes the result.
                    if (Funrural <= 0)
                        return await _userDialogs.ConfirmAsync(new ConfirmConfig
                        {
                            CancelText = "Não",
                            OkText = "Sim",
                            Message = "Deseja continuar sem informar o % de Funrural?",
                            Title = "Percentual de Funrural não informado"
                        });
                    break;
                case "1A":
                    if (!ValidaAdicaoNumeroSerieNfe())
                        return false;
                    break;
                case "NFP":
                    if (!ValidaAdicaoChaveNfe())
                        return false;
                    if (Funrural <= 0)
                        return await _userDialogs.ConfirmAsync(new ConfirmConfig
                        {
                            CancelText = "Não",
                            OkText = "Sim",
                            Message = "Deseja continuar sem informar o % de Funrural?",
                            Title = "Percentual de Funrural não informado"
                        });
                    break;
            }

            return true;
        }

        private bool Recusar(object obj) => false;
        private bool Confirmar(object obj) => true;

        /// <summary>
        /// The order must already have items before anything can be added. After validation a
        /// record is built from the inputs and inserted. The two collections are appended only in
        /// the continuation of the insert, while the input fields are cleared right away without
        /// waiting for it.
        /// </summary>
        private async Task DoAdicionaDocumentoReferenciado()
        {
            if (Pedido.ItemPedidoList.Count <= 0)
            {
                _dialogService.Alert("Antes de editar os documentos referenciados é necessário incluir itens na NF-e.", "Nenhum item incluído na NF-e",
                                       "Ok");
                return;
            }

            if (!await ValidaAdicionaDocumentoReferenciado())
                return;

            // Every input property is copied whatever the type, so fields hidden for that type
            // carry whatever values they hold.
            var documentoReferenciado = new DocumentoReferenciado
            {
                CodigoChave = ChaveDocumento,
                AnoMes = AnoMesDocumento,
                CdPedido = Pedido.CdPedidoInterno,
                PercFunRural = Funrural,
                NrNota = NumeroDocumento,
                Serie = SerieDocumento,
                Tipo = SelectedItemTipoDocumento.Valor
            };

            _dataService.Insert(documentoReferenciado).ContinueWith(retorno =>
            {
                _refsPedidoList.Add(documentoReferenciado);
                DocumentoReferenciadoList.Add(new RefWrapper(documentoReferenciado, this, _dialogService)
                {
                    DocumentoReferenciadoExcluido = ExcluiDocumentoReferenciadoLista,
                });
            });

            ChaveDocumento = null;
            AnoMesDocumento = null;
            Funrural = 0;
            NumeroDocumento = 0;
            SerieDocumento = 0;
            // The inputs are plain auto-properties, so this call is what makes the view show the
            // cleared values.
            this.RaiseAllPropertiesChanged();
        }

        public IMvxCommand LeitorBarras
        {
            get
            {
                return new MvxCommand(async () => await DoLeitorBarras());
            }
        }

        public async Task DoLeitorBarras()
        {
            // Only an order with situation 5 may be changed here; any other situation, or no
            // order, shows an alert and stops.
            if (Pedido == null || Pedido.Situacao != 5)
            {
                _dialogService.Alert("Não é possível alterar um movimento '" + (Pedido?.SituacaoExtenso ?? "Indefinido")
                                                + "'. Apenas movimentos 'Abertos' podem ser alterados.", 
                                                "Não permitido", "OK");
                return;
            }

            // The reader is opened in generic mode, and the scanned product comes back through
            // DoCallbackLeitorBarras.
            await NavigationService.Navigate<LeitorBarrasViewModel, Produto>(new Produto
            {
                LeitorGenerico = true,
                CallbackLeitorBarras = DoCallbackLeitorBarras,
                OrdemCompra = false
            });
        }

        public void DoCallbackLeitorBarras(Produto produto)
        {
            if (produto == null)
                return;
            // The scanned barcode becomes the access key; it is checked only later, when the
            // document is added.
            ChaveDocumento = produto.CodigoBarras;
            this.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Holds a document type: Valor is the code stored on the record and checked by the
        /// switches, and Descricao is the text shown.
        /// </summary>
        public class TipoDocumento
        {
            public TipoDocumento(string valor, string descricao)
            {
                Descricao = descricao;
                Valor = valor;
            }
            public string Descricao { get; private set; }
            public string Valor { get; private set; }

            public override string ToString()
            {
                return Descricao;
            }

            /// <summary>
            /// Equality and hashing use only Descricao, so two entries with the same description
            /// are equal even if their Valor differs.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is TipoDocumento o)) return false;

                return o.Descricao == this.Descricao;
            }

            public override int GetHashCode()
            {
                return this.Descricao == null ? 0 : this.Descricao.GetHashCode();
            }
        }

        /// <summary>
        /// Clears all four flags first, so only the fields listed for the chosen type end up
        /// visible; a type with no case shows none.
        /// </summary>
        private void DefineCamposVisiveis(TipoDocumento value)
        {
            ChaveVisivel = false;
            FunruralVisivel = false;
            NumeroVisivel = false;
            SerieVisivel = false;
            switch (value.Valor)
            {
                case "NF":
                    ChaveVisivel = true;
                    break;
                case "CF":
                    NumeroVisivel = true;
                    break;
                case "NP":
                    NumeroVisivel = true;
                    SerieVisivel = true;
                    FunruralVisivel = true;
                    break;
                case "1A":
                    NumeroVisivel = true;
                    SerieVisivel = true;
                    break;
                case "NFP":
                    ChaveVisivel = true;
                    FunruralVisivel = true;
                    break;
            }
        }

        private void VoltarParaLista(object obj)
        {
            Global.OrigemPedido = true;
            // Goes back to the order list with a new order that carries only the list's filter
            // values, not the edited order.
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
