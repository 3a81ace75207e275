/*
 * Holds tablet data in snake_case like TabletNovoSincronizacao, plus its authorization id, a
 * last-change timestamp and a nullable number of months for keeping orders.
 */
using System;
namespace GardaRen.Core.Models
{
    public class TabletSincronizacao
    {
        public int cd_tablet_autorizado { get; set; }
        public string serial_tablet { get; set; }
        public DateTime dt_ultimo_acesso { get; set; }
        public string modelo_tablet { get; set; }
        public string sistema_tablet { get; set; }
        public string versao_tablet { get; set; }
        public int cd_empresa { get; set; }
        public string nome_interno { get; set; }
        public bool inativo { get; set; }
        public DateTime dh_ult_alteracao { get; set; }
        public int? meses_manter_pedido { get; set; }
    }
}
