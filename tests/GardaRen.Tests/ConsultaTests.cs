using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid;
using MvvmCross.Droid.Support.V7.RecyclerView;
using SQLite;
using Xunit;

namespace GardaRen.Tests
{
    public class ConsultaTests
    {
        private static readonly DateTime Hoje = DateTime.Today;

        private static async Task Produtos(SQLiteAsyncConnection db)
        {
            await db.InsertAllAsync(new[]
            {
                new Produto { CdProdutoExterno = 100, Codigo = "100", CodigoBarras = "7891000100103", Descricao = "Arroz 5kg", Situacao = Produto.Ativo },
                new Produto { CdProdutoExterno = 101, Codigo = "101", Descricao = "Feijão 1kg", Situacao = Produto.Ativo },
                new Produto { CdProdutoExterno = 102, Codigo = "102", Descricao = "Óleo antigo", Situacao = Produto.Inativo }
            });
        }

        private static string[] Titulos(string tipo) => UserDialogs.Mostrados.Where(m => m.Tipo == tipo).Select(m => m.Titulo).ToArray();

        [Fact]
        public async Task ContaEstoqueItemAItemERemoveItem()
        {
            var app = await CadastroTests.Entrar(async db =>
            {
                await CadastroTests.Cadastro(db, c => { c.ContEstoqueTablet = true; c.LiberaCodigoBarras = true; });
                await Produtos(db);
            });
            var home = app.Tela<HomeViewModel>();
            Assert.True(home.ExibeContagemEstoque);
            home.ContagemEstoqueCommand.Execute();
            var tela = await app.Esperar<ContagemEstoqueViewModel>();
            await app.Esperar(() => tela.ContagemEstoqueList != null && tela.Quantidade == 1);
            // A ligação do layout (ItemsSource da lista de itens contados).
            var fragmento = (Android.Support.V4.App.Fragment)app.Topo.View;
            fragmento.View.FindViewById<MvxRecyclerView>(Resource.Id.listItens).ItemsSource = tela.ContagemEstoqueList;

            async Task Contar(string codigo, decimal quantidade)
            {
                tela.CodigoProduto = codigo;
                tela.Quantidade = quantidade;
                await tela.DoAdicionarProduto();
            }

            await Contar("100", 3);
            await Contar("101", 2);
            await Contar("7891000100103", 4);
            await Contar("102", 1);
            await Contar("999", 1);
            await Contar("101", 0);
            Assert.Equal(new[] { "Produto inativo", "Produto não encontrado", "Informe a quantidade" }, Titulos("Alerta"));
            Assert.Equal(new[] { ("Arroz 5kg", 7m), ("Feijão 1kg", 2m) },
                tela.ContagemEstoqueList.Select(i => (i.ItemContagemEstoque.Produto.Descricao, i.ItemContagemEstoque.Quantidade)));
            var contados = await app.Banco.Table<ItemContagemEstoque>().OrderBy(i => i.CdProduto).ToListAsync();
            Assert.Equal(new[] { (100, 7m, (int?)1), (101, 2m, (int?)1) }, contados.Select(i => (i.CdProduto, i.Quantidade, i.CdFuncionario)));

            UserDialogs.Responder(true);
            tela.ContagemEstoqueList.First(i => i.ItemContagemEstoque.CdProduto == 101).ExcluiItem.Execute();
            await app.Esperar(() => tela.ContagemEstoqueList.Count == 1);
            await app.Esperar(() => app.Banco.Table<ItemContagemEstoque>().CountAsync().Result == 1);
            Assert.Equal(100, (await app.Banco.Table<ItemContagemEstoque>().FirstAsync()).CdProduto);
        }
    }
}
