/*
 * Opens the app's SQLite database at the given file path. It first records the path in
 * Global.CaminhoBase and makes sure the folder exists. If a pending restore copy is waiting beside
 * the file, it swaps that copy in. It then opens an async connection and creates each listed model
 * table before returning the connection, so callers must await it before running any query.
 */
using System.IO;
using System.Threading.Tasks;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using SQLite;

namespace GardaRen.Core.Database
{
    public static class Database
    {
        // Abre o banco em caminhoBase (arquivo .db3), aplicando antes uma restauração pendente (<arquivo>restore)
        public static async Task<SQLiteAsyncConnection> Abrir(string caminhoBase)
        {
            // Stored before anything else so the path is known app-wide even if a later step
            // throws.
            Global.CaminhoBase = caminhoBase;
            // caminhoBase must include a folder part; the folder is created when missing and left
            // as it is when present.
            Directory.CreateDirectory(Path.GetDirectoryName(caminhoBase));

            // The restore name is the database path with "restore" appended directly, e.g.
            // /dados/app.db3 becomes /dados/app.db3restore.
            string restore = caminhoBase + "restore";
            if (File.Exists(restore))
            {
                // Copied before the connection opens, so the old file is not in use while it is
                // replaced; overwrite is on, and the delete that follows makes the restore apply
                // once.
                File.Copy(restore, caminhoBase, true);
                File.Delete(restore);
            }

            var db = new SQLiteAsyncConnection(caminhoBase);

            // sqlite-net creates each table only when it is missing and adds columns for new
            // properties, so running this at every start keeps an existing file in step with the
            // models.
            await db.CreateTableAsync<Configuracao>();
            await db.CreateTableAsync<Empresa>();
            await db.CreateTableAsync<EmpresaInscricoes>();
            await db.CreateTableAsync<HorarioFuncionamento>();
            await db.CreateTableAsync<Produto>();
            await db.CreateTableAsync<ImagemProduto>();
            await db.CreateTableAsync<Funcionario>();
            await db.CreateTableAsync<TabelaPreco>();
            await db.CreateTableAsync<TabelaPrecoProduto>();
            await db.CreateTableAsync<Acompanhamento>();
            await db.CreateTableAsync<ModoPreparo>();
            await db.CreateTableAsync<Email>();
            await db.CreateTableAsync<Cidade>();
            await db.CreateTableAsync<GrupoPessoa>();
            await db.CreateTableAsync<CondicaoPagamento>();
            await db.CreateTableAsync<FormaPagamento>();
            await db.CreateTableAsync<Comandas>();
            await db.CreateTableAsync<Ambiente>();
            await db.CreateTableAsync<SituacaoOrdemServico>();
            await db.CreateTableAsync<MovComissao>();
            await db.CreateTableAsync<MovCpr>();
            await db.CreateTableAsync<FornecProd>();
            await db.CreateTableAsync<RelatorioProdutoPedido>();
            await db.CreateTableAsync<TipoMovimento>();
            await db.CreateTableAsync<Veiculo>();
            await db.CreateTableAsync<Visita>();
            await db.CreateTableAsync<Pedido>();
            await db.CreateTableAsync<ItemPedido>();
            await db.CreateTableAsync<ItemAcompanhamento>();
            await db.CreateTableAsync<Pessoa>();
            await db.CreateTableAsync<OrdemServico>();
            await db.CreateTableAsync<ItemOrdemServico>();
            await db.CreateTableAsync<ItemDetalheOrdemServico>();
            await db.CreateTableAsync<ImagemOrdemServico>();
            await db.CreateTableAsync<ItemContagemEstoque>();
            await db.CreateTableAsync<DocumentoReferenciado>();
            await db.CreateTableAsync<Volume>();
            await db.CreateTableAsync<Copos>();
            await db.CreateTableAsync<PosCadastrados>();

            return db;
        }
    }
}
