/*
 * Reconciles local tables with a remote service in two directions. The Deletar methods fetch the
 * codes the server still holds for one table, subtract them from the codes stored locally, and
 * remove the leftovers with a single DELETE. Some of them also reset the referencing column in a
 * dependent table to 0. The Sincronizar methods map a local Pessoa, Veiculo or Visita onto a
 * payload with snake_case fields. A new record is inserted, after which the server-assigned code
 * is stored and the record is marked Sincronizado; an existing record updates the server row
 * addressed by its stored external code.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {
        /// <summary>
        /// Removes FormaPagamento rows whose external code the server no longer lists. Only rows
        /// with CdFormaPagtoExterno above 0 are candidates, so rows with 0 or a negative code are
        /// never deleted here. Example: local codes {2, 5, 9} and server codes {2, 9} leave {5},
        /// which gives DELETE ... IN (5).
        /// </summary>
        private async Task DeletarFormasPagto(string url, IDataService<FormaPagamento> dsFormaPagto)
        {
            // The select parameter asks the server for just the cd_forma_pagto column, which is
            // the only value the comparison needs.
            var listaFormaPagtoServidor = await FetchData<FormaPagamentoIdSincronizacao>(url + "forma_pagto?select=cd_forma_pagto");

            // The local column is aliased to cd_forma_pagto so one FormaPagamentoIdSincronizacao
            // type maps both lists. Except then yields the local codes absent on the server, with
            // duplicates collapsed.
            var formasPagtoNaoMais = (await dsFormaPagto.Query<FormaPagamentoIdSincronizacao>("SELECT CdFormaPagtoExterno AS cd_forma_pagto FROM FormaPagamento WHERE CdFormaPagtoExterno > 0")).Select(s => s.cd_forma_pagto)
                .Except(listaFormaPagtoServidor.Select(s => s.cd_forma_pagto)).ToList();

            // An empty difference returns early, so no statement with an empty IN list is ever
            // built or executed.
            if (!formasPagtoNaoMais.Any())
                return;

            // The codes are joined with commas directly into the IN list; for example {5, 12}
            // becomes IN (5,12).
            var sqlFormaPagto = $"DELETE FROM FormaPagamento WHERE CdFormaPagtoExterno IN ({String.Join(",", formasPagtoNaoMais)});";
            await dsFormaPagto.Execute(sqlFormaPagto);
        }

        /// <summary>
        /// Follows the same fetch, difference and delete steps for Comandas, keyed by CdComanda.
        /// Local rows with a code of 0 or below are left out of the comparison and survive.
        /// </summary>
        private async Task DeletarComandas(string url, IDataService<Comandas> dsComandas)
        {
            var listaComandasServidor = await FetchData<ComandasIdSincronizacao>(url + "comandas?select=cd_comanda");

            var comandasNaoMais = (await dsComandas.Query<ComandasIdSincronizacao>("SELECT CdComanda AS cd_comanda FROM Comandas WHERE CdComanda > 0")).Select(s => s.cd_comanda)
                .Except(listaComandasServidor.Select(s => s.cd_comanda)).ToList();

            if (!comandasNaoMais.Any())
                return;

            var sqlComandas = $"DELETE FROM Comandas WHERE CdComanda IN ({String.Join(",", comandasNaoMais)});";
            await dsComandas.Execute(sqlComandas);
        }

        /// <summary>
        /// Besides deleting the Ambiente rows, it sets CdAmbiente to 0 on Pedido rows that pointed
        /// at a removed code, so those pedidos are kept but lose the link. The Pedido update
        /// matches against the same external codes collected here.
        /// </summary>
        private async Task DeletarAmbientes(string url, IDataService<Ambiente> dsAmbientes, IDataService<Pedido> dsPedidos)
        {
            // The server is asked for CdAmbienteExterno, the same name the local model uses, so
            // Ambiente itself serves as the item type for the response.
            var listaAmbientesServidor = await FetchData<Ambiente>(url + "ambiente_tablet?select=CdAmbienteExterno");

            var ambientesNaoMais = (await dsAmbientes.Query<Ambiente>("SELECT CdAmbienteExterno FROM Ambiente WHERE CdAmbienteExterno > 0")).Select(s => s.CdAmbienteExterno)
                .Except(listaAmbientesServidor.Select(s => s.CdAmbienteExterno)).ToList();

            if (!ambientesNaoMais.Any())
                return;

            var sqlAmbiente = $"DELETE FROM Ambiente WHERE CdAmbienteExterno IN ({String.Join(",", ambientesNaoMais)});";
            var sqlPedido = $"UPDATE Pedido SET CdAmbiente = 0 WHERE CdAmbiente IN ({String.Join(",", ambientesNaoMais)});";
            // The delete runs before the Pedido update as two separate calls. If the second call
            // fails, the ambientes are already gone while the pedidos still hold the old codes.
            await dsAmbientes.Execute(sqlAmbiente);
            await dsPedidos.Execute(sqlPedido);
        }

        /// <summary>
        /// Applies the same difference-and-delete steps to FornecProd by CdFornecProdExterno,
        /// ignoring local rows whose code is 0 or below.
        /// </summary>
        private async Task DeletarFornecedoresProdutos(string url, IDataService<FornecProd> dsFornecProd)
        {
            var listaFornecedoresServidor = await FetchData<FornecProdSincronizacao>(url + "fornec_prod?select=cd_fornec_prod");

            var fornecedoresNaoMais = (await dsFornecProd.Query<FornecProdSincronizacao>("SELECT CdFornecProdExterno AS cd_fornec_prod FROM FornecProd WHERE CdFornecProdExterno > 0")).Select(s => s.cd_fornec_prod)
                .Except(listaFornecedoresServidor.Select(s => s.cd_fornec_prod)).ToList();

            if (!fornecedoresNaoMais.Any())
                return;

            var sqlFornecProd = $"DELETE FROM FornecProd WHERE CdFornecProdExterno IN ({String.Join(",", fornecedoresNaoMais)});";
            await dsFornecProd.Execute(sqlFornecProd);
        }

        /// <summary>
        /// The parameter dsAmbiente holds the GrupoPessoa service and runs both the query and the
        /// delete. dsPessoa then sets CdGrupoPessoa to 0 on every Pessoa that referenced a removed
        /// group.
        /// </summary>
        private async Task DeletarGruposPessoa(string url, IDataService<GrupoPessoa> dsAmbiente, IDataService<Pessoa> dsPessoa)
        {
            var listaGruposPessoaServidor = await FetchData<GrupoPessoa>(url + "grupo_pessoa_tablet?select=CdGrupoPessoaExterno");

            var gruposPessoaNaoMais = (await dsAmbiente.Query<GrupoPessoa>("SELECT CdGrupoPessoaExterno FROM GrupoPessoa WHERE CdGrupoPessoaExterno > 0")).Select(s => s.CdGrupoPessoaExterno)
                .Except(listaGruposPessoaServidor.Select(s => s.CdGrupoPessoaExterno)).ToList();

            if (!gruposPessoaNaoMais.Any())
                return;

            var sqlGrupoPessoa = $"DELETE FROM GrupoPessoa WHERE CdGrupoPessoaExterno IN ({String.Join(",", gruposPessoaNaoMais)});";
            var sqlPessoa = $"UPDATE Pessoa SET CdGrupoPessoa = 0 WHERE CdGrupoPessoa IN ({String.Join(",", gruposPessoaNaoMais)});";
            await dsAmbiente.Execute(sqlGrupoPessoa);
            await dsPessoa.Execute(sqlPessoa);
        }

        /// <summary>
        /// Unlike the filtered deletes, the local query has no &gt; 0 condition. Every MovComissao
        /// row takes part, and any code the server does not return, 0 included, is deleted.
        /// </summary>
        private async Task DeletarComissoes(string url, IDataService<MovComissao> dsMovComissao)
        {
            var listaComissoesServidor = await FetchData<MovComissao>(url + "mov_comissao_tablet?select=CdMovComissao");

            var comissoesNaoMais = (await dsMovComissao.Query<MovComissao>("SELECT CdMovComissao FROM MovComissao")).Select(s => s.CdMovComissao)
                .Except(listaComissoesServidor.Select(s => s.CdMovComissao)).ToList();

            if (!comissoesNaoMais.Any())
                return;

            var sqlMovComissao = $"DELETE FROM MovComissao WHERE CdMovComissao IN ({String.Join(",", comissoesNaoMais)});";
            await dsMovComissao.Execute(sqlMovComissao);
        }

        /// <summary>
        /// Also compares every local MovCpr row with no code filter, so a table the server returns
        /// empty for is cleared entirely.
        /// </summary>
        private async Task DeletarMovCpr(string url, IDataService<MovCpr> dsMovCpr)
        {
            var listaMovCprServidor = await FetchData<MovCpr>(url + "mov_cpr_tablet?select=CdMovCpr");

            var cprNaoMais = (await dsMovCpr.Query<MovCpr>("SELECT CdMovCpr FROM MovCpr")).Select(s => s.CdMovCpr)
                .Except(listaMovCprServidor.Select(s => s.CdMovCpr)).ToList();

            if (!cprNaoMais.Any())
                return;

            var sqlMovCpr = $"DELETE FROM MovCpr WHERE CdMovCpr IN ({String.Join(",", cprNaoMais)});";
            await dsMovCpr.Execute(sqlMovCpr);
        }

        /// <summary>
        /// The local side is read through ProdutoIdSincronizacao with CdProdutoExterno aliased to
        /// cd_produto. The server list is read as Produto and compared by its CdProdutoExterno, so
        /// both sides carry the same external code.
        /// </summary>
        private async Task DeletarProdutos(string url, IDataService<Produto> dsProduto)
        {
            var listaProdutos = await FetchData<Produto>(url + "produto_tablet?select=CdProdutoExterno");

            var produtosNaoMais = (await dsProduto.Query<ProdutoIdSincronizacao>("SELECT CdProdutoExterno AS cd_produto FROM Produto WHERE CdProdutoExterno > 0")).Select(s => s.cd_produto)
                .Except(listaProdutos.Select(s => s.CdProdutoExterno)).ToList();

            if (!produtosNaoMais.Any())
                return;

            var sqlProduto = $"DELETE FROM Produto WHERE CdProdutoExterno IN ({String.Join(",", produtosNaoMais)});";
            await dsProduto.Execute(sqlProduto);
        }

        /// <summary>
        /// Compares all local Email rows by CdEmail, with no filter, against the server list and
        /// deletes those the server no longer has.
        /// </summary>
        private async Task DeletarEmails(string url, IDataService<Email> dsEmail)
        {
            var listaEmailsServidor = await FetchData<Email>(url + "email_tablet?select=CdEmail");

            var emailsNaoMais = (await dsEmail.Query<Email>("SELECT CdEmail FROM Email")).Select(s => s.CdEmail)
                .Except(listaEmailsServidor.Select(s => s.CdEmail)).ToList();

            if (!emailsNaoMais.Any())
                return;

            var sqlEmail = $"DELETE FROM Email WHERE CdEmail IN ({String.Join(",", emailsNaoMais)});";
            await dsEmail.Execute(sqlEmail);
        }

        /// <summary>
        /// Deletes SituacaoOrdemServico rows the server no longer lists, considering only codes
        /// above 0. It then sets CdSituacaoOrdemServico to 0 on OrdemServico rows that used one of
        /// those situações.
        /// </summary>
        private async Task DeletarSituacaoOrdemServico(string url, IDataService<SituacaoOrdemServico> dsSituacaoOs, IDataService<OrdemServico> dsOrdemServico)
        {
            var listaSituacaoOsServidor = await FetchData<SituacaoOrdemServico>(url + "situacao_os_tablet?select=CdSituacaoOrdemServico");

            var situacoesOsNaoMais = (await dsSituacaoOs.Query<SituacaoOrdemServico>("SELECT CdSituacaoOrdemServico FROM SituacaoOrdemServico WHERE CdSituacaoOrdemServico > 0")).Select(s =>
                    s.CdSituacaoOrdemServico)
                .Except(listaSituacaoOsServidor.Select(s => s.CdSituacaoOrdemServico)).ToList();

            if (!situacoesOsNaoMais.Any())
                return;

            var sqlSitOs = $"DELETE FROM SituacaoOrdemServico WHERE CdSituacaoOrdemServico IN ({String.Join(",", situacoesOsNaoMais)});";
            var sqlOs = $"UPDATE OrdemServico SET CdSituacaoOrdemServico = 0 WHERE CdSituacaoOrdemServico IN ({String.Join(",", situacoesOsNaoMais)});";
            await dsSituacaoOs.Execute(sqlSitOs);
            await dsOrdemServico.Execute(sqlOs);
        }

        /// <summary>
        /// Removes local Veiculo rows whose CdVeiculoExterno, when above 0, is missing from the
        /// server list.
        /// </summary>
        private async Task DeletarVeiculos(string url, IDataService<Veiculo> dsVeiculo)
        {
            var listaVeiculoServidor = await FetchData<Veiculo>(url + "veiculo_tablet?select=CdVeiculoExterno");

            var veiculosNaoMais = (await dsVeiculo.Query<Veiculo>("SELECT CdVeiculoExterno FROM Veiculo WHERE CdVeiculoExterno > 0")).Select(s => s.CdVeiculoExterno)
                .Except(listaVeiculoServidor.Select(s => s.CdVeiculoExterno)).ToList();

            if (!veiculosNaoMais.Any())
                return;

            var sqlVeiculo = $"DELETE FROM Veiculo WHERE CdVeiculoExterno IN ({String.Join(",", veiculosNaoMais)});";
            await dsVeiculo.Execute(sqlVeiculo);
        }

        /// <summary>
        /// Sends a locally created Pessoa to the server and, on success, records the server's code
        /// locally.
        /// </summary>
        private async Task SincronizarPessoaNova(Models.Pessoa pessoa, string url, IDataService<Models.Pessoa> dsPessoa)
        {
            // The region comes from the current vendedor in Global, not from the pessoa itself;
            // when no vendedor is set it is sent as 0.
            int cdRegiao = Global.Vendedor?.CdRegiao ?? 0;

            // Most fields copy straight across under snake_case names. dt_ult_alt is stamped with
            // the device's current local time rather than taken from the record.
            PessoaNovaSincronizacao pes = new PessoaNovaSincronizacao
            {
                bairro = pessoa.Bairro,
                cat_empresa = pessoa.CategoriaEmpresa,
                cd_cidade = pessoa.CdCidade,
                cd_grupo_pessoa = pessoa.CdGrupoPessoa,
                cep = pessoa.Cep,
                cnpj = pessoa.Cnpj,
                complemento = pessoa.Complemento,
                contato = pessoa.Contato,
                cpf = pessoa.Cpf,
                dt_cadastro = pessoa.DataCadastro,
                email = pessoa.Email,
                endereco = pessoa.Logradouro,
                inscricao_e = pessoa.InscricaoEstadual,
                cd_regiao = cdRegiao,
                nome = pessoa.Nome,
                n_fantasia = pessoa.NomeFantasia,
                numero = pessoa.Numero,
                dt_ult_alt = DateTime.Now,
                telefone = pessoa.Telefone,
                tipo = pessoa.TipoPessoa,
                cd_vendedor = pessoa.CdVendedor
            };

            // InsertData yields a collection of returned rows. Only the first is used, and its
            // cd_pessoa is the code the server assigned to the new record.
            var retorno = (await InsertData<PessoaNovaSincronizacao, PessoaRetornoSincronizacao>(pes, url + "pessoa")).FirstOrDefault();

            // When nothing comes back, the local record is not modified: Sincronizado keeps its
            // value and CdPessoaExterno stays unset.
            if (retorno == null)
                return;

            // Both values are set before the single Update call, so the flag and the external code
            // are stored together.
            pessoa.Sincronizado = true;
            pessoa.CdPessoaExterno = retorno.cd_pessoa;
            await dsPessoa.Update(pessoa);
        }

        /// <summary>
        /// Pushes the current field values of an already-known Pessoa to its server row. Unlike the
        /// insert, the payload carries neither cd_regiao nor dt_cadastro, and the local record is
        /// not modified.
        /// </summary>
        private async Task SincronizarPessoaExistente(Models.Pessoa pessoa, string url, IDataService<Models.Pessoa> dsPessoa)
        {
            PessoaSincronizacao pes = new PessoaSincronizacao
            {
                bairro = pessoa.Bairro,
                cat_empresa = pessoa.CategoriaEmpresa,
                cd_cidade = pessoa.CdCidade,
                cd_grupo_pessoa = pessoa.CdGrupoPessoa,
                cep = pessoa.Cep,
                cnpj = pessoa.Cnpj,
                complemento = pessoa.Complemento,
                cpf = pessoa.Cpf,
                contato = pessoa.Contato,
                email = pessoa.Email,
                endereco = pessoa.Logradouro,
                inscricao_e = pessoa.InscricaoEstadual,
                nome = pessoa.Nome,
                n_fantasia = pessoa.NomeFantasia,
                numero = pessoa.Numero,
                telefone = pessoa.Telefone,
                tipo = pessoa.TipoPessoa,
                cd_vendedor = pessoa.CdVendedor,
                dt_ult_alt = DateTime.Now
            };

            // The query string selects the row by equality on cd_pessoa; for example,
            // CdPessoaExterno 42 gives pessoa?cd_pessoa=eq.42. The returned value is discarded.
            await UpdateData<PessoaSincronizacao, PessoaRetornoSincronizacao>(pes, $"{url}pessoa?cd_pessoa=eq.{pessoa.CdPessoaExterno}");
        }

        /// <summary>
        /// Inserts a local Veiculo on the server and, when a row is returned, stores its cd_veiculo
        /// as CdVeiculoExterno and marks the vehicle Sincronizado.
        /// </summary>
        private async Task SincronizarVeiculoNovo(Veiculo veiculo, string url, IDataService<Veiculo> dsVeiculo)
        {
            // sem_placa is true when Placa is null, empty or exactly "SEM PLACA". The match is
            // case-sensitive, so "sem placa" gives false while still being sent as placa.
            // cd_pessoa takes the vehicle's stored external owner code.
            VeiculoSincronizacao vei = new VeiculoSincronizacao
            {
                ano = veiculo.AnoFabricacao,
                ano_modelo = veiculo.AnoModelo,
                cd_pessoa = veiculo.CdPessoaExterno,
                chassi = veiculo.Chassi,
                combustivel = veiculo.Combustivel,
                cor = veiculo.Cor,
                frota = veiculo.Frota,
                km = veiculo.Km,
                modelo = veiculo.Modelo,
                motor = veiculo.Motor,
                observacao = veiculo.Observacao,
                sem_placa = String.IsNullOrEmpty(veiculo.Placa) || "SEM PLACA".Equals(veiculo.Placa),
                placa = veiculo.Placa,
                usuario = veiculo.Usuario,
                dh_ult_alteracao = DateTime.Now
            };

            // Only the first returned row matters; with none, the method returns before the local
            // vehicle is changed.
            var retorno = (await InsertData<VeiculoSincronizacao, VeiculoRetornoSincronizacao>(vei, url + "veiculo")).FirstOrDefault();

            if (retorno == null)
                return;

            veiculo.Sincronizado = true;
            veiculo.CdVeiculoExterno = retorno.cd_veiculo;
            await dsVeiculo.Update(veiculo);
        }

        /// <summary>
        /// Builds the same payload as the insert, including the sem_placa rule and a fresh
        /// dh_ult_alteracao, but sends it as an update.
        /// </summary>
        private async Task SincronizarVeiculoExistente(Veiculo veiculo, string url, IDataService<Veiculo> dsVeiculo)
        {
            VeiculoSincronizacao vei = new VeiculoSincronizacao
            {
                ano = veiculo.AnoFabricacao,
                ano_modelo = veiculo.AnoModelo,
                cd_pessoa = veiculo.CdPessoaExterno,
                chassi = veiculo.Chassi,
                combustivel = veiculo.Combustivel,
                cor = veiculo.Cor,
                frota = veiculo.Frota,
                km = veiculo.Km,
                modelo = veiculo.Modelo,
                motor = veiculo.Motor,
                observacao = veiculo.Observacao,
                sem_placa = String.IsNullOrEmpty(veiculo.Placa) || "SEM PLACA".Equals(veiculo.Placa),
                placa = veiculo.Placa,
                usuario = veiculo.Usuario,
                dh_ult_alteracao = DateTime.Now
            };

            // The target row is chosen by cd_veiculo=eq. with the stored external code. The local
            // Veiculo and its Sincronizado flag are left as they are.
            await UpdateData<VeiculoSincronizacao, VeiculoRetornoSincronizacao>(vei, $"{url}veiculo?cd_veiculo=eq.{veiculo.CdVeiculoExterno}");
        }

        /// <summary>
        /// Inserts a local Visita on the server after translating its owner from the local pessoa
        /// id to the pessoa's external code.
        /// </summary>
        private async Task SincronizarVisitaNova(Visita visita, string url, IDataService<Visita> dsVisita, IDataService<Models.Pessoa> dsPessoa)
        {
            // The lookup uses the local CdPessoa. If no pessoa is found, the null-conditional
            // below sends cd_pessoa as 0 instead of failing.
            var pessoa = await dsPessoa.Get(visita.CdPessoa);

            VisitaNovaSincronizacao vPerson = new VisitaNovaSincronizacao
            {
                cd_funcionario = visita.CdFuncionario,
                cd_pessoa = pessoa?.CdPessoaExterno ?? 0,
                data_programada = visita.DataHoraProgramada,
                data_visita = visita.DataHoraVisita,
                latitude = visita.Latitude,
                longitude = visita.Longitude,
                observacao = visita.Observacao,
                situacao = visita.Situacao,
                bairro = visita.Bairro,
                cd_cidade = visita.CdCidade,
                cep = visita.Cep,
                complemento = visita.Complemento,
                contato = visita.Contato,
                endereco = visita.Logradouro,
                numero = visita.Numero,
                telefone = visita.Telefone,
                observacao_pre_visita = visita.ObservacaoPreVisita
            };

            // The first returned row supplies cd_visita, which becomes CdVisitaExterno. The record
            // is then marked Sincronizado and saved through dsVisita.
            var retorno = (await InsertData<VisitaNovaSincronizacao, VisitaIdSincronizacao>(vPerson, url + "visita")).FirstOrDefault();

            if (retorno == null)
                return;

            visita.Sincronizado = true;
            visita.CdVisitaExterno = retorno.cd_visita;

            await dsVisita.Update(visita);
        }

        /// <summary>
        /// Resolves the owner the same way as the insert and sends the same VisitaNovaSincronizacao
        /// payload as an update to the row matching CdVisitaExterno. The local Visita is not
        /// modified.
        /// </summary>
        private async Task SincronizarVisitaExistente(Visita visita, string url, IDataService<Visita> dsVisita, IDataService<Models.Pessoa> dsPessoa)
        {
            var pessoa = await dsPessoa.Get(visita.CdPessoa);

            VisitaNovaSincronizacao vPerson = new VisitaNovaSincronizacao
            {
                cd_funcionario = visita.CdFuncionario,
                cd_pessoa = pessoa?.CdPessoaExterno ?? 0,
                data_programada = visita.DataHoraProgramada,
                data_visita = visita.DataHoraVisita,
                latitude = visita.Latitude,
                longitude = visita.Longitude,
                observacao = visita.Observacao,
                situacao = visita.Situacao,
                bairro = visita.Bairro,
                cd_cidade = visita.CdCidade,
                cep = visita.Cep,
                complemento = visita.Complemento,
                contato = visita.Contato,
                endereco = visita.Logradouro,
                numero = visita.Numero,
                telefone = visita.Telefone,
                observacao_pre_visita = visita.ObservacaoPreVisita
            };

            await UpdateData<VisitaNovaSincronizacao, VisitaIdSincronizacao>(vPerson, $"{url}visita?cd_visita=eq.{visita.CdVisitaExterno}");
        }

        public Task<string> SincronizarContagemEstoque(IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, IFileService fileService)
        {
            throw new NotImplementedException("Sincronização exclusiva completa não implementada neste módulo");
        }

        public Task<string> SincronizarInutilizacaoFaixa(InutilizarFaixaDTO inutilizar, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            throw new NotImplementedException("Inutilização de faixa não foi implementada neste módulo");
        }

        public Task<string> SincronizarMovimento(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService, bool deveImprimir = true, bool emitePeloPos = false)
        {
            throw new NotImplementedException("Sincronização exclusiva de movimentos não foi implementada neste módulo");
        }

        public Task<string> SincronizarCancelamento(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            throw new NotImplementedException("Sincronização de cancelamentos não foi implementada neste módulo");
        }
    }
}
