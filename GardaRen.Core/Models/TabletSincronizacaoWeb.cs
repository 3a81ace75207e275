/*
 * Holds tablet identification in PascalCase. All properties are virtual, so a derived type can
 * override them, and the class has no behavior.
 */
namespace GardaRen.Core.Models
{
    public class TabletSincronizacaoWeb
    {
        public virtual int CdTabletAutorizado { get; set; }
        public virtual string SerialTablet { get; set; }
        public virtual string VersaoTablet { get; set; }
        public virtual string NomeInterno { get; set; }
        public virtual string SistemaTablet { get; set; }
        public virtual string ModeloTablet { get; set; }
    }
}
