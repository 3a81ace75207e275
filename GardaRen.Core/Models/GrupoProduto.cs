namespace GardaRen.Core.Models
{
	/// <summary>
	/// This class handles GrupoProduto data
	/// </summary>
	public class GrupoProduto
	{
		#region Properties
		/// <summary>
		/// No SQLite attributes here, so CdGrupoProduto is not marked as a key.
		/// </summary>
		public int CdGrupoProduto { get; set; }
        public string Descricao { get; set; }
		#endregion //Properties

		#region Constructors
		public GrupoProduto()
		{
		}

		#endregion //Constructors
    }
}
