namespace GardaRen.Core.Models.Enums
{
    // Situação da visita (mesmos valores de Visita.NaoVisitado/Visitado/Cancelado)
    public enum Situacao
    {
        /// <summary>
        /// Code 0 is the one Visita names NaoVisitado.
        /// </summary>
        Agendado = 0,
        Visitado = 1,
        Cancelado = 2
    }
}
