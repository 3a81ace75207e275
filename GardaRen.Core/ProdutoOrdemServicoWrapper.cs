/*
 * Keeps the parent's list of products added to a service order in step with quantity and price
 * edits made on each product row. When QuantidadePedido changes, a zero removes the product's
 * entry, and a positive value either updates the existing entry or adds this product with its
 * addition price copied into PrVendaPedido. Price edits are copied to the listed entry only while
 * the quantity is positive, and both paths ask the parent to refresh TotalOrdemServico. The plus
 * and minus commands change the quantity, which feeds back into the same handler.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using GardaRen.Core.ViewModels;
using System.ComponentModel;
using System.Linq;

namespace GardaRen.Core
{
    public class ProdutoOrdemServicoWrapper
    {
        private readonly OrdemServico _ordemServico;
        private readonly ProdutoListaAdicaoOrdemServicoViewModel _parent;
        private readonly IDialogService _dialogService;
        private decimal _quantidadeOrdemServico = 0;
        private readonly IMvxNavigationService _navigationService;

        public Produto Produto { get; }

        public ProdutoOrdemServicoWrapper(Produto item, OrdemServico ordemServico, ProdutoListaAdicaoOrdemServicoViewModel parent, IDialogService dialogService, decimal qtOrdemServico, IMvxNavigationService navigationService)
        {
            Produto = item;
            _ordemServico = ordemServico;
            _parent = parent;
            _dialogService = dialogService;
            _quantidadeOrdemServico = qtOrdemServico;
            Produto.PropertyChanged += _produto_PropertyChanged;
            _navigationService = navigationService;
        }

        private void _produto_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "QuantidadePedido")
            {
                if (Produto.QuantidadePedido == 0)
                {
                    // Entries are matched by CdProdutoExterno; SingleOrDefault throws if the list
                    // holds two entries with the same code.
                    var produtoLista = _parent.ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == Produto.CdProdutoExterno);

                    if (produtoLista != null)
                    {
                        _parent.ProdutoAdicionadoLista.Remove(produtoLista);
                    }
                }
                else
                {
                    var produtoLista = _parent.ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == Produto.CdProdutoExterno);

                    if (produtoLista != null)
                    {
                        // An existing entry may be a different object from this Produto, so price
                        // and quantity are copied onto it.
                        produtoLista.PrVendaPedido = Produto.PrVendaPedidoAdicao;
                        produtoLista.QuantidadePedido = Produto.QuantidadePedido;
                    }
                    else
                    {
                        // A new entry is this same Produto instance, so its sale price is set from
                        // the addition price before it joins the list.
                        Produto.PrVendaPedido = Produto.PrVendaPedidoAdicao;
                        _parent.ProdutoAdicionadoLista.Add(Produto);
                    }
                }

                _parent.RaisePropertyChanged(() => _parent.TotalOrdemServico);
            }

            if (e.PropertyName == "PrVendaPedidoAdicao")
            {
                // A price edit on a product with no quantity changes nothing in the list, but the
                // total is still refreshed.
                if (Produto.QuantidadePedido > 0)
                {
                    var produtoLista = _parent.ProdutoAdicionadoLista.SingleOrDefault(s => s.CdProdutoExterno == Produto.CdProdutoExterno);

                    if (produtoLista != null)
                    {
                        produtoLista.PrVendaPedido = Produto.PrVendaPedidoAdicao;
                    }
                }

                _parent.RaisePropertyChanged(() => _parent.TotalOrdemServico);
            }
        }

        public IMvxCommand SomaClick
        {
            get
            {
                return new MvxCommand<ProdutoWrapper>(DoSomaClick);
            }
        }

        private void DoSomaClick(ProdutoWrapper obj)
        {
            // Raises QuantidadePedido, which adds or updates the product in the added list through
            // the handler above.
            Produto.QuantidadePedido += 1;
        }

        public IMvxCommand SubtraiClick
        {
            get
            {
                return new MvxCommand<ProdutoWrapper>(DoSubtraiClick);
            }
        }

        private void DoSubtraiClick(ProdutoWrapper obj)
        {
            // Quantity never goes below zero; reaching zero removes the product from the added
            // list.
            if (Produto.QuantidadePedido > 0)
            {
                Produto.QuantidadePedido -= 1;
            }
        }

        public IMvxCommand TouchImagemPreview
        {
            get
            {
                return new MvxCommand(DoImagemPreview);
            }
        }

        private void DoImagemPreview()
        {
            _dialogService.AlertImagem(Produto.ImagePath);
        }
    }
}
