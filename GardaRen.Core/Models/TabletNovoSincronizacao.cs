/*
 * Holds the data for a new tablet in snake_case: serial, model, version, system, company, internal
 * name, last access and an inactive flag. It has no behavior.
 */
using System;
namespace GardaRen.Core.Models
{
    public class TabletNovoSincronizacao
    {
        public string serial_tablet { get; set; }
        public DateTime dt_ultimo_acesso { get; set; }
        public string modelo_tablet { get; set; }
        public string versao_tablet { get; set; }
        public string sistema_tablet { get; set; }
        public int cd_empresa { get; set; }
        public string nome_interno { get; set; }
        public bool inativo { get; set; }
    }
}
