/*
 * Plain product subgroup with an id and a description, and no table mapping.
 */
namespace GardaRen.Core.Models
{
    public class SubgrupoProduto
    {
        public int CdSubgrupoProduto { get; set; }
        public string Descricao { get; set; }
    }
}
