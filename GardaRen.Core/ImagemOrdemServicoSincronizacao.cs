/*
 * A four-field JSON shape: a cd_os plus the strings nome_arquivo, descricao_imagem and
 * imagem_mobile.
 */
namespace GardaRen.Core
{
    public class ImagemOrdemServicoSincronizacao
    {
        public int cd_os { get; set; }
        public string nome_arquivo { get; set; }
        public string descricao_imagem { get; set; }
        public string imagem_mobile { get; set; }
    }
}
