/*
 * Builds a report of order items for a date range, filtered by seller, customer and product, and
 * loads it 50 rows at a time. Each page of rows is turned into a flat list of group headers and
 * detail lines, grouped by customer or by product. Prepare restores the period, grouping and
 * filters from the object the picker screens send back, and only then allows queries. The search
 * commands pack the current filters into a Pedido or Produto so a picker can return them.
 * _ultimoCabecalho and _ultimoProduto carry the open group across pages, so a group that spans two
 * pages gets no second header.
 */
using System;
using System.Collections.Generic;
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
    public class RelatorioProdutoPedidoViewModel : ListaPeriodoViewModel<RelatorioProdutoPedido>, IBuscaLista
    {
        /// <summary>
        /// Only the value 1 groups by product, because every check compares with
        /// AgrupamentoProduto. Any other value groups by customer.
        /// </summary>
        public const int AgrupamentoCliente = 0;
        public const int AgrupamentoProduto = 1;

        private readonly IDataService<RelatorioProdutoPedido> _dataService;
        private readonly IDataService<Pessoa> _dataServicePessoa;
        private readonly IDataService<Produto> _dataServiceProduto;
        private readonly IDataService<Funcionario> _dataServiceFuncionario;
        /// <summary>
        /// BuscarDados returns false until Prepare has restored the filters. This keeps the
        /// grouping setter and period changes from querying too early.
        /// </summary>
        private bool _iniciado;
        private bool _filtroVisivel;
        private int _tipoAgrupamento;
        private Pessoa _pessoaFiltro;
        private Produto _produtoFiltro;
        private Funcionario _funcionarioFiltro;
        /// <summary>
        /// These hold the last header and product line emitted. They are reset only when a load
        /// starts again at offset 0.
        /// </summary>
        private HeaderItemRelatorio _ultimoCabecalho;
        private LinhaItemRelatorio _ultimoProduto;
        private MvxObservableCollection<ListItemRelatorio> _produtoPedidoList;

        public bool FiltroVisivel
        {
            get => _filtroVisivel;
            set => RaiseAndSetIfChanged(ref _filtroVisivel, value);
        }

        public int TipoAgrupamento
        {
            get => _tipoAgrupamento;
            set
            {
                RaiseAndSetIfChanged(ref _tipoAgrupamento, value);
                // Every assignment reloads the first page on a background task, even when the
                // value has not changed.
                Task.Run(async () => await BuscarDados(0));
            }
        }

        public Pessoa PessoaFiltro
        {
            get => _pessoaFiltro;
            set => RaiseAndSetIfChanged(ref _pessoaFiltro, value);
        }

        public Produto ProdutoFiltro
        {
            get => _produtoFiltro;
            set => RaiseAndSetIfChanged(ref _produtoFiltro, value);
        }

        public Funcionario FuncionarioFiltro
        {
            get => _funcionarioFiltro;
            set => RaiseAndSetIfChanged(ref _funcionarioFiltro, value);
        }

        public MvxObservableCollection<ListItemRelatorio> ProdutoPedidoList
        {
            get => _produtoPedidoList;
            set => RaiseAndSetIfChanged(ref _produtoPedidoList, value);
        }

        public RelatorioProdutoPedidoViewModel(IDataServiceFactory dataServiceFactory, IUserDialogs userDialogs, IMvxNavigationService navigationService)
            : base(userDialogs, navigationService)
        {
            _dataService = dataServiceFactory.CreateFactory<RelatorioProdutoPedido>();
            _dataServicePessoa = dataServiceFactory.CreateFactory<Pessoa>();
            _dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
            _dataServiceFuncionario = dataServiceFactory.CreateFactory<Funcionario>();
        }

        public override async void Prepare(RelatorioProdutoPedido filtro)
        {
            // With no stored start date, the range starts on the 1st of the current month. On the
            // 15th it covers the 1st to the 15th.
            _dataInicio = LerData(filtro.DataInicioString, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1));
            _dataFim = LerData(filtro.DataFimString, DateTime.Today);
            // The field is set directly, so the setter's reload does not run before the filters
            // are restored.
            _tipoAgrupamento = filtro.TipoAgrupamento;
            // Coming from a filter screen keeps the current visibility. Any other origin shows the
            // filter panel.
            FiltroVisivel = !filtro.OrigemFiltro || FiltroVisivel;

            // A code of zero or less means no filter for that entity.
            if (filtro.CdPessoa > 0)
            {
                PessoaFiltro = await _dataServicePessoa.Get(filtro.CdPessoa);
            }

            if (filtro.CdProduto > 0)
            {
                ProdutoFiltro = await _dataServiceProduto.Get(filtro.CdProduto);
            }

            if (filtro.CdFuncionario > 0)
            {
                FuncionarioFiltro = await _dataServiceFuncionario.Get(filtro.CdFuncionario);
            }

            // Queries are enabled only after every filter is loaded, then the first page is
            // fetched before base.Prepare.
            _iniciado = true;
            await BuscarDados(0);
            base.Prepare(filtro);
        }

        public async Task<bool> BuscarDados(int offset = 0, CancellationToken cancellationToken = default)
        {
            try
            {
                if (!_iniciado)
                {
                    return false;
                }

                var sql = @"SELECT r.*, pe.Nome, pe.NomeFantasia, pr.Codigo, pr.Descricao, f.Nome AS NomeFuncionario, c.Descricao AS DescricaoCondicao
                    FROM RelatorioProdutoPedido r
                    LEFT JOIN Pessoa pe ON pe.CdPessoaExterno = r.CdPessoa
                    LEFT JOIN Produto pr ON pr.CdProdutoExterno = r.CdProduto
                    LEFT JOIN Funcionario f ON f.CdFuncionario = r.CdFuncionario
                    LEFT JOIN CondicaoPagamento c ON c.CdCondicaoPagamentoExterno = r.CdCondicaoPagamento
                    WHERE r.DataMovimento >= ? AND r.DataMovimento < ?";
                // The end bound is the day after _dataFim at midnight and is exclusive. For a
                // _dataFim of the 10th, the query keeps rows before 00:00 on the 11th, so the
                // whole 10th is included.
                var parametros = new List<object> { _dataInicio.Date, _dataFim.Date.AddDays(1) };

                // A seller whose TipoAcesso is not 0 sees only their own rows, and
                // FuncionarioFiltro is ignored.
                if (Global.Vendedor != null && Global.Vendedor.TipoAcesso != 0)
                {
                    sql += " AND r.CdFuncionario = ?";
                    parametros.Add(Global.CdVendedor);
                }
                else if (FuncionarioFiltro != null)
                {
                    sql += " AND r.CdFuncionario = ?";
                    parametros.Add(FuncionarioFiltro.CdFuncionario);
                }

                if (PessoaFiltro != null)
                {
                    // The customer filter matches the joined Pessoa's CdPessoaInterno. Rows with
                    // no matching Pessoa have NULL there and drop out.
                    sql += " AND pe.CdPessoaInterno = ?";
                    parametros.Add(PessoaFiltro.CdPessoaInterno);
                }

                if (ProdutoFiltro != null)
                {
                    sql += " AND r.CdProduto = ?";
                    parametros.Add(ProdutoFiltro.CdProdutoExterno);
                }

                // The shown name is NomeFantasia when it is non-empty, otherwise Nome. The same
                // expression is used for sorting.
                var nomePessoa = "CASE WHEN pe.NomeFantasia IS NOT NULL AND pe.NomeFantasia <> '' THEN pe.NomeFantasia ELSE pe.Nome END";
                // The sort order matches the grouping, and the codes follow each name, so every
                // group's rows are adjacent. Agrupar depends on this because it compares only with
                // the previous row. Within a group, the newest order number comes first.
                sql += TipoAgrupamento == AgrupamentoProduto
                    ? $" ORDER BY pr.Descricao, r.CdProduto, {nomePessoa}, r.CdPessoa, r.NumeroPedido DESC"
                    : $" ORDER BY {nomePessoa}, r.CdPessoa, pr.Descricao, r.CdProduto, r.NumeroPedido DESC";
                // Each page holds 50 rows. The second page uses offset 50.
                sql += $" LIMIT 50 OFFSET {offset}";

                var linhas = await _dataService.Query<RelatorioProdutoPedido>(sql, parametros.ToArray());

                // Offset 0 starts a fresh list and a fresh grouping state. Later offsets append
                // and continue the open groups.
                if (offset == 0 || ProdutoPedidoList == null)
                {
                    _ultimoCabecalho = null;
                    _ultimoProduto = null;
                    ProdutoPedidoList = new MvxObservableCollection<ListItemRelatorio>(Agrupar(linhas));
                }
                else
                {
                    ProdutoPedidoList.AddRange(Agrupar(linhas));
                }

                return true;
            }
            catch (Exception)
            {
                // Any failure returns false and leaves the current list as it was.
                return false;
            }
        }

        /// <summary>
        /// By product, rows (P1,C1), (P1,C1), (P1,C2), (P2,C1) give: P1, C1 header, Cabecalho line,
        /// detail, detail, C2 header, Cabecalho line, detail, P2, C1 header, Cabecalho line,
        /// detail. By customer, the customer and product levels swap places.
        /// </summary>
        private List<ListItemRelatorio> Agrupar(List<RelatorioProdutoPedido> linhas)
        {
            var lista = new List<ListItemRelatorio>();
            var porProduto = TipoAgrupamento == AgrupamentoProduto;

            foreach (var r in linhas)
            {
                // Pessoa and Produto are built from the joined columns of the row, not loaded from
                // their tables.
                var pessoa = new Pessoa { CdPessoaExterno = r.CdPessoa, Nome = r.Nome, NomeFantasia = r.NomeFantasia };
                var produto = new Produto { CdProdutoExterno = r.CdProduto, Codigo = r.Codigo, Descricao = r.Descricao };

                if (porProduto)
                {
                    if (_ultimoProduto == null || _ultimoProduto.Produto.CdProdutoExterno != r.CdProduto)
                    {
                        _ultimoProduto = new LinhaItemRelatorio { Produto = produto, Tipo = 1 };
                        // A new product clears the customer, so the same customer under the next
                        // product gets a header again.
                        _ultimoCabecalho = null;
                        lista.Add(_ultimoProduto);
                    }

                    if (_ultimoCabecalho == null || _ultimoCabecalho.Pessoa.CdPessoaExterno != r.CdPessoa)
                    {
                        _ultimoCabecalho = new HeaderItemRelatorio { Pessoa = pessoa };
                        lista.Add(_ultimoCabecalho);
                        lista.Add(new LinhaItemRelatorio { Cabecalho = true, Tipo = 3 });
                    }
                }
                else
                {
                    if (_ultimoCabecalho == null || _ultimoCabecalho.Pessoa.CdPessoaExterno != r.CdPessoa)
                    {
                        _ultimoCabecalho = new HeaderItemRelatorio { Pessoa = pessoa };
                        // A new customer clears the product, so its first product always starts a
                        // new block.
                        _ultimoProduto = null;
                        lista.Add(_ultimoCabecalho);
                    }

                    if (_ultimoProduto == null || _ultimoProduto.Produto.CdProdutoExterno != r.CdProduto)
                    {
                        _ultimoProduto = new LinhaItemRelatorio { Produto = produto, Tipo = 1 };
                        lista.Add(_ultimoProduto);
                        lista.Add(new LinhaItemRelatorio { Cabecalho = true, Tipo = 3 });
                    }
                }

                // Every row adds one detail line with Tipo 3, whatever the grouping.
                lista.Add(new LinhaItemRelatorio
                {
                    Produto = produto,
                    Funcionario = new Funcionario { CdFuncionario = r.CdFuncionario, Nome = r.NomeFuncionario },
                    Data = r.DataMovimento,
                    NumeroPedido = r.NumeroPedido,
                    PrUnitario = r.PrUnitario,
                    Quantidade = r.Quantidade,
                    VlDesconto = r.VlDesconto,
                    Tipo = 3
                });
            }

            return lista;
        }

        public IMvxCommand AlternaFiltro => new MvxCommand(() => FiltroVisivel = !FiltroVisivel);

        /// <summary>
        /// A period change reloads from the first page.
        /// </summary>
        protected override Task AtualizarPeriodo() => BuscarDados(0);

        private Pedido FiltroPedido()
        {
            // The customer goes out as CdPessoaInterno, while the product goes out as
            // CdProdutoExterno.
            return new Pedido
            {
                ModoPesquisaRelProdutosPedido = true,
                CdPessoaFiltro = PessoaFiltro?.CdPessoaInterno ?? 0,
                CdProdutoFiltro = ProdutoFiltro?.CdProdutoExterno ?? 0,
                CdFuncionarioFiltro = FuncionarioFiltro?.CdFuncionario ?? 0,
                TipoAgrupamentoFiltro = TipoAgrupamento,
                DataInicioString = DataInicioString,
                DataFimString = DataFimString
            };
        }

        public IMvxCommand BuscaPessoa => new MvxCommand(() => NavigationService.Navigate<PessoaListViewModel, Pedido>(FiltroPedido()));

        public IMvxCommand BuscaFuncionario => new MvxCommand(() => NavigationService.Navigate<FuncionarioListViewModel, Pedido>(FiltroPedido()));

        /// <summary>
        /// The product picker receives the same filters in a Produto, with the dates in
        /// DataInicioFiltro and DataFimFiltro.
        /// </summary>
        public IMvxCommand BuscaProduto => new MvxCommand(() => NavigationService.Navigate<ProdutoListViewModel, Produto>(new Produto
        {
            ModoPesquisaRelProdutosPedido = true,
            CdPessoaFiltro = PessoaFiltro?.CdPessoaInterno ?? 0,
            CdProdutoFiltro = ProdutoFiltro?.CdProdutoExterno ?? 0,
            CdFuncionarioFiltro = FuncionarioFiltro?.CdFuncionario ?? 0,
            TipoAgrupamentoFiltro = TipoAgrupamento,
            DataInicioFiltro = DataInicioString,
            DataFimFiltro = DataFimString
        }));

        /// <summary>
        /// Clearing any filter reloads from the first page with the remaining filters.
        /// </summary>
        public IMvxCommand LimpaPessoa => new MvxCommand(async () =>
        {
            PessoaFiltro = null;
            await BuscarDados(0);
        });

        public IMvxCommand LimpaProduto => new MvxCommand(async () =>
        {
            ProdutoFiltro = null;
            await BuscarDados(0);
        });

        public IMvxCommand LimpaFuncionario => new MvxCommand(async () =>
        {
            FuncionarioFiltro = null;
            await BuscarDados(0);
        });

        public override void VoltarPressionado()
        {
            NavigationService.Navigate<HomeViewModel>();
        }
    }
}
