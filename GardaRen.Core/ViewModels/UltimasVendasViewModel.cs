/*
 * Shows the sales history of one product for one customer as a flat list of marker and detail
 * rows. Prepare resolves the customer and product filters from the codes it receives. BuscarDados
 * then loads the first page of report rows, and ItensPedidosAbertos appends items from orders
 * whose NumeroPedido is 0. BuscarDados pages in blocks of 100, and AgruparPorProduto turns each
 * page into rows, looking back at ProdutoPedidoList so that a page continuing the previous group
 * can join it. Both queries read the two filter properties, and Prepare sets those first.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GardaRen.Core.ViewModels
{
    /// <summary>
    /// BuscarDados is the paging entry point: it takes the offset of the next block of report rows.
    /// </summary>
    public class UltimasVendasViewModel : BaseViewModel<RelatorioProdutoPedido>, IBuscaLista
    {
        #region Services
        /// <summary>
        /// Reads the report rows; the other services resolve the filters and the open order items.
        /// </summary>
        private IDataService<RelatorioProdutoPedido> _dataService;
        private IDataService<Pessoa> _dataServicePessoa;
        private IDataService<Produto> _dataServiceProduto;
        private IDataService<Funcionario> _dataServiceFuncionario;
        private IDataService<ItemPedido> _dataServiceItemPedido;
        private IDataService<Pedido> _dataServicePedido;

        private IDialogService _dialogService;
        private IUserDialogs _userDialogs;
        #endregion

        #region Propriedades        
        private MvxObservableCollection<ListItemRelatorio> _produtoPedidoList;
        private Pessoa _pessoa;
        private Produto _produto;
        private Funcionario _funcionario;

        /// <summary>
        /// Bound list that mixes Cabecalho marker rows with detail rows. A first page replaces it,
        /// and later pages and the open items are appended to it.
        /// </summary>
        public MvxObservableCollection<ListItemRelatorio> ProdutoPedidoList
        {
            get => _produtoPedidoList;
            set => this.RaiseAndSetIfChanged(ref _produtoPedidoList, value);
        }

        public Pessoa PessoaFiltro
        {
            get => _pessoa;
            set => this.RaiseAndSetIfChanged(ref _pessoa, value);
        }

        public Produto ProdutoFiltro
        {
            get => _produto;
            set => this.RaiseAndSetIfChanged(ref _produto, value);
        }

        public Funcionario FuncionarioFiltro
        {
            get => _funcionario;
            set => this.RaiseAndSetIfChanged(ref _funcionario, value);
        }
        #endregion

        /// <summary>
        /// Creates one data service per entity type from the factory and passes the navigation
        /// service to the base class.
        /// </summary>
        public UltimasVendasViewModel(IDataServiceFactory dataServiceFactory,
            IDialogService dialogService,
            IUserDialogs userDialogs,
            IMvxNavigationService navigationService) :
            base(navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<RelatorioProdutoPedido>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceFuncionario = dataServiceFactory.CreateFactory<Funcionario>();
            _dataServiceItemPedido = dataServiceFactory.CreateFactory<ItemPedido>();
            _dataServicePedido = dataServiceFactory.CreateFactory<Pedido>();

            _dialogService = dialogService;
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// Loads the filters, then the data, before handing the parameter to the base class.
        /// </summary>
        public override async void Prepare(RelatorioProdutoPedido produtoPedido)
        {
            // A code of zero or less leaves its filter null. BuscarDados then catches the
            // resulting exception and returns false, and ItensPedidosAbertos returns at once.
            if (produtoPedido.CdPessoa > 0)
            {
                PessoaFiltro = await _dataServicePessoa.Get(produtoPedido.CdPessoa);
            }

            if (produtoPedido.CdProduto > 0)
            {
                ProdutoFiltro = await _dataServiceProduto.Get(produtoPedido.CdProduto);
            }

            // The first page is loaded before the open items, so the open items are appended after
            // the report rows.
            await BuscarDados(0);
            await ItensPedidosAbertos();
            base.Prepare(produtoPedido);
        }

        /// <summary>
        /// Returns true when the page was added and false on any exception, so callers get a flag
        /// instead of an error.
        /// </summary>
        public async Task<bool> BuscarDados(int offset, CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Salespeople with TipoAcesso 0 see every salesperson's rows. For anyone else the
                // clause is kept, and the matching parameter is added below.
                var filtroFunc = "AND r.CdFuncionario = ?";
                var parametros = new List<object>();
                if (Global.Vendedor.TipoAcesso == 0) filtroFunc = string.Empty;
                // Parameters are positional and follow the order of the ? marks: customer,
                // product, optional salesperson, offset. TipoAcesso 1 gives four values and
                // TipoAcesso 0 gives three.
                parametros.Add(PessoaFiltro.CdPessoaExterno);
                parametros.Add(ProdutoFiltro.CdProdutoExterno);
                if (filtroFunc != string.Empty) parametros.Add(Global.CdVendedor);
                parametros.Add(offset);
                // Rows are sorted by display name (NomeFantasia when non-empty, else Nome), then
                // customer code, product description and newest order first. This keeps rows for
                // one customer and product adjacent, which AgruparPorProduto relies on.
                var _query = $"SELECT r.*, pe.Nome, pe.NomeFantasia, pr.Codigo, pr.Descricao, f.Nome AS NomeFuncionario, c.Descricao AS DescricaoCondicao\r\n                    FROM RelatorioProdutoPedido r\r\n                    LEFT JOIN Pessoa pe ON pe.CdPessoaExterno = r.CdPessoa\r\n                    LEFT JOIN Produto pr ON pr.CdProdutoExterno = r.CdProduto\r\n                    LEFT JOIN Funcionario f ON f.CdFuncionario = r.CdFuncionario\r\n                    LEFT JOIN CondicaoPagamento c ON c.CdCondicaoPagamentoExterno = r.CdCondicaoPagamento\r\n                    WHERE r.CdPessoa = ? \r\n                        AND r.CdProduto = ? \r\n                        {filtroFunc}\r\n                    ORDER BY CASE WHEN pe.NomeFantasia IS NOT NULL AND pe.NomeFantasia <> '' THEN pe.NomeFantasia ELSE pe.Nome END,\r\n                        r.CdPessoa, pr.Descricao, r.NumeroPedido DESC\r\n                    LIMIT 100 OFFSET ?";

                var produtoPedido = await _dataService.Query<RelatorioProdutoPedido>(_query, parametros.ToArray());

                // Offset 0 starts a fresh list; any other offset appends to the existing one.
                if (ProdutoPedidoList == null || offset == 0) ProdutoPedidoList = new MvxObservableCollection<ListItemRelatorio>();
                ProdutoPedidoList.AddRange(AgruparPorProduto(produtoPedido));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tracks the current customer and product while walking one page. Whenever either changes,
        /// it emits a Cabecalho row with Tipo 3 before the detail rows. Example: rows (P1,A),
        /// (P1,A), (P1,B), (P2,B) give cabecalho, A, A, cabecalho, B, cabecalho, B.
        /// </summary>
        private IEnumerable<ListItemRelatorio> AgruparPorProduto(List<RelatorioProdutoPedido> aux)
        {
            MvxObservableCollection<ListItemRelatorio> lista = new MvxObservableCollection<ListItemRelatorio>();       
            
            // Seeds the current customer and product from rows already in the list that match the
            // first row of this page. A page continuing the same group can then add its rows
            // without a new marker.
            HeaderItemRelatorio header = null;

            // Verificar se header ja foi adicionado na lista de itens
            header = ProdutoPedidoList.Where(w => (w as HeaderItemRelatorio)?.Pessoa?.CdPessoaExterno == aux.FirstOrDefault()?.CdPessoa).FirstOrDefault() as HeaderItemRelatorio;

            // Detail rows carry Produto, so this finds the last page's product when the new page
            // starts with it.
            LinhaItemRelatorio linha = ProdutoPedidoList.Where(w => (w as LinhaItemRelatorio)?.Produto?.CdProdutoExterno == aux.FirstOrDefault()?.CdProduto).FirstOrDefault() as LinhaItemRelatorio;            
            
            foreach (var produto in aux)
            {
                // Verifica se headerItem atual da lista eh nulo ou diferente
                if (produto.CdPessoa != header?.Pessoa?.CdPessoaExterno)
                {
                    // A missing header always differs from the row's code, so the first row
                    // creates one. Clearing linha forces a new product group even when the product
                    // code repeats across customers.
                    header = new HeaderItemRelatorio
                    {
                        Pessoa = new Pessoa
                        {
                            CdPessoaExterno = produto.CdPessoa,
                            Nome = produto.Nome,
                            NomeFantasia = produto.NomeFantasia
                        },
                    };

                    linha = null;
                }

                // Verifica se cabecalho atual da lista eh nulo ou diferente
                if (produto.CdProduto != linha?.Produto?.CdProdutoExterno)
                {
                    // Only the marker row below goes into the list; linha is kept just to compare
                    // the next row's product.
                    linha = new LinhaItemRelatorio
                    {
                        Produto = new Produto()
                        {
                            CdProdutoExterno = produto.CdProduto,
                            Codigo = produto.Codigo,
                            Descricao = produto.Descricao,
                        },
                        Tipo = 1
                    };

                    lista.Add(new LinhaItemRelatorio
                    {
                        Cabecalho = true,
                        Tipo = 3
                    });              
                }

                // One detail row per report row, copying the joined names and the order values.
                LinhaItemRelatorio linhaItemRelatorio = new LinhaItemRelatorio
                {
                    Produto = new Produto()
                    {
                        CdProdutoExterno = produto.CdProduto,
                        Codigo = produto.Codigo,
                        Descricao = produto.Descricao,
                    },
                    Funcionario = new Funcionario()
                    {
                        CdFuncionario = produto.CdFuncionario,
                        Nome = produto.NomeFuncionario
                    },
                    Data = produto.DataMovimento,
                    NumeroPedido = produto.NumeroPedido,
                    PrUnitario = produto.PrUnitario,
                    Quantidade = produto.Quantidade,
                    VlDesconto = produto.VlDesconto,
                    Tipo = 3
                };

                lista.Add(linhaItemRelatorio);             
            }

            return lista;
        }

        /// <summary>
        /// Appends the items of orders whose NumeroPedido is 0 for the filtered product and
        /// customer; it does nothing if either filter is null.
        /// </summary>
        private async Task ItensPedidosAbertos()
        {
            if (ProdutoFiltro == null || PessoaFiltro == null) return;
            // The product is matched by its external code, but the customer by CdPessoaInterno,
            // because Pedido stores the internal customer code here.
            var items = await _dataServiceItemPedido.Query<ItemPedido>("SELECT ip.* FROM ItemPedido ip \r\n                                                                                    INNER JOIN Pedido p ON p.CdPedidoInterno = ip.CdPedido \r\n                                                                                WHERE ip.CdProduto = ? AND p.CdPessoa = ? AND p.NumeroPedido = 0", ProdutoFiltro.CdProdutoExterno, PessoaFiltro.CdPessoaInterno);            

            if (items != null && items.Count > 0)
            {
                // Cabecalho
                LinhaItemRelatorio linha = new LinhaItemRelatorio();
                linha.Produto = new Produto
                {
                    CdProdutoExterno = ProdutoFiltro.CdProdutoExterno,
                    Codigo = ProdutoFiltro.Codigo,
                    Descricao = ProdutoFiltro.Descricao
                };
                linha.Tipo = 1;
                // One Cabecalho row introduces all these items at the end of ProdutoPedidoList.
                ProdutoPedidoList.Add(new LinhaItemRelatorio
                {
                    Cabecalho = true,
                    Tipo = 3
                });

                Pedido pedido = null;

                foreach(var item in items)
                {
                    // Verifica se o pedido atual eh nulo ou diferente
                    if (pedido == null || pedido.CdPedidoInterno != item.CdPedido)
                    {
                        // The order is fetched only when the item's CdPedido differs from the
                        // previous item's, so consecutive items of one order share a single
                        // lookup.
                        pedido = await _dataServicePedido.Get(g => g.CdPedidoInterno == item.CdPedido);
                    }

                    // Date and order number come from the order, while price, quantity and
                    // discount come from the item itself.
                    LinhaItemRelatorio linhaItemRelatorio = new LinhaItemRelatorio
                    {
                        Produto = new Produto()
                        {
                            CdProdutoExterno = ProdutoFiltro.CdProdutoExterno,
                            Codigo = ProdutoFiltro.Codigo,
                            Descricao = ProdutoFiltro.Descricao,
                        },
                        Data = pedido.DtPedido,
                        NumeroPedido = pedido.NumeroPedido,
                        PrUnitario = item.PrUnitario,
                        Quantidade = item.Quantidade,
                        VlDesconto = item.VlDescItemPed,
                        Tipo = 3
                    };

                    ProdutoPedidoList.Add(linhaItemRelatorio);
                }
            }            
        }
    }
}
