/*
 * Edits the description shown for a service-order item without changing the product itself.
 * Prepare fills the field with the item's override, or with the product description when there is
 * none. Confirmar writes the override back to the item, raises the change notifications and closes
 * the view, while Cancelar and back just close it.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using GardaRen.Core.Models;

namespace GardaRen.Core.ViewModels
{
    public class EditTextOrdemServicoViewModel : BaseViewModel<ItemOrdemServico>
    {
        private ItemOrdemServico _itemOrdemServico;
        private string _descricao;

        public string Descricao
        {
            get => _descricao;
            set => RaiseAndSetIfChanged(ref _descricao, value);
        }

        public EditTextOrdemServicoViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public override void Prepare(ItemOrdemServico itemOrdemServico)
        {
            _itemOrdemServico = itemOrdemServico;
            Descricao = itemOrdemServico.DescricaoProdutoAlterada ?? itemOrdemServico.Produto?.Descricao;
            base.Prepare(itemOrdemServico);
        }

        public IMvxCommand Confirmar => new MvxCommand(DoConfirmar);

        private void DoConfirmar()
        {
            var descricao = string.IsNullOrWhiteSpace(Descricao) ? null : Descricao.Trim();
            // A blank entry, or one equal to the product description after trimming, stores null,
            // so no override is kept. For example, " Parafuso " on a product named "Parafuso"
            // clears the override. The comparison is case-sensitive.
            _itemOrdemServico.DescricaoProdutoAlterada = descricao == _itemOrdemServico.Produto?.Descricao ? null : descricao;
            // The item is flagged as changed on every confirmation, even when the text is
            // unchanged.
            _itemOrdemServico.DadosAlterados = true;
            _itemOrdemServico.RaisePropertyChanged(nameof(ItemOrdemServico.DescricaoProdutoAlterada));
            // NomeProduto is notified as well, because the list displays that name rather than the
            // override field.
            _itemOrdemServico.RaisePropertyChanged(nameof(ItemOrdemServico.NomeProduto));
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
