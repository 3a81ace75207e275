/*
 * Edits the description shown for an order item. Prepare pre-fills the field with the current
 * override or the product description, and Confirmar stores the trimmed text as an override before
 * closing, while Cancelar and back just close.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Models;

namespace GardaRen.Core.ViewModels
{
    public class EditTextPedidoViewModel : BaseViewModel<ItemPedido>
    {
        private ItemPedido _itemPedido;
        private string _descricao;

        public string Descricao
        {
            get => _descricao;
            set => RaiseAndSetIfChanged(ref _descricao, value);
        }

        public EditTextPedidoViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public override void Prepare(ItemPedido itemPedido)
        {
            _itemPedido = itemPedido;
            Descricao = itemPedido.DescricaoProdutoAlterada ?? itemPedido.Produto?.Descricao;
            base.Prepare(itemPedido);
        }

        public IMvxCommand Confirmar => new MvxCommand(DoConfirmar);

        private void DoConfirmar()
        {
            var descricao = string.IsNullOrWhiteSpace(Descricao) ? null : Descricao.Trim();
            // Blank text, or text equal to the product description after trimming, clears the
            // override to null, so "Caneta" on a product named "Caneta" stores nothing. The
            // comparison is case-sensitive.
            _itemPedido.DescricaoProdutoAlterada = descricao == _itemPedido.Produto?.Descricao ? null : descricao;
            _itemPedido.RaisePropertyChanged(nameof(ItemPedido.DescricaoProdutoAlterada));
            // Notifies NomeProduto as well, so bindings that show the resolved name refresh along
            // with the override.
            _itemPedido.RaisePropertyChanged(nameof(ItemPedido.NomeProduto));
            Fechar();
        }

        public IMvxCommand Cancelar => new MvxCommand(Fechar);

        private void Fechar()
        {
            NavigationService.Close(this);
        }

        public override void VoltarPressionado()
        {
            Fechar();
        }
    }
}
