namespace GardaRen.Core.Helpers
{
    // Linha de consultas SQL de um só valor ("SELECT ... AS Col").
    public class Scalar
    {
        /// <summary>
        /// Results are mapped by column name, so the query must alias its value as Col or
        /// ColDecimal; the other property stays 0.
        /// </summary>
        public int Col { get; set; }
        public decimal ColDecimal { get; set; }
    }
}
