using Acr.UserDialogs;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using Sender.ApiPos;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {
        /// <summary>
        /// Upserts price tables keyed by the pair (CdTabelaPreco, CdGrupoTabelaPreco), then deletes
        /// every local table not seen in this run.
        /// </summary>
        private async Task SincronizarTabelaPrecos(string url, IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nPreços";
            }
            var idsExistentes = new List<int>();
            var dsTabelaPreco = dataServiceFactory.CreateFactory<TabelaPreco>();
            var listaTabelaPreco = await FetchData<TabelaPreco>(url + "tabela_preco_tablet");
            var inputEnd = listaTabelaPreco.Count;

            for (int pos = 0; pos < inputEnd; pos++)
            {
                var registro = listaTabelaPreco[pos];

                var tabelaExistente = await dsTabelaPreco.Get<TabelaPreco>(w => w.CdTabelaPreco == registro.CdTabelaPreco && w.CdGrupoTabelaPreco == registro.CdGrupoTabelaPreco);

                if (tabelaExistente?.Count > 0)
                {
                    // The server row carries no local key, so the existing internal key is copied
                    // in to make Update hit the stored row.
                    registro.CdTabelaPrecoInterno = tabelaExistente.FirstOrDefault().CdTabelaPrecoInterno;
                    await dsTabelaPreco.Update(registro);
                    idsExistentes.Add(registro.CdTabelaPrecoInterno);
                }
                else
                {
                    await dsTabelaPreco.Insert(registro);
                    idsExistentes.Add(registro.CdTabelaPrecoInterno);
                }

                // Maps the loop position linearly onto the progress range. For example, with
                // outputStart 10, outputEnd 20, inputStart 0 and 50 records, pos 25 gives 10 + (10
                // / 50) * 25 = 15. The cast below truncates, so 15.8 would show as 15.
                var newPos = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                if (pDialog != null)
                {
                    if (newPos != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)newPos;
                    }
                }
            }

            // An empty server list skips the delete, so an empty answer never clears the table.
            if (idsExistentes.Count > 0)
            {
                // Ids are written straight into the SQL as a list. For example, [3, 7] becomes NOT
                // IN (3,7).
                var deleteQuery = $"DELETE FROM TabelaPreco WHERE CdTabelaPrecoInterno NOT IN ({string.Join(",", idsExistentes)});";
                await dsTabelaPreco.Execute(deleteQuery);
            }
        }

        /// <summary>
        /// Same upsert-then-prune pattern as the price tables, but keyed only by
        /// CdTabelaPrecoProduto.
        /// </summary>
        private async Task SincronizarTabelaPrecoProdutos(string url, IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nPreços";
            }
            var idsExistentes = new List<int>();
            var dsTabelaPreco = dataServiceFactory.CreateFactory<TabelaPrecoProduto>();
            var listaTabelaPreco = await FetchData<TabelaPrecoProduto>(url + "tabela_preco_produto_tablet");
            var inputEnd = listaTabelaPreco.Count;

            for (int pos = 0; pos < inputEnd; pos++)
            {
                var registro = listaTabelaPreco[pos];

                var existente = await dsTabelaPreco.Get(registro.CdTabelaPrecoProduto);

                if (existente != null)
                {
                    await dsTabelaPreco.Update(registro);
                }
                else
                {
                    await dsTabelaPreco.Insert(registro);
                }
                idsExistentes.Add(registro.CdTabelaPrecoProduto);

                var newPos = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                if (pDialog != null)
                {
                    if (newPos != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)newPos;
                    }
                }
            }

            if (idsExistentes.Count > 0)
            {
                var deleteQuery = $"DELETE FROM TabelaPrecoProduto WHERE CdTabelaPrecoProduto NOT IN ({string.Join(",", idsExistentes)});";
                await dsTabelaPreco.Execute(deleteQuery);
            }
        }

        /// <summary>
        /// Runs in two phases, accompaniments and then modo de preparo. Each phase keeps its own id
        /// list and prune step.
        /// </summary>
        private async Task SincronizarAcompanhamentosModoPreparo(string url, IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nAcompanhamentos";
            }
            var idsExistentes = new List<int>();
            var dsAcompanhamento = dataServiceFactory.CreateFactory<Acompanhamento>();
            var listaAcompanhamentosServidor = await FetchData<Acompanhamento>(url + "acompanhamento_tablet");
            var listaAcompanhamentosLocal = await dsAcompanhamento.Get<Acompanhamento>(null);
            var inputEnd = listaAcompanhamentosServidor.Count;

            for (int pos = 0; pos < inputEnd; pos++)
            {
                var registro = listaAcompanhamentosServidor[pos];
                // SingleOrDefault throws if two local rows share the same CdAcompanhamento.
                var acompanhamento = listaAcompanhamentosLocal?.Where(w => w.CdAcompanhamento == registro.CdAcompanhamento).SingleOrDefault();
                if (acompanhamento != null)
                {
                    // An existing accompaniment is rewritten only when its description or value
                    // changed. Its id is still recorded below, so it survives the prune.
                    if (registro.Descricao != acompanhamento.Descricao || registro.Valor != acompanhamento.Valor)
                    {
                        await dsAcompanhamento.Update(registro);
                    }
                }
                else
                {
                    await dsAcompanhamento.Insert(registro);
                }
                idsExistentes.Add(registro.CdAcompanhamento);

                var newPos = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                if (pDialog != null)
                {
                    if (newPos != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)newPos;
                    }
                }
            }

            if (idsExistentes.Count > 0)
            {
                var deleteQuery = $"DELETE FROM Acompanhamento WHERE CdAcompanhamento NOT IN ({string.Join(",", idsExistentes)});";
                await dsAcompanhamento.Execute(deleteQuery);
            }

            // Atualizar o progresso
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputEnd;
                pDialog.Title = "Sincronizando\nAcompanhamentos";
            }
            // The second phase moves progress from where the first ended up to 26. inputStart is
            // reused unchanged.
            outputStart = outputEnd;
            outputEnd = 26;

            idsExistentes = new List<int>();
            var dsModoPreparo = dataServiceFactory.CreateFactory<ModoPreparo>();
            var listaModoPreparo = await FetchData<ModoPreparo>(url + "modo_preparo_tablet");
            inputEnd = listaModoPreparo.Count;

            for (int pos = 0; pos < inputEnd; pos++)
            {
                var registro = listaModoPreparo[pos];

                var existente = await dsModoPreparo.Get(registro.CdModoPreparo);

                if (existente != null)
                {
                    await dsModoPreparo.Update(registro);
                }
                else
                {
                    await dsModoPreparo.Insert(registro);
                }
                idsExistentes.Add(registro.CdModoPreparo);

                var newPos = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                if (pDialog != null)
                {
                    if (newPos != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)newPos;
                    }
                }
            }

            if (idsExistentes.Count > 0)
            {
                var deleteQuery = $"DELETE FROM ModoPreparo WHERE CdModoPreparo NOT IN ({string.Join(",", idsExistentes)});";
                await dsModoPreparo.Execute(deleteQuery);
            }
        }

        /// <summary>
        /// First pulls visits from the server, then pushes every local visit still marked unsynced.
        /// Any exception ends the whole sync without reaching the caller.
        /// </summary>
        private async Task SincronizarVisita(string url, string stringPesquisa, IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart)
        {
            try
            {
                if (pDialog != null)
                {
                    pDialog.PercentComplete = (int)outputStart;
                    pDialog.Title = "Sincronizando\nVisita";
                }
                var dsVisita = dataServiceFactory.CreateFactory<Visita>();
                var dsPessoa = dataServiceFactory.CreateFactory<Pessoa>();
                var listaVisita = await FetchData<Visita>(url + "visita_tablet" + stringPesquisa);
                var inputEnd = listaVisita.Count;

                for (int pos = 0; pos < inputEnd; pos++)
                {
                    var registro = listaVisita[pos];

                    // Rows that come from the server are stored as already synced.
                    registro.Sincronizado = true;

                    var visita = await dsVisita.Get<Visita>(prop => prop.CdVisitaExterno == registro.CdVisitaExterno);
                    var pessoa = await dsPessoa.Get<Pessoa>(prop => prop.CdPessoaExterno == registro.CdPessoa);
                    // Swaps the server person code for the local internal key. It stays 0 when
                    // that person is not stored locally.
                    registro.CdPessoa = pessoa.FirstOrDefault()?.CdPessoaInterno ?? 0;
                    if (visita == null || visita.Count == 0)
                    {
                        await dsVisita.Insert(registro);
                    }
                    else
                    {
                        // A local visit is overwritten only if it was already synced or is still
                        // Agendado. Otherwise the local row, with its unsent changes, is kept as
                        // is.
                        if (visita[0].Sincronizado || visita[0].Situacao == (int)Models.Enums.Situacao.Agendado) // visita[0].Situacao é o estado atual do app(banco de dados) e registro.Situacao é vindo do server
                        {
                            registro.CdVisitaInterno = visita[0].CdVisitaInterno;
                            await dsVisita.Update(registro);
                        }
                    }

                    var newPos = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                    if (pDialog != null)
                    {
                        if (newPos != pDialog.PercentComplete)
                        {
                            pDialog.PercentComplete = (int)newPos;
                        }
                    }
                }

                // Atualizar o progresso
                outputStart = outputEnd;
                // The push phase moves progress toward 95.
                outputEnd = 95;

                // Re-reads after the pull, so this list holds only visits the pull did not mark as
                // synced.
                listaVisita = await dsVisita.Get<Visita>(p => p.Sincronizado == false);

                for (int i = 0; i < listaVisita.Count; i++)
                {
                    var visitaPendente = listaVisita[i];

                    // An external code of 0 means the visit has never reached the server.
                    if (visitaPendente.CdVisitaExterno == 0)
                    {
                        await SincronizarVisitaNova(visitaPendente, url, dsVisita, dsPessoa);
                    }
                    else
                    {
                        await SincronizarVisitaExistente(visitaPendente, url, dsVisita, dsPessoa);
                    }

                    var newPos = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (i - inputStart);
                    if (pDialog != null)
                    {
                        if (newPos != pDialog.PercentComplete)
                        {
                            pDialog.PercentComplete = (int)newPos;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pulls report rows in pages of 1000 until an empty page comes back. It then deletes local
        /// rows whose ids the server no longer lists.
        /// </summary>
        private async Task SincronizarRelatorioProdutosPedido(string url, string stringPesquisa, IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart)
        {
            try
            {
                if (pDialog != null)
                {
                    pDialog.PercentComplete = (int)outputStart;
                    pDialog.Title = "Sincronizando\nProdutos em Pedido";
                }

                var dsProdutoPedido = dataServiceFactory.CreateFactory<RelatorioProdutoPedido>();
                int limit = 1000, offset = 0;

                // Primeiro, faz pull de dados em lotes
                IList<RelatorioProdutoPedido> listaProdutosPedido;

                do
                {
                    // Paging parameters are appended with &, so stringPesquisa has to open the
                    // query string itself.
                    listaProdutosPedido = await FetchData<RelatorioProdutoPedido>(url + "relatorio_pedido_tablet" + stringPesquisa + $"&limit={limit}&offset={offset}");
                    var inputEnd = listaProdutosPedido.Count;

                    for (int pos = 0; pos < inputEnd; pos++)
                    {
                        var registro = listaProdutosPedido[pos];

                        var produto = await dsProdutoPedido.Get(registro.CdRelatorioProdutoPedido);

                        if (produto == null)
                        {
                            await dsProdutoPedido.Insert(registro);
                        }
                        else
                        {
                            await dsProdutoPedido.Update(registro);
                        }

                        var newPos = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                        if (pDialog != null && newPos != pDialog.PercentComplete)
                        {
                            pDialog.PercentComplete = (int)newPos;
                        }
                    }

                    // Offsets go 0, 1000, 2000 and so on. The loop stops only after an empty page,
                    // so there is always one extra request.
                    offset += limit;
                } while (listaProdutosPedido?.Count > 0);

                // Depois, verifica se há itens para serem excluídos
                listaProdutosPedido = null;

                // Fetches only the ids, without stringPesquisa, so the comparison covers every row
                // on the server.
                var listaProdutosPedidoServidor = await FetchData<RelatorioProdutoPedido>(url + "relatorio_pedido_tablet?select=CdRelatorioProdutoPedido");

                // Reads local ids only, enough for the set difference below.
                var query = await dsProdutoPedido.Query<RelatorioProdutoPedido>("SELECT CdRelatorioProdutoPedido FROM RelatorioProdutoPedido");

                var idsParaDeletar = query.Select(s => s.CdRelatorioProdutoPedido)
                                        .Except(listaProdutosPedidoServidor.Select(s => s.CdRelatorioProdutoPedido))
                                        .ToList();

                if (idsParaDeletar.Count == 0)
                    return;

                // Excluir os RelatorioProdutoPedido que não existem no servidor
                var deleteQuery = $"DELETE FROM RelatorioProdutoPedido WHERE CdRelatorioProdutoPedido IN ({ string.Join(",", idsParaDeletar)});";
                await dsProdutoPedido.Execute(deleteQuery);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Upserts products for a single company only, using CdEmpresa 1 when config is null.
        /// </summary>
        private async Task SincronizarProdutos(string url, IDataService<Produto> dsProduto, Configuracao config, IProgressDialog pDialog, IFileService fileService, float outputStart, float outputEnd, float inputStart, string stringPesquisa)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nProduto";
            }

            var listaProduto = await FetchData<Produto>(url + "produto_tablet" + stringPesquisa);
            listaProduto = listaProduto.Where(w => w.CdEmpresa == (config?.CdEmpresa ?? 1)).ToList();

            var inputEnd = listaProduto.Count;
            for (int pos = 0; pos < inputEnd; pos++)
            {
                var registro = listaProduto[pos];

                // Na Tipo de pedido de delivery veio adicionado os produtos do tipo 5, parece ser de delivery, com esse tipo trazendo milhares de items  pode prejudicar a performance                
                if (Global.TipoPedido != TipoPedido.OrdemServico && registro.ProdutoEspecifico == (int)Models.Enums.ProdutoEspecifico.Delivery)
                {
                    continue;
                }

                var produto = await dsProduto.Get(registro.CdProdutoExterno);

                if (produto == null)
                {
                    // New products start with the placeholder image. SincronizarImagens replaces
                    // it when an image is downloaded.
                    registro.NomeImagem = "semimagem.png";
                    await dsProduto.Insert(registro);
                }
                else
                {
                    // The stored image name is kept only if one exists and the server still says
                    // the product has an image. Otherwise it falls back to the placeholder.
                    registro.NomeImagem = string.IsNullOrWhiteSpace(produto.NomeImagem) || !registro.PossuiImagem ? "semimagem.png" : produto.NomeImagem;
                    await dsProduto.Update(registro);
                }

                var newPos = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                if (pDialog != null)
                {
                    if (newPos != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)newPos;
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when Global.ExibeImagem is set. It pages through images 30 at a time and saves
        /// each one as "&lt;CdProduto&gt;.jpg".
        /// </summary>
        private async Task SincronizarImagens(string url, IDataService<Produto> dsProduto, IProgressDialog pDialog, IFileService fileService, float outputStart, float outputEnd, float inputStart, string stringPesquisa)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = Global.ExibeImagem ? "Sincronizando\nImagem" : "Sincronizando\nFuncionário";
            }

            if (Global.ExibeImagem)
            {
                var limit = 30;
                var offset = 0;

                IList<ImagemProduto> listaImagemProduto;
                do
                {
                    // As in the report sync, stringPesquisa must already start the query string.
                    listaImagemProduto = await FetchData<ImagemProduto>(url + "imagem_produto_tablet" + stringPesquisa + $"&limit={limit}&offset={offset}");
                    var inputEnd = listaImagemProduto.Count;

                    for (int pos = 0; pos < inputEnd; pos++)
                    {
                        var registro = listaImagemProduto[pos];

                        var produto = await dsProduto.Get(registro.CdProduto);

                        // Images for products that are not stored locally are skipped, so they are
                        // neither saved nor counted.
                        if (produto != null)
                        {
                            fileService.SalvaArquivo(registro.ImagemPequena, registro.CdProduto + ".jpg");
                            produto.NomeImagem = registro.CdProduto + ".jpg";
                            await dsProduto.Update(produto);
                        }

                        var newPos = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                        if (pDialog != null)
                        {
                            if (newPos != pDialog.PercentComplete)
                            {
                                pDialog.PercentComplete = (int)newPos;
                            }
                        }
                    }

                    offset += limit;
                }
                while (listaImagemProduto?.Count > 0);

                listaImagemProduto = null;

                if (pDialog != null)
                {
                    pDialog.PercentComplete = (int)outputEnd;
                }
            }
        }

        /// <summary>
        /// Upserts employees. Each one's server price table code is replaced by the local internal
        /// key before saving.
        /// </summary>
        private async Task SincronizarFuncionarios(string url, IDataService<Funcionario> dsFuncionario, IDataService<TabelaPreco> dsTabelaPreco, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, string stringPesquisa)
        {
            var listaFuncionario = await FetchData<Funcionario>(url + "funcionario_tablet" + stringPesquisa);

            var inputEnd = listaFuncionario.Count;
            for (int pos = 0; pos < inputEnd; pos++)
            {
                var registro = listaFuncionario[pos];

                var funcionario = await dsFuncionario.Get(registro.CdFuncionario);
                // A code of 0 or less is saved unchanged. A code with no matching local table
                // becomes 0.
                if (registro.CdTabelaPreco > 0)
                {
                    var tabela = await dsTabelaPreco.Get<TabelaPreco>(w => w.CdTabelaPreco == registro.CdTabelaPreco);
                    registro.CdTabelaPreco = tabela?.FirstOrDefault()?.CdTabelaPrecoInterno ?? 0;
                }

                if (funcionario == null)
                {
                    await dsFuncionario.Insert(registro);
                }
                else
                {
                    await dsFuncionario.Update(registro);
                }

                // Keeps Global.Vendedor pointing at the freshly synced record of the current
                // seller.
                if (registro.CdFuncionario == Global.CdVendedor)
                {
                    Global.Vendedor = registro;
                }

                var newPos = outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart)) * (pos - inputStart);
                if (pDialog != null)
                {
                    if (newPos != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)newPos;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes local people whose external code the server no longer returns.
        /// </summary>
        private async Task DeletarPessoas(string url, IDataService<Pessoa> dsPessoa)
        {
            var listaPessoaServidor = await FetchData<PessoaIdSincronizacao>(url + "pessoa?select=cd_pessoa");

            // Only rows with CdPessoaExterno > 0 are compared, so people created on the device and
            // never sent are kept. The alias lets the rows map onto PessoaIdSincronizacao.
            var query = await dsPessoa.Query<PessoaIdSincronizacao>("SELECT CdPessoaExterno AS cd_pessoa FROM Pessoa WHERE CdPessoaExterno > 0");

            var idsParaDeletar = query.Select(s => s.cd_pessoa)
                                    .Except(listaPessoaServidor.Select(s => s.cd_pessoa))
                                    .ToList();

            // Nothing to delete means no SQL is run.
            if (idsParaDeletar.Count == 0)
                return;

            var deleteQuery = $"DELETE FROM Pessoa WHERE CdPessoaExterno IN ({ string.Join(",", idsParaDeletar)});";

            await dsPessoa.Execute(deleteQuery);
        }

        /// <summary>
        /// Same rule as for people: conditions with an external code of 0 or less are never deleted
        /// here.
        /// </summary>
        private async Task DeletarCondicoes(string url, IDataService<CondicaoPagamento> dsCondicao)
        {
            var listaCondicaoServidor = await FetchData<CondicaoPagamentoIdSincronizacao>(url + "condicao?select=cd_condicao");

            var query = await dsCondicao.Query<CondicaoPagamentoIdSincronizacao>("SELECT CdCondicaoPagamentoExterno AS cd_condicao FROM CondicaoPagamento WHERE CdCondicaoPagamentoExterno > 0");

            var idsParaDeletar = query.Select(s => s.cd_condicao)
                                    .Except(listaCondicaoServidor.Select(s => s.cd_condicao))
                                    .ToList();

            if (idsParaDeletar.Count == 0)
                return;

            var deleteQuery = $"DELETE FROM CondicaoPagamento WHERE CdCondicaoPagamentoExterno IN ({ string.Join(",", idsParaDeletar)});";

            await dsCondicao.Execute(deleteQuery);
        }
    }
}
