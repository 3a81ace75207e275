using MvvmCross;
using GardaRen.Core.Models;
using Sender.ApiPos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Acr.UserDialogs;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {

        /// <summary>
        /// Syncs the orders whose situation is not emitted. It first runs the server-side item
        /// deletion and the pulls of updated and new orders, then pushes each local order with its
        /// items, details and images. The input and output ranges map the loop position onto the
        /// progress dialog.
        /// </summary>
        private async Task<bool> SincronizarOrdemServico(String url, DateTime dhUltimaSincronizacao, DateTime dhSincronizacaoAtual, Configuracao config,
            IDataService<OrdemServico> dsOrdemServico, IDataService<ItemOrdemServico> dsItemOrdemServico, IDataService<ItemDetalheOrdemServico> dsItemDetalheOrdemServico, IDataService<ImagemOrdemServico> dsImagemOrdemServico,
            IDataService<Pessoa> dsPessoa, IDataService<SituacaoOrdemServico> dsSituacaoOrdemServico, IDataService<Veiculo> dsVeiculo, float? output = null, float? inputStart = null, float? inputEnd = null, float? outputStart = null, float? outputEnd = null, IProgressDialog pDialog = null)
        {
            //Atualizar ordens de serviço que vão do interno para o servidor
            var listaOrdens = await dsOrdemServico.Query<OrdemServico>(
                @"
                        SELECT * 
                        FROM OrdemServico os
                            LEFT JOIN SituacaoOrdemServico sit ON sit.CdSituacaoOrdemServico = os.CdSituacaoOrdemServico
                        WHERE sit.Emitida == 0; 
                    ");
            //Deletar itens que estão no servidor e não estão na lista
            await ExcluirItensOsServidor(url, config, dsItemOrdemServico, dsItemDetalheOrdemServico, dsImagemOrdemServico);
            // Atualizar ordens
            await BuscarOrdensServicoAtualizar(url, dhUltimaSincronizacao, listaOrdens, dsOrdemServico, dsItemOrdemServico, dsItemDetalheOrdemServico, dsImagemOrdemServico,
                dsPessoa, dsVeiculo, config);
            // Pega ordens de serviço novas
            await BuscarOrdensServicoNovas(url, dhUltimaSincronizacao, listaOrdens, dsOrdemServico, dsItemOrdemServico, dsItemDetalheOrdemServico, dsImagemOrdemServico,
                dsSituacaoOrdemServico, dsPessoa, dsVeiculo, config);


            for (int pos = 0; pos < listaOrdens.Count; pos++)
            {
                var ordemServico = listaOrdens[pos];
                // Child rows point to the order through its internal code, not the server code.
                var listaItensOrdemServico = await dsItemOrdemServico.Get<ItemOrdemServico>(p => p.CdOrdemServico == ordemServico.CdOrdemServicoInterno);

                ordemServico.ItemOSList = new MvvmCross.ViewModels.MvxObservableCollection<ItemOrdemServico>(listaItensOrdemServico);


                var listaItensDetOrdemServico = await dsItemDetalheOrdemServico.Get<ItemDetalheOrdemServico>(g => g.CdOrdemServico == ordemServico.CdOrdemServicoInterno);
                ordemServico.ItemDetalheOSList = new MvvmCross.ViewModels.MvxObservableCollection<ItemDetalheOrdemServico>(listaItensDetOrdemServico);


                var listaImagensOrdemServico = await dsImagemOrdemServico.Get<ImagemOrdemServico>(p => p.CdOrdemServico == ordemServico.CdOrdemServicoInterno);
                ordemServico.ImagemOSList = new MvvmCross.ViewModels.MvxObservableCollection<ImagemOrdemServico>(listaImagensOrdemServico);


                // An external code of 0 means the server has no row for this order yet, so it is
                // inserted. Otherwise the existing row is updated.
                if (ordemServico.CdOrdemServicoExterno == 0)
                {
                    // Before inserting, look the order up by its external id. If the server
                    // already holds a row for that id, the order is only linked to it, so the same
                    // order is not created twice.
                    if (!String.IsNullOrEmpty(ordemServico.IdOrdemServicoExterno))
                    {
                        var filtro = "?id_ordem_servico_externo=eq." + ordemServico.IdOrdemServicoExterno + "&select=*";
                        var retorno = await this.FetchData<OrdemServicoRetornoSincronizacao>(url + "os" + filtro);
                        if (retorno != null && retorno.Count > 0)
                        {
                            ordemServico.CdOrdemServicoExterno = retorno.First().cd_os;
                            ordemServico.NumeroOrdemServico = retorno.First().nr_os;
                            await dsOrdemServico.Update(ordemServico);
                            // Maps the loop position onto the dialog's range. For example,
                            // inputStart 0, inputEnd 10, outputStart 20, outputEnd 60 and pos 5
                            // give 20 + (40 / 10) * 5 = 40.
                            output = outputStart + (outputEnd - outputStart) / (inputEnd - inputStart) * ((pos) - inputStart);
                            if (pDialog != null && output != pDialog.PercentComplete)
                                pDialog.PercentComplete = (int)output;
                            // A linked order skips item, detail and image sync in this pass, and
                            // also skips the progress update at the end of the loop. Progress is
                            // therefore set here.
                            continue;
                        }
                    }

                    var obterVeiculoInterno = await dsVeiculo.Get(g => g.CdVeiculoInterno == ordemServico.CdVeiculo);

                    var ordemSinc = new OrdemServicoSincronizacao
                    {
                        cd_empresa = config.CdEmpresa,
                        cd_veiculo = obterVeiculoInterno?.CdVeiculoExterno ?? 0,
                        cd_pessoa = ordemServico.CdPessoaExterno,
                        cd_vendedor = ordemServico.CdVendedor,
                        data = ordemServico.DtOrdemServico == DateTime.MinValue ? dhSincronizacaoAtual : ordemServico.DtOrdemServico,
                        cd_situacao_os = ordemServico.CdSituacaoOrdemServico,
                        observacao = ordemServico.Observacao,
                        km = ordemServico.Km,
                        vl_desconto = ordemServico.ValorDesconto,
                        vl_desconto_itens = ordemServico.ValorDescontoItens,
                        vl_acrescimo = ordemServico.ValorAcrescimo,
                        cd_condicao = ordemServico.CdCondicaoPagamento,
                        cd_tablet = config.CdTablet,
                        cd_movimento_tablet = config.CdTablet > 0 ? ordemServico.CdOrdemServicoInterno : 0,
                        id_ordem_servico_externo = ordemServico.IdOrdemServicoExterno
                    };

                    // When the order has no external person code, the internal person is looked up
                    // to get one. If that also fails, 0 is sent.
                    if (ordemSinc.cd_pessoa == 0 && ordemServico.CdPessoa > 0)
                    {
                        var obterPessoaInterna = await dsPessoa.Get(g => g.CdPessoaInterno == ordemServico.CdPessoa);
                        if (obterPessoaInterna != null && obterPessoaInterna.CdPessoaExterno > 0)
                        {
                            ordemSinc.cd_pessoa = obterPessoaInterna.CdPessoaExterno;
                        }
                    }


                    ordemSinc.vl_os = ordemServico.ValorOrdemServico;
                    ordemSinc.vl_produtos = ordemServico.ValorProdutos;

                    if (ordemServico.Excluir)
                    {
                        await DeletarOrdemServico(ordemServico, config, dsOrdemServico, dsItemOrdemServico,
                            dsItemDetalheOrdemServico, dsImagemOrdemServico);
                        continue;
                    }

                    var retornoInsert = (await this.InsertData<OrdemServicoSincronizacao, OrdemServicoRetornoSincronizacao>(ordemSinc, url + "os")).FirstOrDefault();
                    // No returned row stops the whole loop, so later orders wait for the next
                    // sync. The method still returns true.
                    if (retornoInsert == null)
                        break;
                    ordemServico.CdOrdemServicoExterno = retornoInsert.cd_os;
                    ordemServico.NumeroOrdemServico = retornoInsert.nr_os;
                    await dsOrdemServico.Update(ordemServico);

                }
                else
                {
                    var obterVeiculoInterno = await dsVeiculo.Get(g => g.CdVeiculoInterno == ordemServico.CdVeiculo);

                    var ordemSinc = new OrdemServicoUpdateSincronizacao
                    {
                        cd_os = ordemServico.CdOrdemServicoExterno,
                        cd_empresa = ordemServico.CdEmpresa,
                        cd_veiculo = obterVeiculoInterno?.CdVeiculoExterno ?? 0,
                        cd_vendedor = ordemServico.CdVendedor,
                        cd_situacao_os = ordemServico.CdSituacaoOrdemServico,
                        cd_pessoa = ordemServico.CdPessoaExterno,
                        nr_os = ordemServico.NumeroOrdemServico,
                        data = ordemServico.DtOrdemServico == DateTime.MinValue ? dhSincronizacaoAtual : ordemServico.DtOrdemServico,
                        observacao = ordemServico.Observacao,
                        km = ordemServico.Km,
                        vl_desconto = ordemServico.ValorDesconto,
                        vl_desconto_itens = listaItensOrdemServico?.Sum(s => s.VlDescItemOS) ?? 0,
                    };

                    if (ordemSinc.cd_empresa == 0)
                    {
                        ordemSinc.cd_empresa = config.CdEmpresa;
                    }
                    if (ordemSinc.cd_pessoa == 0 && ordemServico.CdPessoa > 0)
                    {
                        var obterPessoaInterna = await dsPessoa.Get(g => g.CdPessoaInterno == ordemServico.CdPessoa);
                        if (obterPessoaInterna != null && obterPessoaInterna.CdPessoaExterno > 0)
                        {
                            ordemSinc.cd_pessoa = obterPessoaInterna.CdPessoaExterno;
                        }
                    }

                    ordemSinc.vl_os = ordemServico.ValorOrdemServico;
                    ordemSinc.vl_produtos = ordemServico.ValorProdutos;
                    ordemSinc.cd_funcionario_exclusao = ordemServico.CdFuncionarioExclusao ?? 0;

                    if (ordemServico.Excluir)
                    {
                        await DeletarOrdemServico(ordemServico, config, dsOrdemServico, dsItemOrdemServico,
                            dsItemDetalheOrdemServico, dsImagemOrdemServico);
                        // The order is removed locally first. The server row is then updated with
                        // exclusao_tablet and the employee who deleted it, not deleted outright.
                        await this.UpdateData<OrdemServicoDeleteSincronizacao, OrdemServicoRetornoSincronizacao>(new OrdemServicoDeleteSincronizacao(){cd_os = ordemSinc.cd_os, exclusao_tablet = true, cd_funcionario_exclusao = ordemSinc.cd_funcionario_exclusao}, url + $"os?cd_os=eq.{ordemSinc.cd_os}");
                    }
                    else
                    {
                        await this.UpdateData<OrdemServicoUpdateSincronizacao, OrdemServicoRetornoSincronizacao>(ordemSinc, url + $"os?cd_os=eq.{ordemSinc.cd_os}");
                    }

                    if (ordemServico.Excluir)
                    {
                        continue;
                    }
                }

                // Items with external code 0 are new and go out in one batch insert. The others
                // are collected as updates.
                var listaItensOrdemServicoInsertSincronizacao = new List<ItemOrdemServicoSincronizacao>();
                var listaItensOrdemServicoUpdateSincronizacao = new List<ItemOrdemServicoRetornoSincronizacao>();
                foreach (ItemOrdemServico item in listaItensOrdemServico)
                {
                    if (item.CdItemOrdemServicoExterno == 0)
                    {
                        var itemOrdemSinc = new ItemOrdemServicoSincronizacao
                        {
                            cd_os = ordemServico.CdOrdemServicoExterno,
                            cd_produto = item.CdProduto,
                            perc_desc = item.PercDesconto,
                            vl_desconto = Math.Round((item.Quantidade * item.PrUnitario) - item.ValorTotal, 2),
                            vl_unitario = item.PrUnitario,
                            quantidade = item.Quantidade,
                            vl_produto = item.ValorTotal,
                            observacao = item.Observacao,
                            cd_tablet = config.CdTablet,
                            cd_movimento_tablet = config.CdTablet > 0 ? item.CdItemOrdemServicoInterno : 0,
                            cd_funcionario = item.CdFuncionario,
                            descricao_produto_alterada = item.DescricaoProdutoAlterada
                        };
                        listaItensOrdemServicoInsertSincronizacao.Add(itemOrdemSinc);
                    }
                    else
                    {
                        var itemOrdemUpSinc = new ItemOrdemServicoRetornoSincronizacao
                        {
                            cd_itens_os = item.CdItemOrdemServicoExterno,
                            cd_os = ordemServico.CdOrdemServicoExterno,
                            cd_produto = item.CdProduto,
                            perc_desc = item.PercDesconto,
                            vl_desconto = Math.Round((item.Quantidade * item.PrUnitario) - item.ValorTotal, 2),
                            vl_unitario = item.PrUnitario,
                            quantidade = item.Quantidade,
                            vl_produto = item.ValorTotal,
                            observacao = item.Observacao,
                            cd_funcionario = item.CdFuncionario == 0 ? null : item.CdFuncionario,
                            descricao_produto_alterada = item.DescricaoProdutoAlterada
                        };
                        if (item.DadosAlterados)
                        {
                            itemOrdemUpSinc.Alterado = true;
                            item.DadosAlterados = false;
                            await dsItemOrdemServico.Update(item);
                        }
                        listaItensOrdemServicoUpdateSincronizacao.Add(itemOrdemUpSinc);
                    }
                }

                List<ItemOrdemServicoRetornoSincronizacao> itensInsert = null;
                if (listaItensOrdemServicoInsertSincronizacao.Count > 0)
                {
                    // All new items are sent in one request. If it returns nothing, the items keep
                    // external code 0.
                    itensInsert = (await this.InsertData<List<ItemOrdemServicoSincronizacao>, ItemOrdemServicoRetornoSincronizacao>(listaItensOrdemServicoInsertSincronizacao, url + "itens_os"));

                    if (itensInsert != null && itensInsert.Count > 0)
                    {
                        foreach (var it in listaItensOrdemServico.Where(w => w.CdItemOrdemServicoExterno == 0))
                        {
                            // Returned rows carry no local key, so each new item is paired with
                            // the first unclaimed row that has the same product, unit price,
                            // quantity and discount. Alocado marks a row as claimed, so two
                            // identical local items take two different server rows. An item left
                            // without a match keeps external code 0 and counts as new on the next
                            // sync.
                            var retSin = itensInsert.FirstOrDefault(f => f.cd_produto == it.CdProduto && f.vl_unitario == it.PrUnitario && f.quantidade == it.Quantidade && f.perc_desc == it.PercDesconto && f.Alocado == false);
                            if (retSin != null)
                            {
                                retSin.Alocado = true;
                                it.CdItemOrdemServicoExterno = retSin.cd_itens_os;
                                it.CdOrdemServicoExterno = retSin.cd_os;
                                await dsItemOrdemServico.Update(it);
                            }
                        }
                    }
                }

                if (listaItensOrdemServicoUpdateSincronizacao.Count > 0)
                {
                    foreach (var itemOrdemUpSinc in listaItensOrdemServicoUpdateSincronizacao.Where(w => w.Alterado))
                    {
                        await this.UpdateData<ItemOrdemServicoRetornoSincronizacao, ItemOrdemServicoRetornoSincronizacao>(itemOrdemUpSinc, url + $"itens_os?cd_itens_os=eq.{itemOrdemUpSinc.cd_itens_os}");
                    }
                }


                var listaItensDetOrdemServicoInsertSincronizacao = new List<ItemDetalheOrdemServicoSincronizacao>();
                var listaItensDetOrdemServicoUpdateSincronizacao = new List<ItemDetalheOrdemServicoRetornoSincronizacao>();
                foreach (ItemDetalheOrdemServico item in listaItensDetOrdemServico)
                {
                    if (item.CdItemDetalheOrdemServicoExterno == 0)
                    {
                        var itemDetOrdemSinc = new ItemDetalheOrdemServicoSincronizacao
                        {
                            cd_os = ordemServico.CdOrdemServicoExterno,
                            descricao = item.Descricao,
                            cd_tablet = config.CdTablet,
                            cd_movimento_tablet = config.CdTablet > 0 ? item.CdItemDetalheOrdemServicoInterno : 0,
                        };
                        listaItensDetOrdemServicoInsertSincronizacao.Add(itemDetOrdemSinc);
                    }
                    else
                    {
                        var itemDetOrdemUpSinc = new ItemDetalheOrdemServicoRetornoSincronizacao
                        {
                            cd_itens_os_servicos = item.CdItemDetalheOrdemServicoExterno,
                            cd_os = ordemServico.CdOrdemServicoExterno,
                            descricao = item.Descricao,
                        };
                        if (item.DadosAlterados)
                        {
                            itemDetOrdemUpSinc.Alterado = true;
                            item.DadosAlterados = false;
                            await dsItemDetalheOrdemServico.Update(item);
                        }
                        listaItensDetOrdemServicoUpdateSincronizacao.Add(itemDetOrdemUpSinc);
                    }
                }

                if (listaItensDetOrdemServicoInsertSincronizacao.Count > 0)
                {
                    var itensDetInsert = (await this.InsertData<List<ItemDetalheOrdemServicoSincronizacao>, ItemDetalheOrdemServicoRetornoSincronizacao>(listaItensDetOrdemServicoInsertSincronizacao, url + "itens_os_servicos"));

                    if (itensDetInsert != null && itensDetInsert.Count > 0)
                    {
                        foreach (var itDet in listaItensDetOrdemServico.Where(w => w.CdItemDetalheOrdemServicoExterno == 0))
                        {
                            // Detail rows are paired by description alone. Alocado stops two
                            // details with the same text from both taking the first returned row.
                            var retSin = itensDetInsert.FirstOrDefault(f => f.descricao == itDet.Descricao && f.Alocado == false);
                            if (retSin != null)
                            {
                                retSin.Alocado = true;
                                itDet.CdItemDetalheOrdemServicoExterno = retSin.cd_itens_os_servicos;
                                itDet.CdOrdemServicoExterno = retSin.cd_os;
                                await dsItemDetalheOrdemServico.Update(itDet);
                            }
                        }
                    }
                }

                if (listaItensDetOrdemServicoUpdateSincronizacao.Count > 0)
                {
                    foreach (var itemDetOrdemUpSinc in listaItensDetOrdemServicoUpdateSincronizacao.Where(w => w.Alterado))
                    {
                        await this.UpdateData<ItemDetalheOrdemServicoRetornoSincronizacao, ItemDetalheOrdemServicoRetornoSincronizacao>(itemDetOrdemUpSinc, url + $"itens_os_servicos?cd_itens_os_servicos=eq.{itemDetOrdemUpSinc.cd_itens_os_servicos}");
                    }
                }


                // Images are sent only when image sync is enabled in the configuration.
                if (config.ImagemOrdemServico)
                {
                    var listaImagensOrdemServicoInsertSincronizacao = new List<ImagemOrdemServicoSincronizacao>();
                    var listaImagensOrdemServicoUpdateSincronizacao = new List<ImagemOrdemServicoRetornoSincronizacao>();
                    foreach (ImagemOrdemServico item in listaImagensOrdemServico)
                    {
                        // Only images with external code 0 are sent; images already on the server
                        // are not re-sent.
                        if (item.CdImagemOrdemServicoExterno == 0)
                        {
                            var imagemOrdemSinc = new ImagemOrdemServicoSincronizacao
                            {
                                cd_os = ordemServico.CdOrdemServicoExterno,
                                descricao_imagem = item.DescricaoImagem,
                                nome_arquivo = item.NomeArquivo,

                            };
                            // The whole file is read into memory and sent as base64 inside the
                            // insert body.
                            using (var localBmp = new FileStream(item.ImagePath, FileMode.Open))
                            {
                                if (localBmp != null)
                                {
                                    using (var m = new MemoryStream())
                                    {
                                        byte[] bytes = new byte[localBmp.Length];
                                        await localBmp.ReadAsync(bytes, 0, (int)localBmp.Length);

                                        string base64 = Convert.ToBase64String(bytes);
                                        imagemOrdemSinc.imagem_mobile = base64;
                                    }
                                }
                            }
                            listaImagensOrdemServicoInsertSincronizacao.Add(imagemOrdemSinc);
                        }
                    }

                    List<ImagemOrdemServicoRetornoSincronizacao> imagensInsert = null;
                    if (listaImagensOrdemServicoInsertSincronizacao.Count > 0)
                    {
                        imagensInsert = (await this.InsertData<List<ImagemOrdemServicoSincronizacao>, ImagemOrdemServicoRetornoSincronizacao>(listaImagensOrdemServicoInsertSincronizacao, url + "imagem_os"));

                        if (imagensInsert != null && imagensInsert.Count > 0)
                        {
                            foreach (var itImg in listaImagensOrdemServico.Where(w => w.CdImagemOrdemServicoExterno == 0))
                            {
                                // Images are paired by file name only. There is no claimed flag,
                                // so images sharing a name all take the first returned row.
                                var retSin = imagensInsert.FirstOrDefault(f => f.nome_arquivo == itImg.NomeArquivo);
                                itImg.CdImagemOrdemServicoExterno = retSin.cd_imagem_os;
                                itImg.CdOrdemServicoExterno = retSin.cd_os;
                                await dsImagemOrdemServico.Update(itImg);
                            }
                        }
                    }

                    if (listaImagensOrdemServicoUpdateSincronizacao.Count > 0)
                    {
                        foreach (var itemImgOrdemUpSinc in listaImagensOrdemServicoUpdateSincronizacao)
                        {
                            await this.UpdateData<ImagemOrdemServicoRetornoSincronizacao, ImagemOrdemServicoRetornoSincronizacao>(itemImgOrdemUpSinc, url + $"imagem_os?cd_imagem_os=eq.{itemImgOrdemUpSinc.cd_imagem_os}");
                        }
                    }
                    imagensInsert = null;
                }


                // Progress is updated once each order has finished its full sync. The value uses
                // pos, so the dialog shows the step where this order began.
                if (pDialog != null)
                {
                    output = outputStart + (outputEnd - outputStart) / (inputEnd - inputStart) * ((pos) - inputStart);
                    if (output != pDialog.PercentComplete)
                        pDialog.PercentComplete = (int)output;
                }
            }

            return true;
        }
    }
}
