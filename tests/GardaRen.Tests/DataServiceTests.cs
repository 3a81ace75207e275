using System.IO;
using System.Threading.Tasks;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using SQLite;
using Xunit;

namespace GardaRen.Tests
{
    public class DataServiceTests
    {
        [Fact]
        public async Task GravaConsultaAlteraEExcluiPelaFabrica()
        {
            var db = new SQLiteAsyncConnection(Path.Combine(Directory.CreateTempSubdirectory().FullName, "teste.db3"));
            await db.CreateTableAsync<Cidade>();
            IDataServiceFactory fabrica = new DataServiceFactory(db);
            var cidades = fabrica.CreateFactory<Cidade>();

            await cidades.InsertAll(new[]
            {
                new Cidade { CdCidade = 1, Descricao = "Curitiba", Uf = "PR" },
                new Cidade { CdCidade = 2, Descricao = "Londrina", Uf = "PR" },
                new Cidade { CdCidade = 3, Descricao = "Joinville", Uf = "SC" }
            });

            var doParana = await cidades.Get(c => c.Uf == "PR", c => c.Descricao, 1, 1, false);
            Assert.Equal("Curitiba", Assert.Single(doParana).Descricao);

            var londrina = await cidades.Get(2);
            londrina.Uf = "SC";
            await cidades.Update(londrina);
            await cidades.Delete(await cidades.Get(c => c.CdCidade == 3));

            Assert.Equal(new[] { 1, 2 }, await cidades.GetIds());
            Assert.Equal("SC", (await cidades.Get(2)).Uf);
        }
    }
}
