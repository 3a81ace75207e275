/*
 * A three-field JSON shape naming a cd_itens_os, an exclusao_tablet flag and
 * cd_funcionario_exclusao.
 */
namespace GardaRen.Core
{
    public class ItemOrdemServicoDeleteSincronizacao
    {
        public int cd_itens_os { get; set; }
        public bool exclusao_tablet { get; set; }
        public int cd_funcionario_exclusao { get; set; }
    }
}
