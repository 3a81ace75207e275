/*
 * Runs a barcode-scanner dialog for products. Prepare stores the incoming Produto, and its flags
 * steer the flow. CarregaProduto looks the scanned code up in the Produto table, or builds a
 * placeholder when nothing matches. It sets quantity and price, then either passes the result to
 * Finalizar or shows it through Produto for the quantity and confirm commands. Finalizar hands the
 * product to the caller's callback, then closes the dialog or shows a short inserted notice with a
 * beep. Prepare must run before CarregaProduto, because the lookup reads _produtoParametro without
 * a null check.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Plugin.SimpleAudioPlayer;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;

namespace GardaRen.Core.ViewModels
{
    public class LeitorBarrasViewModel : BaseViewModel<Produto>
    {
        private readonly IDataService<Produto> _dataService;
        private readonly IDialogService _dialogService;
        private Produto _produto;
        /// <summary>
        /// Set by the view. It is invoked with ?. so a missing handler does nothing.
        /// </summary>
        public System.Action FecharDialog { get; set; }
        public System.Action AplicaFocoQuantidade { get; set; }
        /// <summary>
        /// Settings and callback supplied by the caller through Prepare; null until Prepare runs.
        /// </summary>
        private Produto _produtoParametro;
        private ISimpleAudioPlayer _simpleAudioPlayer;

        public Produto Produto
        {
            get { return _produto; }
            private set
            {
                _produto = value;
                RaisePropertyChanged(() => Produto);
            }
        }

        private bool _isWeb;
        public bool IsWeb
        {
            get { return _isWeb; }
            private set
            {
                _isWeb = value;
                RaisePropertyChanged(() => IsWeb);
            }
        }

        private bool _isContagemEstoque;
        public bool IsContagemEstoque
        {
            get { return _isContagemEstoque; }
            set
            {
                _isContagemEstoque = value;
                RaisePropertyChanged(() => IsContagemEstoque);
            }
        }

        public LeitorBarrasViewModel(
            IDataServiceFactory dataServiceFactory,
            IDialogService dialogService,
            IUserDialogs userDialogs,
            IMvxNavigationService navigationService) : base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<Produto>();
            _dialogService = dialogService;


            // The embedded beep is loaded once here and played only by Finalizar when an item was
            // inserted while the reader stays open.
            _simpleAudioPlayer = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();

            var assembly = GetType().Assembly;
            Stream audioStream = assembly.GetManifestResourceStream("GardaRen.Core.Utils.beep-07.mp3");

            _simpleAudioPlayer.Load(audioStream);

        }

        public override void Prepare(Produto produto)
        {
            _produtoParametro = produto;
            IsWeb = Global.IsWeb;
            IsContagemEstoque = produto.IsContagemEstoque;

            base.Prepare(produto);
        }

        public async Task CarregaProduto(string codigo)
        {
            // While a product is on screen, further scans are ignored until it is confirmed or
            // cleared, which resets Produto to null.
            if (Produto != null)
                return;

            // Generic reader mode skips the database and returns only the raw code as
            // CodigoBarras.
            if (_produtoParametro.LeitorGenerico)
            {
                Finalizar(new Produto { CodigoBarras = codigo });
                return;
            }

            // Parameters follow the order of the ? placeholders: codigo first, then one per
            // optional OR clause. With both flags on, the array is [codigo, codigo, codigo],
            // matching Codigo, CodigoBarras and EanTrib.
            var parametros = new List<object> { codigo };
            string queryEAN = "";
            if (Global.LiberaCodigoBarras)
            {
                queryEAN += " OR UPPER(p.CodigoBarras) = UPPER(?) ";
                parametros.Add(codigo);
            }

            if (Global.InserirEanTrib)
            {
                queryEAN += " OR p.EanTrib = ? ";
                parametros.Add(codigo);
            }


            // Only listed products (NaoListado 0 or NULL) with Situacao above zero match. Codigo
            // and CodigoBarras compare case-insensitively, EanTrib exactly. If several rows match,
            // FirstOrDefault keeps the first.
            var query = @"SELECT p.* FROM Produto p
                WHERE (p.NaoListado = 0 OR p.NaoListado IS NULL) AND p.Situacao > 0 
                    AND (UPPER(p.codigo) = UPPER(?) " + queryEAN + ")";

            var produto = (await _dataService.Query<Produto>(query, parametros.ToArray())).FirstOrDefault();

            // An unknown code still yields a Produto, with Encontrado false, so the view can show
            // it.
            if (produto == null)
            {
                produto = new Produto()
                {
                    Codigo = codigo,
                    Descricao = "Não Encontrado",
                    Encontrado = false
                };
            }
            else
            {
                produto.QuantidadePedido = 1;
                produto.Encontrado = true;

                if (IsContagemEstoque)
                {
                    AplicaFocoQuantidade?.Invoke();
                }
            }
            // Outside web mode, a purchase order shows PrCusto or PrCompra depending on
            // ExibeCustoOrdemCompra; every other case shows PrPraticado.
            produto.OrdemCompra = _produtoParametro.OrdemCompra;
            if (produto.OrdemCompra && !IsWeb)
                produto.PrVendaPedidoAdicao = Global.ExibeCustoOrdemCompra ? produto.PrCusto : produto.PrCompra;
            else
                produto.PrVendaPedidoAdicao = produto.PrPraticado;



            // Search mode returns the product at once. Otherwise it is displayed and, when found
            // with AddProdutoDireto set, confirmed immediately.
            if (_produtoParametro.ModoPesquisa)
            {
                Finalizar(produto);
            }
            else
            {
                Produto = produto;
                IsWeb = Global.IsWeb;

                if (produto?.Encontrado == true)
                {
                    if (_produtoParametro?.AddProdutoDireto == true)
                    {
                        DoConfirmaClick();
                    }
                }
            }
        }

        /// <summary>
        /// Each read of this property creates a new MvxCommand.
        /// </summary>
        public IMvxCommand SomaClick
        {
            get
            {
                return new MvxCommand(DoSomaClick);
            }
        }
        private void DoSomaClick()
        {
            Produto.QuantidadePedido++;
        }

        public IMvxCommand SubtraiClick
        {
            get
            {
                return new MvxCommand(DoSubtraiClick);
            }
        }
        private void DoSubtraiClick()
        {
            // This keeps the quantity from going below zero; SomaClick has no upper bound. Both
            // commands require Produto to be non-null.
            if (Produto.QuantidadePedido > 0)
                Produto.QuantidadePedido--;
        }

        public IMvxCommand LimpaProdutoClick
        {
            get
            {
                return new MvxCommand(DoLimpaProdutoClick);
            }
        }
        private void DoLimpaProdutoClick()
        {
            Produto = null;
        }

        public IMvxCommand CancelaClick
        {
            get
            {
                return new MvxCommand(DoCancelaClick);
            }
        }
        private void DoCancelaClick()
        {
            FecharDialog?.Invoke();
        }

        public IMvxCommand ConfirmaClick
        {
            get
            {
                return new MvxCommand(DoConfirmaClick);
            }
        }
        private void DoConfirmaClick()
        {
            Finalizar(Produto);
        }

        /// <summary>
        /// AdicionadoPeloLeitor is cleared before the callback, so the callback can set it to true
        /// to report that the item was inserted.
        /// </summary>
        private async void Finalizar(Produto p)
        {
            p.AdicionadoPeloLeitor = false;
            _produtoParametro?.CallbackLeitorBarras?.Invoke(p);
            if (_produtoParametro?.ManterLeitorAberto != true)
            {
                FecharDialog?.Invoke();
            }
            else
            {
                // The flag is read only after this 200 ms wait, so a callback that sets it later
                // counts as not inserted.
                await Task.Delay(200);

                if (p.AdicionadoPeloLeitor)
                {
                    // A notice replaces the product, with Encontrado false. One second after the
                    // beep, Produto is cleared, which lets CarregaProduto accept the next scan.
                    Produto = new Produto()
                    {
                        Codigo = "Produto Inserido",
                        Descricao = p.CodigoDescricao,
                        Encontrado = false
                    };
                    _simpleAudioPlayer.Play();
                    await Task.Delay(1000);
                    DoLimpaProdutoClick();
                }
            }

        }
    }
}
