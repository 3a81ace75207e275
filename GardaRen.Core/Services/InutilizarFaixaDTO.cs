/*
 * Parameters for voiding a range of document numbers by model, series and year.
 */
namespace GardaRen.Core.Services
{
    public class InutilizarFaixaDTO
    {
        public int CdModelo { get; set; }
        public int Serie { get; set; }
        public int Ano { get; set; }
        public int NrInicial { get; set; }
        public int NrFinal { get; set; }
        public string Justificativa { get; set; }
    }
}
