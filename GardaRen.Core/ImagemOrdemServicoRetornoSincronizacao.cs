/*
 * A JSON shape for one image record: ImagemOrdemServicoSincronizacao's four fields plus the
 * cd_imagem_os key. Here cd_os goes through NullIntConverter.
 */
using GardaRen.Core.Helpers;
using Newtonsoft.Json;

namespace GardaRen.Core
{
    public class ImagemOrdemServicoRetornoSincronizacao
    {
        public int cd_imagem_os { get; set; }

        [JsonConverter(typeof(NullIntConverter))]
        public int cd_os { get; set; }

        public string nome_arquivo { get; set; }
        public string descricao_imagem { get; set; }
        public string imagem_mobile { get; set; }
    }
}
