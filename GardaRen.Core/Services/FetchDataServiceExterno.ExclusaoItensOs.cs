/*
 * Pushes local deletions of service order items, item details and, when the configuration enables
 * them, images to the server, then removes the matching local rows. Rows whose CdOrdemServico is 0
 * are the ones treated as deleted. Each server call is built from url plus a table path and an eq
 * filter on the row's external id.
 */
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Settings;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {
        private async Task ExcluirItensOsServidor(string url,Configuracao config, IDataService<ItemOrdemServico> dsItemOrdemServico, IDataService<ItemDetalheOrdemServico> dsItemDetalheOrdemServico, IDataService<ImagemOrdemServico> dsImagemOrdemServico)
        {
            // Exluir itens excluidos localmente
            List<ItemOrdemServico> itensDeleteLocal = await dsItemOrdemServico.Get<ItemOrdemServico>(g => g.CdOrdemServico == 0, null, null, null, true);
            foreach (ItemOrdemServico itemLocal in itensDeleteLocal)
            {
                ItemOrdemServicoDeleteSincronizacao item = new ItemOrdemServicoDeleteSincronizacao()
                {
                    cd_itens_os = itemLocal.CdItemOrdemServicoExterno,
                    exclusao_tablet = true,
                    cd_funcionario_exclusao = Global.CdVendedor
                };

                // Items are updated rather than deleted on the server, marked as excluded from the
                // tablet by the employee in Global.CdVendedor.
                await this.UpdateData<ItemOrdemServicoDeleteSincronizacao, ItemOrdemServicoRetornoSincronizacao>(item, url + $"itens_os?cd_itens_os=eq.{item.cd_itens_os}");
                // The local row is removed whatever UpdateData returns; only an exception stops
                // the loop and keeps the row.
                await dsItemOrdemServico.Delete(itemLocal);
            }


            List<ItemDetalheOrdemServico> itensDetDeleteLocal = await dsItemDetalheOrdemServico.Get<ItemDetalheOrdemServico>(g => g.CdOrdemServico == 0,
                null, null, null, true);
            foreach (ItemDetalheOrdemServico itemDetLocal in itensDetDeleteLocal)
            {
                // The local row is removed only when DeleteData returns true, so failed rows keep
                // CdOrdemServico 0 and are picked up again on a later run.
                if (await this.DeleteData<ItemDetalheOrdemServico>(itemDetLocal, url + $"itens_os_servicos?cd_itens_os_servicos=eq.{itemDetLocal.CdItemDetalheOrdemServicoExterno}"))
                {
                    await dsItemDetalheOrdemServico.Delete(itemDetLocal);
                }
            }

            //Exclusão de imagens
            if (config.ImagemOrdemServico)
            {
                List<ImagemOrdemServico> itensImgDeleteLocal = await dsImagemOrdemServico.Get<ImagemOrdemServico>(g => g.CdOrdemServico == 0, null, null, null, true);

                foreach (ImagemOrdemServico itemImgLocal in itensImgDeleteLocal)
                {
                    if (await this.DeleteData<ImagemOrdemServico>(itemImgLocal, url + $"imagem_os?cd_imagem_os=eq.{itemImgLocal.CdImagemOrdemServicoExterno}"))
                    {
                        await dsImagemOrdemServico.Delete(itemImgLocal);
                        // The image file is deleted after its row; a failure is only written to
                        // debug output and does not stop the loop.
                        try
                        {
                            File.Delete(itemImgLocal.ImagePath);
                        }
                        catch (Exception ex)
                        {
                            Debug.WriteLine(ex.Message);
                        }
                    }
                }
            }
        }
    }
}
