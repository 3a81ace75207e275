/*
 * Runs a stock-count screen. It reloads counted items from local storage, newest first, each
 * paired with its product. It adds a product typed as a code, read by the barcode reader or picked
 * from the product list, after checking it exists, is active and has a valid quantity. An add
 * either merges into the entry for the same product or inserts a new entry, and in both cases the
 * list and storage change together. Sync uploads the counted items and then reloads the list. The
 * view supplies the FocoCodigo, FocoQuantidade and ScrollToTop callbacks so the view model can
 * move focus and scroll after each step.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using Acr.UserDialogs;
using System.Collections.Generic;

namespace GardaRen.Core.ViewModels
{
	/// <summary>
	/// Class ContagemEstoqueViewModel.
	/// </summary>
	/// <seealso cref="GardaRen.Core.ViewModels.BaseViewModel{GardaRen.Core.Models.Produto}" />
	/// <seealso cref="GardaRen.Core.Helpers.IBuscaLista" />
	public class ContagemEstoqueViewModel : BaseViewModel<Produto>, IBuscaLista
	{
		/// <summary>
		/// Kept so that Sincronizar can pass the factory on to the fetch service.
		/// </summary>
		readonly IDataServiceFactory _dataServiceFactory;
		readonly IMvxNavigationService _navigationService;
		readonly IDataService<Produto> _dataServiceProduto;
		readonly IDataService<ItemContagemEstoque> _dataServiceContagemEstoque;
		readonly IDataService<Configuracao> _dataServiceConfiguracao;
		readonly IDialogService _dialogService;
		readonly IUserDialogs _userDialogs;
		readonly IFetchDataService _fetchDataService;
		readonly IFileService _fileService;

		string _codigoProduto;
		decimal _quantidade;
		/// <summary>
		/// When true, an item is added as soon as a full code arrives (newline in the text or lost
		/// focus), and focus is not sent back to the code field after a failed lookup.
		/// </summary>
		bool _adicionarDireto;
        /// <summary>
        /// Set while InserirProduto is running, so a second add that arrives during its database
        /// awaits returns without doing anything.
        /// </summary>
        bool _inserindoProduto;

        MvxObservableCollection<ItemContagemEstoqueWrapper> _contagemEstoqueList;
		/// <summary>
		/// Configuration record loaded in Prepare and read by DoExibeLeitorBarras, so it stays null
		/// until that load finishes.
		/// </summary>
		Configuracao _config;

		public Action FocoCodigo { get; set; }
		public Action FocoQuantidade { get; set; }
		public Action ScrollToTop { get; set; }

		public string CodigoProduto
		{
			get { return _codigoProduto; }
			set => this.RaiseAndSetIfChanged(ref _codigoProduto, value);
		}

		public decimal Quantidade
		{
			get { return _quantidade; }
			set => this.RaiseAndSetIfChanged(ref _quantidade, value);
		}

		public bool AdicionarDireto
		{
			get { return _adicionarDireto; }
			set => this.RaiseAndSetIfChanged(ref _adicionarDireto, value);
		}

		public MvxObservableCollection<ItemContagemEstoqueWrapper> ContagemEstoqueList
		{
			get { return _contagemEstoqueList; }
			set => this.RaiseAndSetIfChanged(ref _contagemEstoqueList, value);
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ContagemEstoqueViewModel"/> class.
        /// </summary>
        /// <param name="dataServiceFactory">The data service factory.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="userDialogs">The user dialogs.</param>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="fetchDataService">The fetch data service.</param>
        /// <param name="fileService">The file service.</param>
        public ContagemEstoqueViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMvxNavigationService navigationService, IFetchDataService fetchDataService, IFileService fileService) : base(navigationService)
		{
			_dataServiceFactory = dataServiceFactory;
			_navigationService = navigationService;
			_dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
			_dataServiceContagemEstoque = dataServiceFactory.CreateFactory<ItemContagemEstoque>();
            _dataServiceConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
			_dialogService = dialogService;
			_userDialogs = userDialogs;
			_fetchDataService = fetchDataService;
			_fileService = fileService;
		}

        /// <summary>
        /// Because this is async void, callers cannot await it. It defaults Quantidade to 1,
        /// reloads the list, reads the configuration with key 1, and pre-fills CodigoProduto only
        /// after those awaits.
        /// </summary>
        public override async void Prepare(Produto produto)
        {
			Quantidade = 1;

			await BuscarDados(0);
			_config = await _dataServiceConfiguracao.Get(1);

			if (produto != null && !string.IsNullOrEmpty(produto.Codigo))
            {
				CodigoProduto = produto.Codigo;
            }

			base.Prepare();
        }

		/// <summary>
		/// Swaps in a new empty collection before loading, so an empty store leaves an empty list.
		/// Items are sorted by descending CdItemContagemEstoque to match the insert-at-top order
		/// used by InserirProduto. Any exception shows an alert, resets the list and returns false.
		/// The finally block hides the loading indicator on every path, including the early return.
		/// </summary>
		public async Task<bool> BuscarDados(int offset, CancellationToken cancellationToken = default(CancellationToken))
		{
			try
			{
				_userDialogs.Loading().Show();

				ContagemEstoqueList = new MvxObservableCollection<ItemContagemEstoqueWrapper>();

				var itensContados = await _dataServiceContagemEstoque.Get<ItemContagemEstoque>(null, null, null, null, true) as List<ItemContagemEstoque>;

				if (itensContados == null || itensContados.Count == 0)
					return true;

				foreach (var itemContado in itensContados.OrderByDescending(o => o.CdItemContagemEstoque))
				{
					// One product query per counted item, matching the item's CdProduto against
					// the product's CdProdutoExterno.
					itemContado.Produto = await _dataServiceProduto.Get(g => g.CdProdutoExterno == itemContado.CdProduto);
					ContagemEstoqueList.Add(new ItemContagemEstoqueWrapper(itemContado, this, _dialogService));
				}

				return true;
			}
			catch
			{
				_dialogService.Alert(message: "Erro ao buscar itens contados", title: "Problemas ao buscar registros");
				ContagemEstoqueList = new MvxObservableCollection<ItemContagemEstoqueWrapper>();

				return false;
			}
			finally
			{
				_userDialogs.Loading().Hide();
			}
		}

		public IMvxCommand LimpaCodigoProduto => new MvxCommand<EventArgs>(DoLimpaCodigoProduto);
		public void DoLimpaCodigoProduto(EventArgs e)
		{
			CodigoProduto = string.Empty;
		}

		public MvxCommand AdicionarProduto => new MvxCommand(async () => await DoAdicionarProduto());
		/// <summary>
		/// Looks the code up first as Codigo, then as CodigoBarras if Global.LiberaCodigoBarras is
		/// set, then as EanTrib if Global.InserirEanTrib is set. Each later lookup runs only when
		/// the earlier ones found nothing.
		/// </summary>
		public async Task DoAdicionarProduto()
		{
			if (string.IsNullOrEmpty(CodigoProduto))
			{
				_dialogService.Alert(message: "Informe o código do produto para inserir.", title: "Código não informado");
				return;
			}

			if (Quantidade <= 0)
			{
				_dialogService.Alert(message: "Informe uma quantidade maior que zero para inserir.", title: "Informe a quantidade");
				return;
			}

			var sql = "SELECT * FROM Produto WHERE Codigo = ?";
			var resultado = await _dataServiceProduto.Query<Produto>(sql, CodigoProduto);
			// SingleOrDefault throws if more than one product has this code, and nothing in this
			// method catches that exception.
			var produto = resultado.SingleOrDefault();

			if (produto == null)
			{
				if (Global.LiberaCodigoBarras)
				{
					sql = "SELECT * FROM Produto WHERE CodigoBarras = ?";
					resultado = await _dataServiceProduto.Query<Produto>(sql, CodigoProduto);
					produto = resultado.SingleOrDefault();
				}

				if (produto == null && Global.InserirEanTrib)
				{
					sql = "SELECT * FROM Produto WHERE EanTrib = ?";
					var resultados = (await _dataServiceProduto.Query<Produto>(sql, CodigoProduto)).ToList();

					// With zero EAN Trib matches the product stays null and falls through to "not
					// found". With one match that product is used. With two or more the method
					// alerts and returns without clearing the code.
					if (resultados != null && resultados.Count > 0)
					{
						if (resultados.Count == 1)
						{
							produto = resultados.First();
						}
						else
						{
							_dialogService.Alert(message: "Múltiplos produtos cadastrados com o mesmo EAN Trib.", title: "Produto inválido");
							return;
						}
					}
				}

				// A failed lookup clears the code. Focus returns to the code field only when not
				// in direct-add mode, where the next scan triggers the add anyway.
				if (produto == null)
				{
					_dialogService.Alert(message: "Produto não localizado com o código informado.", title: "Produto não encontrado");
					CodigoProduto = string.Empty;
					if (!AdicionarDireto)
						FocoCodigo?.Invoke();

					return;
				}
			}

			// A Situacao of 0 is treated as inactive, and the product is rejected the same way as
			// an unknown code.
			if (produto.Situacao == 0)
			{
				_dialogService.Alert(message: "O produto está com a situação inativo", title: "Produto inativo");
				CodigoProduto = string.Empty;
				if (!AdicionarDireto)
					FocoCodigo?.Invoke();

				return;
			}

			await InserirProduto(produto);
		}

		/// <summary>
		/// Merges by product: an existing entry whose CdProduto equals the product's
		/// CdProdutoExterno gets Quantidade added to it. For example, 3 counted plus Quantidade 2
		/// gives 5; that value is written to the stored record and the entry moves to index 0. A
		/// new entry is inserted at index 0 and then stored. The input is reset only when one of
		/// these branches completes; exceptions still clear the guard through the finally block.
		/// </summary>
		private async Task InserirProduto(Produto produto)
		{
			if (_inserindoProduto)
				return;

			_inserindoProduto = true;

			try
			{
            if (ContagemEstoqueList == null)
                ContagemEstoqueList = new MvxObservableCollection<ItemContagemEstoqueWrapper>();

            if (ContagemEstoqueList.Any(a => a.ItemContagemEstoque != null && a.ItemContagemEstoque.CdProduto == produto.CdProdutoExterno))
			{
				var itemContagem = ContagemEstoqueList.SingleOrDefault(s => s.ItemContagemEstoque.CdProduto == produto.CdProdutoExterno);

				itemContagem.ItemContagemEstoque.Quantidade += Quantidade;
				// The quantity changed on the inner model rather than through a bound property, so
				// the change notification is raised by hand.
				itemContagem.ItemContagemEstoque.RaisePropertyChanged(nameof(itemContagem.ItemContagemEstoque.Quantidade));
                // Re-reads the stored record by product key and copies the summed quantity onto it
                // before updating.
                var registroNoBanco = await _dataServiceContagemEstoque.Get(g => g.CdProduto == produto.CdProdutoExterno);
				registroNoBanco.Quantidade = itemContagem.ItemContagemEstoque.Quantidade;
				await _dataServiceContagemEstoque.Update(registroNoBanco);

				ContagemEstoqueList.Move(ContagemEstoqueList.IndexOf(itemContagem), 0);
			}
			else
			{
				var itemContado = new ItemContagemEstoque()
				{
					CdFuncionario = Global.CdVendedor,
					CdProduto = produto.CdProdutoExterno,
					Produto = produto,
					Quantidade = Quantidade,
				};

				var wrapper = new ItemContagemEstoqueWrapper(itemContado, this, _dialogService);
				// The entry goes into the list before the database insert is awaited, so the
				// screen shows it at once.
				ContagemEstoqueList.Insert(0, wrapper);

				await _dataServiceContagemEstoque.Insert(itemContado);
			}

			Quantidade = 1;
			CodigoProduto = string.Empty;
			FocoCodigo?.Invoke();
			ScrollToTop?.Invoke();
			}
			finally
			{
				_inserindoProduto = false;
			}
        }

        /// <summary>
        /// Deletes only the stored record that matches the item's product key. ContagemEstoqueList
        /// is not changed here.
        /// </summary>
        public async void ExcluirItem(ItemContagemEstoqueWrapper item)
        {
            var pedidoProduto = await _dataServiceContagemEstoque.Get(g => g.CdProduto == item.ItemContagemEstoque.Produto.CdProdutoExterno);

            if (pedidoProduto != null)
            {
                await _dataServiceContagemEstoque.Delete(pedidoProduto);
            }
        }

        /// <summary>
        /// The back action asks for confirmation, and only the OK button calls VoltarParaHome.
        /// </summary>
        public override void VoltarPressionado()
		{
			_dialogService.Alert(message: "Deseja realmente sair e voltar para a tela principal?",
								 title: "Voltar para a tela principal?",
								 okbtnText: "Sim",
								 cancelBtnText: "Não",
								 eventoOk: VoltarParaHome);
		}

		public void VoltarParaHome(object obj)
		{
			NavigationService.Navigate<HomeViewModel>();
		}

		public IMvxCommand ExibeLeitorBarras => new MvxCommand(async () => await DoExibeLeitorBarras());
		/// <summary>
		/// Configures the reader through the Produto it passes in. Scanned products come back
		/// through DoCallbackLeitorBarras. The reader stays open when the configuration asks for it
		/// or when in direct-add mode. This reads _config, so Prepare must have finished loading
		/// it.
		/// </summary>
		public async Task DoExibeLeitorBarras()
		{
			await NavigationService.Navigate<LeitorBarrasViewModel, Produto>(new Produto()
			{
				CallbackLeitorBarras = async p => await DoCallbackLeitorBarras(p),
				OrdemCompra = false,
				AddProdutoDireto = AdicionarDireto,
				ManterLeitorAberto = _config.ManterLeitorBarrasAbertoPedAndroid || AdicionarDireto,
				IsContagemEstoque = true,
			});
		}

		public IMvxCommand AbreListaProdutos => new MvxCommand(DoAbreListaProdutos);
		public void DoAbreListaProdutos()
		{
			var produto = new Produto()
			{
				IsContagemEstoque = true
			};
			NavigationService.Navigate<ProdutoListViewModel,Produto>(produto);
		}

		/// <summary>
		/// Validates the quantity chosen in the reader. Zero is rejected. A fractional quantity is
		/// rejected unless FracionaUnidade is set: for example 1.5 % 1 = 0.5 is rejected, while 2.0
		/// % 1 = 0 passes. Alerts are shown on the main thread. The received product is passed to
		/// InserirProduto as it is, and it is marked AdicionadoPeloLeitor once that call returns.
		/// </summary>
		public async Task DoCallbackLeitorBarras(Produto produto)
		{
			if (produto == null)
				return;

			if (produto.QuantidadePedido == 0)
			{
				InvokeOnMainThread(() =>
				{
					_dialogService.Alert("A quantidade deve ser maior do que zero.", "Quantidade inválida", "OK");
					return;
				});
				return;
			}

			if (!produto.FracionaUnidade && (produto.QuantidadePedido % 1) != 0)
			{
				InvokeOnMainThread(() =>
				{
					_dialogService.Alert("A quantidade não pode ser fracionada para este produto.", "Quantidade inválida", "OK");
					return;
				});
				return;
			}

			Quantidade = produto.QuantidadePedido;

			await InserirProduto(produto);

			produto.AdicionadoPeloLeitor = true;
		}

		public MvxCommand Sincroniza => new MvxCommand(async () => await DoSincroniza());

		/// <summary>
		/// Runs only with a non-empty list and after the user confirms. An empty or null result
		/// from Sincronizar means every item was synced, and any other text is shown as the error.
		/// The list is reloaded from storage in both cases.
		/// </summary>
		async Task DoSincroniza()
		{
			if (ContagemEstoqueList == null || ContagemEstoqueList.Count == 0)
			{
				_dialogService.Alert("Nenhum item contado para a sincronização", "Nenhum item contado");
				return;
			}
                
			var confirmado = await _userDialogs.ConfirmAsync(new ConfirmConfig
			{
				Message = "Deseja realmente iniciar a sincronização dos produtos contados?",
				OkText = "Sim",
				CancelText = "Não",
				Title = "Sincronizar produtos?",
			});

			if (!confirmado)
				return;

			var retorno = await Sincronizar();

			if (string.IsNullOrEmpty(retorno))
				_dialogService.Alert("Todos os produtos foram sincronizados", "Sincronização finalizada");
			else
				_dialogService.Alert(retorno, "Problemas na sincronização");
            
			await BuscarDados(0);
		}

		async Task<string> Sincronizar()
		{
			var progressDialogArquivos = _userDialogs.Progress("Sincronizando");
			progressDialogArquivos.Show();

			// The progress dialog is handed to the fetch service so it can report progress while
			// it uploads.
			var retorno = await _fetchDataService.SincronizarContagemEstoque(_dataServiceFactory, progressDialogArquivos, _fileService);

			progressDialogArquivos.Hide();

			return retorno;
		}

		/// <summary>
		/// Lost focus triggers an add only in direct-add mode and only when a code has been
		/// entered.
		/// </summary>
		public async Task DoBuscaCodigoProdutoLostFocus()
		{
			if (!AdicionarDireto)
				return;

			if (string.IsNullOrEmpty(CodigoProduto))
				return;

			await DoAdicionarProduto();
		}

		/// <summary>
		/// Acts only once the text contains a newline, either a real one or a literal backslash-n
		/// as some scanners send. For example, "7891234\r\n" becomes "7891234". The code is cleared
		/// and a change raised before the cleaned value is set, so the bound field is refreshed
		/// with the cleaned text. The item is then added directly, or focus moves to the quantity
		/// field.
		/// </summary>
		public async Task DoBuscaCodigoProdutoTextChange(string codigo)
		{
			if (string.IsNullOrEmpty(codigo))
				return;

			if (codigo.Contains("\n") || codigo.Contains("\\n"))
			{
				var codigoBarras = codigo.Replace("\\n", "").Replace("\n", "").Replace("\r", "");
				CodigoProduto = string.Empty;
				RaisePropertyChanged(() => CodigoProduto);
				CodigoProduto = codigoBarras;

				if (AdicionarDireto)
					await DoAdicionarProduto();
				else
					FocoQuantidade?.Invoke();
			}
		}
	}
}
