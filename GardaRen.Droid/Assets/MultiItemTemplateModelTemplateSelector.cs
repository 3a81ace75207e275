using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace GardaRen.Droid.Assets
{
    // Escolhe o layout dos itens (lista, imagem, imagem horizontal) conforme Layout
    public class MultiItemTemplateModelTemplateSelector : IMvxTemplateSelector
    {
        public int Layout { get; set; }

        public int ItemTemplateId { get; set; }

        /// <summary>
        /// Every item gets the same view type, Layout, which also serves as the layout resource id
        /// below.
        /// </summary>
        public int GetItemViewType(object forItemObject) => Layout;

        public int GetItemLayoutId(int fromViewType) => fromViewType;
    }
}
