/*
 * Report list entry carrying a Pessoa, alongside the line entries.
 */
namespace GardaRen.Core.Models
{
    public class HeaderItemRelatorio : ListItemRelatorio
    {
        public Pessoa Pessoa { get; set; }
    }
}
