/*
 * Empty base type that lets header and line entries share one list.
 */
namespace GardaRen.Core.Models
{
    public class ListItemRelatorio
    {
    }
}
