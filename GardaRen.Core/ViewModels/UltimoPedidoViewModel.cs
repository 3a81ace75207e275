/*
 * Loads the items of the customer's latest other order of the same kind into ItemUltimoPedidoList,
 * repriced at current product prices, and lets the user copy them into the current order. Inicio
 * stores the current order and the two parent view models, then runs the lookup. The CopiaProdutos
 * command checks the order, asks for confirmation and merges the items into Pedido.ItemPedidoList,
 * saving each change, then pushes the list to both parents and Global.ItensPedido. The back
 * prompts pick their wording from TrocaAtiva, OrdemCompraAtiva and Global.ExibeOrcamento.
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
	public class UltimoPedidoViewModel : BaseViewModel<Pedido>
	{
		private readonly IDataService<Pedido> _dataServicePedido;
		private readonly IDataService<ItemPedido> _dataServiceItemPedido;
		private readonly IDataService<Produto> _dataServiceProduto;
		private IDialogService _dialogService;
		private Pedido _pedido;
		private ItensPedidoViewModel _parentItensPedido;
		private PedidoViewModel _parentPedido;
		private MvxObservableCollection<ItemPedido> _itemUltimoPedidoList;
		private IUserDialogs _userDialogs;
		/// <summary>
		/// Call this before CopiaProdutos runs, since CopiarItens uses both parent view models. The
		/// fields are set before the lookup starts because the lookup reads Pedido.
		/// </summary>
		public async void Inicio(Pedido pedido, MvxObservableCollection<ItemPedido> itensPedido, PedidoViewModel parentPedido, ItensPedidoViewModel parentItensPedido)
		{
			_pedido = pedido;
			_parentItensPedido = parentItensPedido;
			_parentPedido = parentPedido;
			await BuscaUltimoPedidoPessoa();
		}
		public UltimoPedidoViewModel(IDataServiceFactory dataServiceFactory, IDialogService dialogService, IUserDialogs userDialogs, IMvxNavigationService navigationService)
			 : base(navigationService)
		{
			_dataServicePedido = dataServiceFactory.CreateFactory<Pedido>();
			_dataServiceItemPedido = dataServiceFactory.CreateFactory<ItemPedido>();
			_dataServiceProduto = dataServiceFactory.CreateFactory<Produto>();
			_dialogService = dialogService;
			_userDialogs = userDialogs;
		}
		public Pedido Pedido
		{
			get { return _pedido; }
			set
			{
				_pedido = value;
			}
		}
		public MvxObservableCollection<ItemPedido> ItemUltimoPedidoList
		{
			get { return _itemUltimoPedidoList; }
			set
			{
				_itemUltimoPedidoList = value;
				RaisePropertyChanged(() => ItemUltimoPedidoList);
			}
		}
		/// <summary>
		/// The list is replaced first, so any early return leaves an empty list rather than the
		/// previous one. Only a Situacao of 5 is looked up, the same value DoCopiaProdutos requires
		/// before copying.
		/// </summary>
		private async Task BuscaUltimoPedidoPessoa()
		{
			ItemUltimoPedidoList = new MvxObservableCollection<ItemPedido>();
			if (Pedido == null || Pedido.Pessoa == null)
			{
				return;
			}
			if (Pedido.Situacao != 5)
			{
				return;
			}
			try
			{
				// The subquery keeps the OrdemCompra flag of the current order, the same customer
				// and any order but this one. It picks the newest DtPedido, with the higher
				// CdPedidoInterno breaking ties. If nothing matches, it yields NULL, so no items
				// return. The placeholders bind in order: the customer code, then the current
				// order code.
				string filtroOrdemCompra = Pedido.OrdemCompra ? "OrdemCompra = 1 AND" : "OrdemCompra = 0 AND";
				string query = $@"
                    SELECT ip.* FROM ItemPedido ip                        
                    WHERE ip.CdPedido = (SELECT CdPedidoInterno FROM Pedido WHERE {filtroOrdemCompra} CdPessoa = ? AND CdPedidoInterno <> ? 
                    ORDER BY DtPedido DESC, CdPedidoInterno DESC LIMIT 1);";
				List<ItemPedido> itensPedido = await _dataServiceItemPedido.Query<ItemPedido>(query, Pedido.Pessoa.CdPessoaInterno, Pedido.CdPedidoInterno);
				if (itensPedido != null)
				{
					foreach (var item in itensPedido)
					{
						item.Produto = await _dataServiceProduto.Get(g => g.CdProdutoExterno == item.CdProduto);
						// The price paid last time is kept in PrUltimoPedido before PrUnitario is
						// overwritten. Copies then carry the current PrCompra for purchase orders,
						// or PrPraticado otherwise.
						item.PrUltimoPedido = item.PrUnitario;
						item.PrUnitario = Pedido?.OrdemCompra == true ? item.Produto.PrCompra : item.Produto.PrPraticado;
						ItemUltimoPedidoList.Add(item);
					}
				}
				// Stored on the order because DoCopiaProdutos and CopiarItens read the list from
				// Pedido, not from this view model.
				Pedido.ItemUltimoPedidoList = ItemUltimoPedidoList;
				Pedido.RaisePropertyChanged(nameof(Pedido.ItemUltimoPedidoList));
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		public override void VoltarPressionado()
		{
			// The checks run in order, so OrdemCompraAtiva overrides TrocaAtiva. The title
			// template then appends "s" to tipo.
			string tipo = "pedido";
			if (Pedido.TrocaAtiva)
			{
				tipo = Global.ExibeOrcamento ? "orçamento" : "troca";
			}
			if (Pedido.OrdemCompraAtiva)
			{
				tipo = "ordens de compra";
			}
			_dialogService.Alert("Quaisquer alterações não salvas serão perdidas.", $"Deseja voltar para a lista de {tipo}s?", "Sim", "Não", VoltarParaLista);
		}
		public override async Task<bool> PermiteSair()
		{
			// Precedence is purchase order, then exchange without budget display, then budget,
			// then order.
			string tipo = Pedido.TrocaAtiva && Global.ExibeOrcamento ? "Deseja sair do orçamento?" : "Deseja sair do pedido?";
			if (Pedido.TrocaAtiva && !Global.ExibeOrcamento) { tipo = "Deseja sair da troca?"; }
			if (Pedido.OrdemCompraAtiva) { tipo = "Deseja sair da ordem de compra?"; }
			return await _userDialogs.ConfirmAsync(new ConfirmConfig
			{
				CancelText = "Não",
				OkText = "Sim",
				Message = "Quaisquer alterações não salvas serão perdidas.",
				Title = tipo
			});

		}
		private void VoltarParaLista(object obj)
		{
			// The list view gets a fresh Pedido holding only the mode flags and search filters of
			// the current one.
			Global.OrigemPedido = true;
			NavigationService.Navigate<PedidoListViewModel, Pedido>(new Pedido
			{
				TrocaAtiva = _pedido.TrocaAtiva,
				OrdemCompraAtiva = _pedido.OrdemCompraAtiva,
				DataInicioString = _pedido.DataInicioString,
				DataFimString = _pedido.DataFimString,
				DescricaoPesquisaPessoa = _pedido.DescricaoPesquisaPessoa,
				ObsClienteJaInformada = _pedido.ObsClienteJaInformada
			});
		}
		public IMvxCommand CopiaProdutos
		{
			get
			{
				return new MvxCommand<EventArgs>(DoCopiaProdutos);
			}
		}

		/// <summary>
		/// The checks run in order: the order must have Situacao 5, the last-order list must be
		/// non-empty, and no item may have a zero price. Only then does the user confirm, and the
		/// copy runs on Yes.
		/// </summary>
		public async void DoCopiaProdutos(EventArgs e)
		{
			string complemento = Pedido.TrocaAtiva && Global.ExibeOrcamento ? "orçamento" : "pedido";
			if (Pedido.Situacao != 5)
			{
				if (Pedido.OrdemCompra)
				{
					_dialogService.Alert("Só é possível adicionar itens em ordens de compra abertas.", "Situação inválida", "Ok");
				}
				else
				{
					_dialogService.Alert($"Só é possível adicionar itens em {complemento}s abertos.", "Situação inválida", "Ok");
				}
				return;
			}
			if (Pedido.ItemUltimoPedidoList == null || Pedido.ItemUltimoPedidoList.Count == 0)
			{
				if (Pedido.OrdemCompra)
				{
					_dialogService.Alert("O cliente ainda não teve ordens de compra, ou a última ordem de compra não possui itens.", "Nenhum item para copiar", "Ok");
				}
				else
				{
					_dialogService.Alert($"O cliente ainda não teve {complemento}s, ou o último {complemento} não possui itens.", "Nenhum item para copiar", "Ok");
				}
				return;
			}
			// A single last-order item at 0 blocks the whole copy, even when every other item has
			// a price.
			if (Pedido.ItemUltimoPedidoList.Any(a => a.PrUnitario == Decimal.Zero))
			{
				_dialogService.Alert("Não é possível copiar, itens com preço unitário zerado.", "Informe o preço unitário", "Ok");
				return;
			}
			string complementoPergunta = Pedido.OrdemCompra ? "Deseja realmente copiar os itens da última ordem de compra?" : $"Deseja realmente copiar os itens do último {complemento}?";
			if (!await _userDialogs.ConfirmAsync(new ConfirmConfig
			{
				CancelText = "Não",
				OkText = "Sim",
				Message = complementoPergunta,
				Title = "Copiar itens?"
			})) { return; }
			await CopiarItens();
		}
		/// <summary>
		/// The order is inserted when CdPedidoInterno is 0. Otherwise it is updated, and an unset
		/// DtPedido becomes now. This happens before any item is built from Pedido.CdPedidoInterno.
		/// </summary>
		private async Task CopiarItens()
		{
			if (Pedido.ItemPedidoList == null)
			{
				Pedido.ItemPedidoList = new MvxObservableCollection<ItemPedido>();
			}
			if (Pedido.CdPedidoInterno == 0)
			{
				await _dataServicePedido.Insert(Pedido);
			}
			else
			{
				if (Pedido.DtPedido == DateTime.MinValue)
				{
					Pedido.DtPedido = DateTime.Now;
				}
				else
				{
					Pedido.DtPedido = Pedido.DtPedido;
				}
				await _dataServicePedido.Update(Pedido);
			}
			var itensNovos = new MvxObservableCollection<ItemPedido>();
			var saldoInvalido = false;
			// Lines with zero or negative quantity are never copied.
			foreach (var itemCopiar in Pedido.ItemUltimoPedidoList.Where(w => w.Quantidade > 0))
			{
				if (!Pedido.OrdemCompra && Global.NaoPermitirNegativarPedido)
				{
					var saldoEmPedidos = (await _dataServiceProduto.Query<Scalar>($@"
                                SELECT SUM(ip.Quantidade) AS ColDecimal 
                                FROM ItemPedido ip 
                                INNER JOIN pedido p ON p.CdPedidoInterno = ip.CdPedido AND p.Situacao > 4 AND p.CdPedidoInterno <> ?
                                WHERE ip.CdProduto = ?",
									_pedido.CdPedidoInterno, itemCopiar.Produto.CdProdutoExterno))?.FirstOrDefault();
					if (itemCopiar.Quantidade + (Pedido.ItemPedidoList.FirstOrDefault(f => f.CdProduto == itemCopiar.CdProduto)?.Quantidade ?? 0) + (saldoEmPedidos?.ColDecimal ?? 0) > itemCopiar.Produto.QuantidadeEstoque)
					{
						saldoInvalido = true;
						continue;
					}
				}
				// A product already on the order gets the copied quantity added, and its price and
				// discount overwritten. It is saved at once, so repeated copies accumulate
				// quantity.
				var itemExistente = Pedido.ItemPedidoList.FirstOrDefault(f => f.CdProduto == itemCopiar.CdProduto);
				if (itemExistente != null)
				{
					itemExistente.Quantidade += itemCopiar.Quantidade;
					itemExistente.PrUnitario = itemCopiar.PrUnitario;
					itemExistente.PercDesconto = itemCopiar.PercDesconto;
					await _dataServiceItemPedido.Update(itemExistente);
				}
				else
				{
					// Both item ids start at 0, and CdPedido points at the current order.
					// Observation, discount, table, values and employee codes come from the copied
					// line.
					var novoItem = new ItemPedido
					{
						CdFuncionario = itemCopiar.CdFuncionario,
						CdFuncionarioExclusao = itemCopiar.CdFuncionarioExclusao,
						CdItemPedidoExterno = 0,
						CdItemPedidoInterno = 0,
						CdPedido = Pedido.CdPedidoInterno,
						CdPedidoExterno = Pedido.CdPedidoExterno,
						CdProduto = itemCopiar.CdProduto,
						CdTabelaPrecoProduto = itemCopiar.CdTabelaPrecoProduto,
						Observacao = itemCopiar.Observacao,
						Pedido = Pedido,
						PercDesconto = itemCopiar.PercDesconto,
						Produto = itemCopiar.Produto,
						PrUnitario = itemCopiar.PrUnitario,
						Quantidade = itemCopiar.Quantidade,
						Saldo = itemCopiar.Saldo,
						ValorTotal = itemCopiar.ValorTotal,
						VlDescItemPed = itemCopiar.VlDescItemPed
					};
					itensNovos.Add(novoItem);
				}
			}
			// New lines are added and inserted only after the loop. So the existing-line lookups
			// inside the loop see just the lines present before this copy.
			foreach (var novoItem in itensNovos)
			{
				Pedido.ItemPedidoList.Add(novoItem);
				await _dataServiceItemPedido.Insert(novoItem);
			}
			// Both parents and Global.ItensPedido get the merged list, and the item list view is
			// restarted with it. Global gets a separate List, so later changes to the observable
			// collection do not show there.
			_parentPedido.ItemPedidoList = Pedido.ItemPedidoList;
			_parentItensPedido.Inicio(Pedido, Pedido.ItemPedidoList);
			Global.ItensPedido = new List<ItemPedido>(Pedido.ItemPedidoList);
			string complemento = Pedido.TrocaAtiva && Global.ExibeOrcamento ? "orçamento" : "pedido";
			// The partial-copy warning takes precedence over either success message.
			if (saldoInvalido == true)
			{
				_dialogService.Alert($"Alguns itens não foram copiados pois não há saldo em estoque suficiente.",
								   "Nem todos os itens foram copiados", "Ok");
			}
			else if (Pedido.OrdemCompra)
			{
				_dialogService.Alert($"Todos os itens foram copiados para a ordem de compra.",
								   "Itens copiados com sucesso", "Ok");
			}
			else
			{
				_dialogService.Alert($"Todos os itens foram copiados para o {complemento}.",
								   "Itens copiados com sucesso", "Ok");
			}
		}
	}
}
