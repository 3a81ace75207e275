/*
 * Computes product suggestions from local order history in one SQL query. It counts, for each
 * product not in the order, how many recent orders it shares with the order's products. The counts
 * are then filtered in memory by a threshold derived from their mean and standard deviation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GardaRen.Core.Services;

namespace GardaRen.Core.Models
{
    // Sugere produtos vendidos junto com os do pedido nos últimos BIMesesSugestao meses:
    // fica o que aparece em pelo menos (média + BIQtDesvioPadrao desvios) pedidos, até BILimiteSugestao produtos.
    public static class ProdutoSugeridoVenda
    {
        public static async Task<IList<ProdutoSugeridoVendaDTO>> ListaProdutosSugeridos(List<string> produtos, Configuracao config, int cdEmpresa, IDataService<ItemPedido> dataService)
        {
            // int.Parse throws on any non-numeric code. Because the codes are parsed first, the IN
            // list built from them holds only digits and commas.
            List<int> cdProdutos = produtos.Select(int.Parse).ToList();
            if (cdProdutos.Count == 0)
            {
                return new List<ProdutoSugeridoVendaDTO>();
            }

            string lista = string.Join(",", cdProdutos);
            // Math.Max keeps the window at least one month: a setting of 0 or -3 looks back one
            // month from today.
            DateTime dataInicio = DateTime.Today.AddMonths(-Math.Max(config.BIMesesSugestao, 1));

            // Skips products with Situacao 0, orders with Situacao 4 and purchase orders. A
            // cdEmpresa of 0 matches every company.
            string sql = $@"SELECT it.CdProduto AS CdProdutoComparacao, COUNT(DISTINCT it.CdPedido) AS Ocorrencias
                FROM ItemPedido it
                INNER JOIN Pedido pe ON pe.CdPedidoInterno = it.CdPedido
                INNER JOIN Produto pr ON pr.CdProdutoExterno = it.CdProduto AND pr.Situacao <> 0
                WHERE pe.DtPedido >= ? AND (? = 0 OR pe.CdEmpresa = ?) AND pe.Situacao <> 4 AND pe.OrdemCompra = 0
                    AND it.CdProduto NOT IN ({lista})
                    AND EXISTS (SELECT 1 FROM ItemPedido ib WHERE ib.CdPedido = it.CdPedido AND ib.CdProduto IN ({lista}))
                GROUP BY it.CdProduto";

            // The placeholders bind in order: start date, cdEmpresa for the "? = 0" test, then
            // cdEmpresa again for the equality.
            List<ProdutoSugeridoVendaDTO> candidatos = await dataService.Query<ProdutoSugeridoVendaDTO>(sql, dataInicio, cdEmpresa, cdEmpresa);
            if (candidatos.Count == 0)
            {
                return candidatos;
            }

            double media = candidatos.Average(a => a.Ocorrencias);
            // Population standard deviation. For counts 1, 1 and 4, the mean is 2 and the
            // deviation is √2 ≈ 1.414. With BIQtDesvioPadrao 1 the minimum is ≈ 3.414, so only the
            // product seen 4 times stays.
            double desvio = Math.Sqrt(candidatos.Average(a => Math.Pow(a.Ocorrencias - media, 2)));
            double minimo = media + config.BIQtDesvioPadrao * desvio;

            IEnumerable<ProdutoSugeridoVendaDTO> sugeridos = candidatos
                .Where(w => w.Ocorrencias >= minimo)
                .OrderByDescending(o => o.Ocorrencias)
                .ThenBy(o => o.CdProdutoComparacao);

            // A limit of 0 or less means no cap.
            if (config.BILimiteSugestao > 0)
            {
                sugeridos = sugeridos.Take(config.BILimiteSugestao);
            }

            return sugeridos.ToList();
        }
    }
}
