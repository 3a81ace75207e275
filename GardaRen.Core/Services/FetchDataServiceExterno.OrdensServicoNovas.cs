/*
 * Downloads service orders from a remote endpoint and mirrors them into local storage, replacing
 * any local copy that shares the same external id. The query excludes orders whose external codes
 * are already held locally and orders in the situation marked Emitida, and asks for each order's
 * items, service lines and images in the same response. Each order is inserted before its children
 * so that they can copy its internal code. DeletarOrdemServico removes an order through its
 * in-memory child lists, deleting children before the parent.
 */
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using GardaRen.Core.Models;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using MvvmCross.IoC;
using MvvmCross;
using MvvmValidation;
using MvvmCross.Plugin;
using Acr.UserDialogs;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {
        private async Task<bool> BuscarOrdensServicoNovas(string url, DateTime dhUltimaSincronizacao, List<OrdemServico> listaOrdensServico, IDataService<OrdemServico> dsOrdemServico, IDataService<ItemOrdemServico> dsItemOrdemServico, IDataService<ItemDetalheOrdemServico> dsItemDetalheOrdemServico, IDataService<ImagemOrdemServico> dsImagemOrdemServico, IDataService<SituacaoOrdemServico> dsSituacaoOrdemServico, IDataService<Pessoa> dsPessoa, IDataService<Veiculo> dsVeiculo, Configuracao config)
        {
            // If no situation is marked Emitida, the filter below falls back to 0.
            SituacaoOrdemServico situcacao = await dsSituacaoOrdemServico.Get(g => g.Emitida);

            // Only positive external codes are listed; for local codes 5 and 9 the text becomes
            // "?cd_os=notin.5,9", and with none it ends at "notin.".
            string par = "?cd_os=notin." + string.Join(",", (from w in listaOrdensServico where w.CdOrdemServicoExterno > 0 select w.CdOrdemServicoExterno).ToList().Select(s => s));
                par += "&cd_situacao_os=neq." + (situcacao?.CdSituacaoOrdemServico ?? 0);

            // Requests items, service lines and images inline, so one request returns each order
            // with all its children.
            par += "&select=*,itens_os(*),itens_os_servicos(*),imagem_os(*)";

            List<OrdemServicoRetornoSincronizacao> ordensServidorBase = await FetchData<OrdemServicoRetornoSincronizacao>(url + "os" + par);
            // A null or empty response counts as success with nothing written locally.
            if (ordensServidorBase == null || ordensServidorBase.Count == 0)
                return true;

            foreach (var osServidor in ordensServidorBase)
            {
                // A server order whose external id matches a local order replaces it: the local
                // items and service lines are deleted, then the order itself, before the fresh
                // copy is inserted below; local images are not touched here.
                if (!string.IsNullOrEmpty(osServidor.id_ordem_servico_externo))
                {
                    OrdemServico osLocal = await dsOrdemServico.Get(g => g.IdOrdemServicoExterno == osServidor.id_ordem_servico_externo);
                    if(osLocal != null)
                    {
                        List<ItemOrdemServico> itemOSList = await dsItemOrdemServico.Get<ItemOrdemServico>(g => g.CdOrdemServico == osLocal.CdOrdemServicoInterno, null, null, null, true);
                        if (itemOSList != null)
                        {
                            foreach (var itemOS in itemOSList)
                            {
                                await dsItemOrdemServico.Delete(itemOS);
                            }
                        }
                        
                        List<ItemDetalheOrdemServico> itemDetalheOSList = await dsItemDetalheOrdemServico.Get<ItemDetalheOrdemServico>(g => g.CdOrdemServico == osLocal.CdOrdemServicoInterno, null, null, null, true);
                        if (itemDetalheOSList != null)
                        {
                            foreach (var itemdetOS in itemDetalheOSList)
                            {
                                await dsItemDetalheOrdemServico.Delete(itemdetOS);
                            }
                        }
                        await dsOrdemServico.Delete(osLocal);
                    }
                }

                // External person and vehicle codes are mapped to internal codes; when no local
                // match exists, the new order stores 0 instead.
                Pessoa pessoa = await dsPessoa.Get(g => g.CdPessoaExterno == osServidor.cd_pessoa);
                Veiculo veiculo = await dsVeiculo.Get(g => g.CdVeiculoExterno == osServidor.cd_veiculo);
                OrdemServico novaOrdem = new OrdemServico()
                {
                    CdCondicaoPagamento = osServidor.cd_condicao,
                    CdEmpresa = osServidor.cd_empresa,
                    CdOrdemServicoExterno = osServidor.cd_os,
                    CdPessoa = pessoa?.CdPessoaInterno ?? 0,
                    CdPessoaExterno = osServidor.cd_pessoa,
                    CdSituacaoOrdemServico = osServidor.cd_situacao_os,
                    CdVeiculo = veiculo?.CdVeiculoInterno ?? 0,
                    CdVendedor = osServidor.cd_vendedor,
                    DtOrdemServico = osServidor.data,
                    Km = osServidor.km,
                    NumeroOrdemServico = osServidor.nr_os,
                    Observacao = osServidor.observacao,
                    ValorAcrescimo = osServidor.vl_acrescimo,
                    ValorDesconto = osServidor.vl_desconto,
                    ValorDescontoItens = osServidor.vl_desconto_itens
                };

                // This insert comes before the children, which read
                // novaOrdem.CdOrdemServicoInterno as their parent code.
                await dsOrdemServico.Insert(novaOrdem);

                // The collections are created empty, and the records inserted below are written to
                // storage without being added to them.
                novaOrdem.ItemOSList = new MvxObservableCollection<ItemOrdemServico>();
                foreach (var itemServidor in osServidor.itens_os)
                {
                    ItemOrdemServico itemOs = new ItemOrdemServico()
                    {
                        CdFuncionario = itemServidor.cd_funcionario == 0 ? null : itemServidor.cd_funcionario,
                        CdItemOrdemServicoExterno = itemServidor.cd_itens_os,
                        CdOrdemServico = novaOrdem.CdOrdemServicoInterno,
                        CdOrdemServicoExterno = itemServidor.cd_os,
                        CdProduto = itemServidor.cd_produto,
                        Observacao = itemServidor.observacao,
                        PercDesconto = itemServidor.perc_desc,
                        PrUnitario = itemServidor.vl_unitario,
                        Quantidade = itemServidor.quantidade,
                        VlDescItemOS = itemServidor.vl_desconto,
                        ValorTotal = itemServidor.vl_produto
                    };

                    await dsItemOrdemServico.Insert(itemOs);
                }

                novaOrdem.ItemDetalheOSList = new MvxObservableCollection<ItemDetalheOrdemServico>();
                foreach (var itemServidor in osServidor.itens_os_servicos)
                {
                    ItemDetalheOrdemServico itemDetalheOs = new ItemDetalheOrdemServico()
                    {
                        CdItemDetalheOrdemServicoExterno = itemServidor.cd_itens_os_servicos,
                        CdOrdemServico = novaOrdem.CdOrdemServicoInterno,
                        CdOrdemServicoExterno = itemServidor.cd_os,
                        Descricao = itemServidor.descricao
                    };

                    await dsItemDetalheOrdemServico.Insert(itemDetalheOs);
                }

                // Images are handled only when the configuration enables them; otherwise the
                // imagem_os data in the response is ignored.
                if (config.ImagemOrdemServico)
                {
                    novaOrdem.ImagemOSList = new MvxObservableCollection<ImagemOrdemServico>();
                    foreach (var imagemOS in osServidor.imagem_os)
                    {
                        ImagemOrdemServico imagem = new ImagemOrdemServico()
                        {
                            CdImagemOrdemServicoExterno = imagemOS.cd_imagem_os,
                            CdOrdemServico = novaOrdem.CdOrdemServicoInterno,
                            CdOrdemServicoExterno = novaOrdem.CdOrdemServicoExterno,
                            DescricaoImagem = imagemOS.descricao_imagem,
                            NomeArquivo = imagemOS.nome_arquivo
                        };

                        // A malformed base64 string or a failed file write throws and ends the
                        // whole sync, and orders already inserted stay in storage.
                        byte[] array = Convert.FromBase64String(imagemOS.imagem_mobile);
                        // The file is written to the image's ImagePath before the record is
                        // inserted.
                        File.WriteAllBytes(imagem.ImagePath, array);

                        await dsImagemOrdemServico.Insert(imagem);
                    }
                }
            }

            // Completion always returns true; failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// Deletes from the lists already loaded on the order rather than by querying storage, so
        /// ItemOSList, ItemDetalheOSList and, when images are enabled, ImagemOSList must be
        /// populated; a null list throws before the order itself is removed.
        /// </summary>
        async Task DeletarOrdemServico(
            OrdemServico ordemServico, 
            Configuracao config,
            IDataService<OrdemServico> dsOrdemServico,
            IDataService<ItemOrdemServico> dsItemOrdemServico,
            IDataService<ItemDetalheOrdemServico> dsItemDetalheOrdemServico,
            IDataService<ImagemOrdemServico> dsImagemOrdemServico
        )
        {
            foreach (ItemOrdemServico item in ordemServico.ItemOSList)
            {
                await dsItemOrdemServico.Delete(item);
            }
            foreach (ItemDetalheOrdemServico itemDetalhe in ordemServico.ItemDetalheOSList)
            {
                await dsItemDetalheOrdemServico.Delete(itemDetalhe);
            }
            
            // Image records and files are removed only when the configuration enables images,
            // matching how they are created on download.
            if (config.ImagemOrdemServico)
            {
                foreach (var img in ordemServico.ImagemOSList)
                {
                    await dsImagemOrdemServico.Delete(img);
                    // A failure to delete the image file is swallowed, so a missing or locked file
                    // does not stop the remaining deletions.
                    try
                    {
                        File.Delete(img.ImagePath);
                    }
                    catch (Exception ex) { }
                }
            }

            // The order is deleted last, after all of its children.
            await dsOrdemServico.Delete(ordemServico);
        }
    }
}
