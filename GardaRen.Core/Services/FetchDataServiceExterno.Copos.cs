using System.Threading.Tasks;
using GardaRen.Core.Models;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno
    {
        // Cup types are back-office data like the areas: each one the server lists is inserted or updated by its code.
        private async Task SincronizarCopos(string url, IDataService<Copos> dsCopos)
        {
            foreach (var copo in await FetchData<Copos>($"{url}copos_tablet"))
            {
                // Existence by code decides insert versus update; a code the server stops listing
                // stays on the tablet, since nothing here deletes.
                if (await dsCopos.Get(copo.CdCopos) == null)
                {
                    await dsCopos.Insert(copo);
                }
                else
                {
                    await dsCopos.Update(copo);
                }
            }
        }
    }
}
