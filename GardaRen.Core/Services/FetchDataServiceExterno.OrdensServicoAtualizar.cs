/*
 * Refreshes a set of locally stored service orders from the remote server. Each order's items,
 * detail items and images are loaded from the local store. The server is asked twice for the same
 * orders: once with full data, and once with only their keys. Local rows whose external codes the
 * key response no longer contains are deleted, and the full server data is then merged into the
 * local orders that remain. Server values overwrite a local record only when that record is not
 * flagged as locally changed. The method returns true when the server returned at least one order.
 */
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using GardaRen.Core.Models;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using GardaRen.Core.ViewModels;
using MvvmCross;
using MvvmCross.ViewModels;
using System;
using System.IO;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {        
        private async Task<bool> BuscarOrdensServicoAtualizar(String url, DateTime dhUltimaSincronizacao, List<OrdemServico> listaOrdensServico, IDataService<OrdemServico> dsOrdemServico, IDataService<ItemOrdemServico> dsItemOrdemServico, IDataService<ItemDetalheOrdemServico> dsItemDetalheOrdemServico, IDataService<ImagemOrdemServico> dsImagemOrdemServico, IDataService<Pessoa> dsPessoa, IDataService<Veiculo> dsVeiculo, Configuracao config)
        {
            var alterado = false;

            // Filters orders whose status code is above 0 and whose code is in the local list, and
            // embeds the three child collections. For example, local external codes 12 and 15
            // produce cd_os=in.12,15 in the query string.
            var inQuery = "?cd_situacao_os=gt.0&cd_os=in." + string.Join(",", listaOrdensServico.Where(w => w.CdOrdemServicoExterno > 0).Select(s => s.CdOrdemServicoExterno).ToList()) + "&select=*,itens_os(*),itens_os_servicos(*),imagem_os(*)";
            // Uses the same filter but selects only the keys of each order and its children. The
            // deletion sets below are computed against this lighter response, not against the full
            // one.
            var inQueryIds = "?cd_situacao_os=gt.0&cd_os=in." + string.Join(",", listaOrdensServico.Where(w => w.CdOrdemServicoExterno > 0).Select(s => s.CdOrdemServicoExterno).ToList()) + "&select=cd_os,itens_os(cd_itens_os),itens_os_servicos(cd_itens_os_servicos),imagem_os(cd_imagem_os)";

            // Replaces each order's child collections with fresh rows read by internal order code.
            // Both the deletion sets and the per-order matching below read these lists, so this
            // loop must run before them.
            foreach (var osLocal in listaOrdensServico)
            {
                osLocal.ItemOSList = new MvxObservableCollection<ItemOrdemServico>(await dsItemOrdemServico.Get<ItemOrdemServico>(p => p.CdOrdemServico == osLocal.CdOrdemServicoInterno, null, null));
                osLocal.ItemDetalheOSList = new MvxObservableCollection<ItemDetalheOrdemServico>(await dsItemDetalheOrdemServico.Get<ItemDetalheOrdemServico>(g => g.CdOrdemServico == osLocal.CdOrdemServicoInterno));
                osLocal.ImagemOSList = new MvxObservableCollection<ImagemOrdemServico>(await dsImagemOrdemServico.Get<ImagemOrdemServico>(g => g.CdOrdemServico == osLocal.CdOrdemServicoInterno));                
            }

            var listaOsServidor = await FetchData<OrdemServicoRetornoSincronizacao>(url + "os" + inQuery);

            var listaOsServidorIds = await FetchData<OrdemServicoRetornoSincronizacao>(url + "os" + inQueryIds);

            // Collects external item codes that exist locally but are absent from the key
            // response; a null itens_os counts as no items. For example, local items 4, 7 and 9
            // against server items 4 and 9 leave 7.
            var itensExcluidos = listaOrdensServico.SelectMany(s => s.ItemOSList).Where(w => w.CdItemOrdemServicoExterno > 0).Select(s => s.CdItemOrdemServicoExterno).ToList().Except(listaOsServidorIds.SelectMany(s => s.itens_os ?? Enumerable.Empty<ItemOrdemServicoRetornoSincronizacao>()).Select(s => s.cd_itens_os));

            var itensDetExcluidos = listaOrdensServico.SelectMany(s => s.ItemDetalheOSList).Where(w => w.CdItemDetalheOrdemServicoExterno > 0).Select(s => s.CdItemDetalheOrdemServicoExterno).ToList().Except(listaOsServidorIds.SelectMany(s => s.itens_os_servicos ?? Enumerable.Empty<ItemDetalheOrdemServicoRetornoSincronizacao>()).Select(s => s.cd_itens_os_servicos));

            // Uses the same set difference for images; local images with external code 0 are never
            // candidates.
            var imagensExcluidas = listaOrdensServico.SelectMany(s => s.ImagemOSList).Where(w => w.CdImagemOrdemServicoExterno > 0).Select(s => s.CdImagemOrdemServicoExterno).ToList().Except(listaOsServidorIds.SelectMany(s => s.imagem_os ?? Enumerable.Empty<ImagemOrdemServicoRetornoSincronizacao>()).Select(s => s.cd_imagem_os));

            // Collects orders missing from the key response. These are orders unknown to the
            // server, or orders whose status is 0 or below, because the query keeps only
            // cd_situacao_os greater than 0.
            var osExcluidas = listaOrdensServico.Where(w => w.CdOrdemServicoExterno > 0).Select(s => s.CdOrdemServicoExterno).Except(listaOsServidorIds.Select(s => s.cd_os));

            // This statement runs only when at least one individual item is missing. Its OR clause
            // also removes every item of a vanished order.
            if (itensExcluidos.Count() > 0)
            {
                await dsItemOrdemServico.Execute("DELETE FROM ItemOrdemServico WHERE CdItemOrdemServicoExterno IN (" + string.Join(",", itensExcluidos) + ") OR CdOrdemServicoExterno IN (" + string.Join(",", osExcluidas) + ")");
            }

            if (itensDetExcluidos.Count() > 0)
            {
                await dsItemDetalheOrdemServico.Execute("DELETE FROM ItemDetalheOrdemServico WHERE CdItemDetalheOrdemServicoExterno IN (" + string.Join(",", itensDetExcluidos) + ") OR CdOrdemServicoExterno IN (" + string.Join(",", osExcluidas) + ")");
            }

            // Image rows are considered for deletion only when the image feature is enabled in the
            // configuration.
            if (config.ImagemOrdemServico && imagensExcluidas.Count() > 0)
            {
                await dsImagemOrdemServico.Execute("DELETE FROM ImagemOrdemServico WHERE CdImagemOrdemServicoExterno IN (" + string.Join(",", imagensExcluidas) + ") OR CdOrdemServicoExterno IN (" + string.Join(",", osExcluidas) + ")");
            }

            // Orders are removed after their child rows.
            if (osExcluidas.Count() > 0)
            {
                await dsOrdemServico.Execute("DELETE FROM OrdemServico WHERE CdOrdemServicoExterno IN (" + string.Join(",", osExcluidas) + ")");
            }           

            foreach (var ordemServidor in listaOsServidor)
            {
                // The flag is set for every server order, including ones with no local match, so
                // it means the server answered with data, not that a field changed.
                alterado = true;

                // A server order without a local counterpart is skipped; this method only updates
                // existing orders and never inserts new ones.
                var ordemLocal = listaOrdensServico.FirstOrDefault(f => f.CdOrdemServicoExterno == ordemServidor.cd_os);

                if (ordemLocal != null)
                {
                    // A locally edited order keeps its header fields, but its children are still
                    // merged below.
                    if (!ordemLocal.DadosAlterados)
                    {
                        // Customer and vehicle are resolved from their external codes to local
                        // records; when no record is found, the internal codes are stored as 0.
                        var pessoa = await dsPessoa.Get(g => g.CdPessoaExterno == ordemServidor.cd_pessoa);
                        var veiculo = await dsVeiculo.Get(g => g.CdVeiculoExterno == ordemServidor.cd_veiculo);

                        ordemLocal.CdSituacaoOrdemServico = ordemServidor.cd_situacao_os;
                        ordemLocal.CdPessoa = pessoa?.CdPessoaInterno ?? 0;
                        ordemLocal.CdPessoaExterno = pessoa?.CdPessoaExterno ?? 0;
                        ordemLocal.CdVeiculo = veiculo?.CdVeiculoInterno ?? 0;
                        ordemLocal.Observacao = ordemServidor.observacao;
                        ordemLocal.ValorDesconto = ordemServidor.vl_desconto;
                        ordemLocal.ValorAcrescimo = ordemServidor.vl_acrescimo;
                        ordemLocal.Km = ordemServidor.km;
                    }

                    // The flag is cleared whether or not the header was overwritten, so the next
                    // run of this method will copy server values over this header.
                    ordemLocal.DadosAlterados = false;

                    var listaItensServidor = ordemServidor.itens_os?.ToList() ?? new List<ItemOrdemServicoRetornoSincronizacao>();

                    foreach (var itemServidor in listaItensServidor)
                    {
                        // Matches a local item by external item code within this order's freshly
                        // loaded list.
                        var itemLocal = ordemLocal.ItemOSList?.FirstOrDefault(f => f.CdItemOrdemServicoExterno == itemServidor.cd_itens_os);

                        if (itemLocal != null)
                        {
                            if (!itemLocal.DadosAlterados)
                            {
                                itemLocal.Quantidade = itemServidor.quantidade;
                                itemLocal.PrUnitario = itemServidor.vl_unitario;
                                itemLocal.ValorTotal = itemServidor.vl_produto;
                                itemLocal.PercDesconto = itemServidor.perc_desc;
                                itemLocal.Observacao = itemServidor.observacao;
                            }

                            // The item is saved in both branches, so an edited item is written
                            // back with its local values unchanged.
                            await dsItemOrdemServico.Update(itemLocal);
                        }
                        else if (itemServidor.cd_movimento_tablet > 0 && itemServidor.cd_tablet == config.CdTablet)
                        {
                            // A server item created on this tablet carries the local primary key
                            // in cd_movimento_tablet. That local row is fetched and given its
                            // server codes instead of being inserted a second time; if the row no
                            // longer exists, nothing happens.
                            var mov = await dsItemOrdemServico.Get(itemServidor.cd_movimento_tablet);

                            if (mov != null)
                            {
                                mov.CdOrdemServicoExterno = itemServidor.cd_os;
                                mov.CdItemOrdemServicoExterno = itemServidor.cd_itens_os;

                                await dsItemOrdemServico.Update(mov);
                            }
                        }
                        else
                        {
                            // Items absent locally and not created on this tablet are inserted
                            // under the local order's internal code. A missing or zero employee
                            // code is stored as null.
                            var newItem = new ItemOrdemServico()
                            {
                                CdItemOrdemServicoExterno = itemServidor.cd_itens_os,
                                CdOrdemServico = ordemLocal.CdOrdemServicoInterno,
                                CdProduto = itemServidor.cd_produto,
                                Observacao = itemServidor.observacao,
                                PercDesconto = itemServidor.perc_desc,
                                PrUnitario = itemServidor.vl_unitario,
                                Quantidade = itemServidor.quantidade,
                                ValorTotal = itemServidor.vl_produto,
                                CdFuncionario = (itemServidor.cd_funcionario ?? 0) == 0 ? null : itemServidor.cd_funcionario
                            };

                            await dsItemOrdemServico.Insert(newItem);
                        }
                    }

                    var listaItensDetServidor = ordemServidor.itens_os_servicos?.ToList() ?? new List<ItemDetalheOrdemServicoRetornoSincronizacao>();

                    foreach (var itemDetServidor in listaItensDetServidor)
                    {
                        // Detail items use the same three-way rule as items, matched by external
                        // detail code.
                        var itemDetLocal = ordemLocal.ItemDetalheOSList?.FirstOrDefault(f => f.CdItemDetalheOrdemServicoExterno == itemDetServidor.cd_itens_os_servicos);

                        if (itemDetLocal != null)
                        {
                            if (!itemDetLocal.DadosAlterados)
                            {
                                // The description is the only field refreshed from the server for
                                // an existing detail item.
                                itemDetLocal.Descricao = itemDetServidor.descricao;
                            }

                            await dsItemDetalheOrdemServico.Update(itemDetLocal);
                        }
                        else if (itemDetServidor.cd_movimento_tablet > 0 && itemDetServidor.cd_tablet == config.CdTablet)
                        {
                            // Looks up a detail row created on this tablet by the local key sent
                            // back by the server, and attaches its external codes.
                            var mov = await dsItemDetalheOrdemServico.Get(itemDetServidor.cd_movimento_tablet);

                            if (mov != null)
                            {
                                mov.CdOrdemServicoExterno = itemDetServidor.cd_os;
                                mov.CdItemDetalheOrdemServicoExterno = itemDetServidor.cd_itens_os_servicos;

                                await dsItemDetalheOrdemServico.Update(mov);
                            }
                        }
                        else
                        {
                            // Inserts a new detail row under the local order's internal code, with
                            // only its external code and description.
                            var newItemDet = new ItemDetalheOrdemServico()
                            {
                                CdItemDetalheOrdemServicoExterno = itemDetServidor.cd_itens_os_servicos,
                                CdOrdemServico = ordemLocal.CdOrdemServicoInterno,
                                Descricao = itemDetServidor.descricao
                            };

                            await dsItemDetalheOrdemServico.Insert(newItemDet);
                        }
                    }

                    // Images are merged only when the image feature is enabled; without it, server
                    // images are ignored.
                    if (config.ImagemOrdemServico)
                    {
                        var listaImagensServidor = ordemServidor.imagem_os?.ToList() ?? new List<ImagemOrdemServicoRetornoSincronizacao>(); 

                        foreach (var imagemServidor in listaImagensServidor)
                        {
                            // Server images that have no mobile payload are skipped entirely.
                            if (!string.IsNullOrEmpty(imagemServidor.imagem_mobile))
                            {
                                var itemImagemLocal = ordemLocal.ImagemOSList?.FirstOrDefault(f => f.CdImagemOrdemServicoExterno == imagemServidor.cd_imagem_os);

                                // Existing local images are never updated; only images with an
                                // unknown external code are created.
                                if (itemImagemLocal == null)
                                {
                                    var aux = new ImagemOrdemServico() {
                                        CdImagemOrdemServicoExterno = imagemServidor.cd_imagem_os,
                                        CdOrdemServico = ordemLocal.CdOrdemServicoInterno,
                                        NomeArquivo = imagemServidor.nome_arquivo,
                                        DescricaoImagem = imagemServidor.descricao_imagem
                                    };

                                    // The payload is base64-decoded. An invalid string throws
                                    // FormatException here, which ends the whole method with part
                                    // of the merge already saved.
                                    byte[] image = Convert.FromBase64String(imagemServidor.imagem_mobile);

                                    // The file is written to the path the new record exposes
                                    // before its row is inserted.
                                    File.WriteAllBytes(aux.ImagePath, image);

                                    await dsImagemOrdemServico.Insert(aux);
                                }
                            }
                        }
                    }

                    // Saves the order header with its cleared change flag, whether or not its
                    // fields were overwritten above.
                    await dsOrdemServico.Update(ordemLocal);
                }
            }

            return alterado;
        }        
    }
}
