/*
 * Links a supplier to a product in a row keyed by its external code. FornecProdSincronizacao
 * mirrors the same three values in snake_case names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("FornecProd")]
    public class FornecProd
    {
        [PrimaryKey]
        public int CdFornecProdExterno { get; set; }
        public int CdPessoa { get; set; }
        public int CdProduto { get; set; }
    }

    public class FornecProdSincronizacao
    {
        public int cd_fornec_prod { get; set; }
        public int cd_pessoa { get; set; }
        public int cd_produto { get; set; }
    }
}
