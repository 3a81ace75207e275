/*
 * Checks how the model types read values from synchronization JSON: a null or empty field becomes
 * the type's default, values sent as strings are converted, and when written back a date that was
 * never set goes out as null.
 */
using System;
using GardaRen.Core;
using GardaRen.Core.Models;
using Newtonsoft.Json;
using Xunit;

namespace GardaRen.Tests
{
    public class ConversoresJsonTests
    {
        [Fact]
        public void NulosEVaziosDaSincronizacaoViramValorPadrao()
        {
            // Each payload sets one field to null or an empty string; the asserts expect 0, 0,
            // DateTime.MinValue and false.
            var comissao = JsonConvert.DeserializeObject<MovComissao>("{\"CdMovComissao\":7,\"CdPessoa\":null}");
            var os = JsonConvert.DeserializeObject<OrdemServicoSincronizacao>("{\"vl_os\":\"\"}");
            var item = JsonConvert.DeserializeObject<ItemOrdemServicoRetornoSincronizacao>("{\"dh_ult_alteracao\":null}");
            var config = JsonConvert.DeserializeObject<Configuracao>("{\"ExibeComissaoTablet\":null}");

            Assert.Equal(0, comissao.CdPessoa);
            Assert.Equal(0m, os.vl_os);
            Assert.Equal(DateTime.MinValue, item.dh_ult_alteracao);
            Assert.False(config.ExibeComissaoTablet);
        }

        [Fact]
        public void ValoresPresentesSaoLidosEDataMinimaVaiComoNula()
        {
            // CdPessoa and the flag arrive as strings, "42" and "1", while vl_os is a JSON number.
            var comissao = JsonConvert.DeserializeObject<MovComissao>("{\"CdPessoa\":\"42\"}");
            var os = JsonConvert.DeserializeObject<OrdemServicoSincronizacao>("{\"vl_os\":12.34}");
            var config = JsonConvert.DeserializeObject<Configuracao>("{\"ExibeComissaoTablet\":\"1\"}");

            Assert.Equal(42, comissao.CdPessoa);
            Assert.Equal(12.34m, os.vl_os);
            Assert.True(config.ExibeComissaoTablet);
            // A new item whose date was never set writes that date as null.
            Assert.Contains("\"dh_ult_alteracao\":null", JsonConvert.SerializeObject(new ItemOrdemServicoRetornoSincronizacao()));
        }
    }
}
