/*
 * Synchronizes a tablet's local database with a web back end over JSON HTTP, and sends single
 * orders, reversals, cancellations, deletions and number-range voids to it. Each public operation
 * loads the Configuracao row with key 1, logs in with its stored credentials to get a bearer
 * token, then calls FetchData, InsertData or UpdateData, each of which builds a fresh HttpClient.
 * SincronizarTudo runs a fixed sequence: company upsert, removal of rows the server no longer
 * lists, per-table upserts over progress slices from 0 to 66, then saving the server clock as the
 * next timestamp. The busy flag and the timeout are shared instance state.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using Plugin.DeviceInfo;

namespace GardaRen.Core.Services
{
    /// <summary>
    /// Implements IFetchDataService against the REST endpoints under UrlWeb. One instance carries
    /// state between calls, so a later operation on the same instance sees the busy flag and the
    /// timeout left by an earlier one.
    /// </summary>
    public class FetchDataServiceWeb : IFetchDataService
    {
        /// <summary>
        /// Cleared at the start of each sync operation and returned by SincronizarTudo when its run
        /// finishes without an exception.
        /// </summary>
        private string _erros;
        /// <summary>
        /// Set to true by SincronizarTudo and reset in its finally block on every exit path. The
        /// order, reversal and cancellation methods only read it, and they return a busy message
        /// instead of starting while it is true.
        /// </summary>
        private bool _sincronizando;

        /// <summary>
        /// Base address prefixed to every endpoint path below, such as usuario/authenticate or
        /// produto/lista-id. The paths are appended directly, so the address must end with a slash.
        /// </summary>
        public static string UrlWeb = "https://back.example/api/";

        /// <summary>
        /// Request timeout in seconds, multiplied by 1000 when applied as milliseconds, so 120
        /// gives a two-minute limit. Operations replace it with Configuracao.TimeoutSincronizacao
        /// only after logging in, so each login uses whatever value the instance already held.
        /// </summary>
        private int _timeout = 120;

        /// <summary>
        /// The version string is sent to the server as VersaoTablet when the device registers
        /// itself during a full sync.
        /// </summary>
        public FetchDataServiceWeb(string versaoSoftware)
        {
            VersaoSoftware = versaoSoftware;
        }

        /// <summary>
        /// Setting this from outside changes the guard that every sync entry point checks before it
        /// starts.
        /// </summary>
        public bool Sincronizando
        {
            get { return _sincronizando; }
            set { _sincronizando = value; }
        }

        public string VersaoSoftware { get; set; }

        /// <summary>
        /// Posts the credentials as a JSON object and returns an anonymous object with Token and
        /// Mensagem, which callers read through dynamic. A token is returned only when the HTTP
        /// status is successful and the body's code equals 20000. In every other case Token is
        /// empty and Mensagem carries the body's message field, which the callers pass straight
        /// back to the user.
        /// </summary>
        public async Task<object> Login(string username, string password, string url)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromMilliseconds(_timeout * 1000);

                var dados = new
                {
                    username,
                    password
                };

                var jsonDados = JsonConvert.SerializeObject(dados);

                var content = new StringContent(jsonDados, Encoding.UTF8, "application/json");

                using (var response = await httpClient.PostAsync(url, content))
                {
                    // The body is read and parsed before the status check, so the server's message
                    // is still available when the status turns out to be a failure.
                    var responseContent = await response.Content.ReadAsStringAsync();
                    dynamic resposta = JsonConvert.DeserializeObject(responseContent);

                    try
                    {
                        // A non-success status throws here and is turned into an empty-token
                        // result instead of being propagated to the caller.
                        response.EnsureSuccessStatusCode();
                    }
                    catch (Exception)
                    {
                        var determinouErro = string.Empty;

                        return new
                        {
                            Token = determinouErro,
                            Mensagem = resposta?.message
                        };
                    }

                    // A successful HTTP status is not enough on its own: the application-level
                    // code in the body must also be 20000 for the login to count.
                    if (resposta.code == 20000)
                    {
                        return new
                        {
                            Token = resposta?.data?.token,
                            Mensagem = string.Empty
                        };
                    }
                    else
                    {
                        return new
                        {
                            Token = string.Empty,
                            Mensagem = resposta?.message
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Sends a GET with the bearer token and the tablet, serial and print-size headers, then
        /// unwraps the Data member of the JsonWrapper envelope. The status code is not checked, so
        /// an error response is parsed like any other body. Exceptions are rethrown, which lets
        /// SincronizarTudo's catch turn a failed fetch into its user message.
        /// </summary>
        public async Task<T> FetchData<T>(string url, string token = null, string serial = null, string tamanhoImpressao = "58")
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Each call creates and disposes its own client, so these headers apply to
                    // this single request only.
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    httpClient.DefaultRequestHeaders.Add("tablet", "true");
                    httpClient.DefaultRequestHeaders.Add("serial", serial);
                    httpClient.DefaultRequestHeaders.Add("tamanho", tamanhoImpressao);
                    httpClient.Timeout = TimeSpan.FromMilliseconds(_timeout * 1000);

                    using (var response = await httpClient.GetAsync(url))
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();

                        // List endpoints are read with JsonItemsWrapper as T, so a list response
                        // is unwrapped twice: Data here, then Items at the call site.
                        return JsonConvert.DeserializeObject<JsonWrapper<T>>(responseContent).Data;
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, leaving error handling to the caller.
                throw;
            }
        }

        /// <summary>
        /// Posts dados as JSON with the same headers as FetchData and returns the whole envelope,
        /// so callers can read both Data and Mensagem. Any failure, including a non-success status,
        /// produces default instead of an exception, which is why every caller reaches Data through
        /// null-conditional access.
        /// </summary>
        public async Task<JsonWrapper<X>> InsertData<T, X>(T dados, string url, string token = null, string serial = null, string tamanhoImpressao = "58")
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    httpClient.DefaultRequestHeaders.Add("tablet", "true");
                    httpClient.DefaultRequestHeaders.Add("serial", serial);
                    httpClient.DefaultRequestHeaders.Add("tamanho", tamanhoImpressao);
                    httpClient.Timeout = TimeSpan.FromMilliseconds(_timeout * 1000);

                    var jsonDados = JsonConvert.SerializeObject(dados);

                    var content = new StringContent(jsonDados, Encoding.UTF8, "application/json");

                    using (var response = await httpClient.PostAsync(url, content))
                    {
                        
                        var responseContent = await response.Content.ReadAsStringAsync();

                        // Throws on a non-success status; the general catch below turns that into
                        // the default result. The body has already been read at this point.
                        response.EnsureSuccessStatusCode();

                        return JsonConvert.DeserializeObject<JsonWrapper<X>>(responseContent);
                    }
                }
            }
            catch (WebException wex)
            {
                if (wex.Response != null)
                {
                    using (var errorResponse = (HttpWebResponse)wex.Response)
                    {
                        using (var reader = new System.IO.StreamReader(errorResponse.GetResponseStream()))
                        {
                            var error = reader.ReadToEnd();
                        }
                    }
                }

                return default(JsonWrapper<X>);
            }
            catch (Exception e)
            {
                return default(JsonWrapper<X>);
            }
        }

        /// <summary>
        /// Works like InsertData but sends a PUT and returns only Data, so a failed request and an
        /// envelope with null Data both come back as default(X). The URL goes through new Uri, so
        /// it must be absolute, which paths built on UrlWeb are.
        /// </summary>
        public async Task<X> UpdateData<T, X>(T dados, string url, string token = null, string serial = null, string tamanhoImpressao = "58")
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    httpClient.DefaultRequestHeaders.Add("tablet", "true");
                    httpClient.DefaultRequestHeaders.Add("serial", serial);
                    httpClient.DefaultRequestHeaders.Add("tamanho", tamanhoImpressao);
                    httpClient.Timeout = TimeSpan.FromMilliseconds(_timeout * 1000);

                    var jsonDados = JsonConvert.SerializeObject(dados);

                    var content = new StringContent(jsonDados, Encoding.UTF8, "application/json");

                    using (var response = await httpClient.PutAsync(new Uri(url), content))
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();

                        response.EnsureSuccessStatusCode();

                        return JsonConvert.DeserializeObject<JsonWrapper<X>>(responseContent).Data;
                    }
                }
            }
            catch (WebException wex)
            {
                if (wex.Response != null)
                {
                    using (var errorResponse = (HttpWebResponse)wex.Response)
                    {
                        using (var reader = new System.IO.StreamReader(errorResponse.GetResponseStream()))
                        {
                            var error = reader.ReadToEnd();
                        }
                    }
                }
                return default(X);
            }
            catch (Exception e)
            {
                return default(X);
            }
        }

        /// <summary>
        /// Downloads reference data into the local database, either fully or incrementally, and
        /// then pushes locally changed people. completo forces every table to be requested from
        /// DateTime.MinValue. The result is _erros on success, the login message when
        /// authentication fails, or a list of likely causes plus the exception text when any step
        /// throws. Every exit runs the finally block, which clears the busy flag.
        /// </summary>
        public async Task<string> SincronizarTudo(IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, IFileService fileService, bool completo, int idUnico = 0)
        {
            try
            {
                // Checked before the flag is set, so a rejected call returns without touching
                // _sincronizando.
                if (_sincronizando)
                    return "Já existe uma sincronização em andamento";

                _erros = string.Empty;
                _sincronizando = true;

                var dsCidade = dataServiceFactory.CreateFactory<Cidade>();
                var dsEmail = dataServiceFactory.CreateFactory<Email>();
                var dsEmpresa = dataServiceFactory.CreateFactory<Empresa>();
                var dsPedido = dataServiceFactory.CreateFactory<Pedido>();
                var dsItensPedido = dataServiceFactory.CreateFactory<ItemPedido>();
                var dsCondicao = dataServiceFactory.CreateFactory<CondicaoPagamento>();
                var dsTipoMovto = dataServiceFactory.CreateFactory<TipoMovimento>();
                var dsConfiguracao = dataServiceFactory.CreateFactory<Configuracao>();
                var dsPessoa = dataServiceFactory.CreateFactory<Pessoa>();
                var dsTabelaPreco = dataServiceFactory.CreateFactory<TabelaPreco>();
                var dsFuncionario = dataServiceFactory.CreateFactory<Funcionario>();
                var dsMovComissaoLancamento = dataServiceFactory.CreateFactory<MovComissao>();
                var dsProduto = dataServiceFactory.CreateFactory<Produto>();
                var dsImagemProduto = dataServiceFactory.CreateFactory<ImagemProduto>();
                var dsEmpresaInscricoes = dataServiceFactory.CreateFactory<EmpresaInscricoes>();

                // The configuration row with key 1 holds the credentials, timeout, device serial
                // and last sync time used throughout the run.
                Configuracao config = await dsConfiguracao.Get(1);

                // MinValue makes the server return every record. Otherwise only records changed
                // since the last completed run are requested.
                DateTime dhUltimaSincronizacao = completo ? DateTime.MinValue : config.DhUltimaSincronizacao;
                // Taken from the stored value even when completo is true, so a full download still
                // pushes unsynced local people unless the device has never completed a sync.
                DateTime dhUltimaSincronizacaoPessoa = config.DhUltimaSincronizacao;

                // Query string shared by the incremental endpoints. The timestamp is formatted as
                // year-month-day, a literal T, then hours, minutes, seconds and milliseconds.
                string stringPesquisa = "?DhUltimaSincronizacao=" + dhUltimaSincronizacao.ToString("yyyy-MM-ddTHH:mm:ss.fff");

                // Authenticates with the stored web credentials. An empty or whitespace token
                // counts as failure, and the login message becomes the method's result.
                dynamic usuarioLogado = await Login(config.UsuarioWeb, config.SenhaWeb, $"{UrlWeb}usuario/authenticate");
                string token = usuarioLogado.Token;
                string mensagemLogin = usuarioLogado.Mensagem;

                if (string.IsNullOrWhiteSpace(token))
                {
                    return mensagemLogin;
                }

                // Applied after login, so only the requests from here on use the configured
                // timeout.
                _timeout = config.TimeoutSincronizacao;

                // When the server's date cannot be read as a date, the device clock is used in its
                // place.
                DateTime dataServidor = await FetchData<DateTime?>($"{UrlWeb}data-hora") ?? DateTime.Now;

                // A stored timestamp ahead of the server clock would filter on a moment the server
                // has not reached, so the run requests everything from MinValue instead.
                if (dhUltimaSincronizacao > dataServidor)
                {
                    dhUltimaSincronizacao = DateTime.MinValue;

                    stringPesquisa = "?DhUltimaSincronizacao=" + dhUltimaSincronizacao.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                }

                string tableName = "empresa";
                // The company is fetched first and placed in Global.EmpresaAtual before any other
                // table is processed.
                var empresaWeb = await FetchData<Empresa>($"{UrlWeb}{tableName}{stringPesquisa}", token);

                // Upsert keyed on CdEmpresa: the record is inserted when no local row exists and
                // updated otherwise.
                var empresa = await dsEmpresa.Get(empresaWeb.CdEmpresa);

                if (empresa is null)
                {
                    await dsEmpresa.Insert(empresaWeb);
                }
                else
                {
                    await dsEmpresa.Update(empresaWeb);
                }

                Global.EmpresaAtual = empresaWeb;

                empresaWeb = null;

                // Deletions run before the upserts, so rows the server no longer lists are removed
                // locally before fresh data arrives.
                await DeletarProdutos(UrlWeb, dsProduto, token);
                await DeletarPessoas(UrlWeb, dsPessoa, token);
                await DeletarCondicoes(UrlWeb, dsCondicao, token);
                await DeletarInscricoes(UrlWeb, dsEmpresaInscricoes, token);

                // A serial is generated once per device. It is persisted by the configuration save
                // inside SincronizarTabletAutorizado, which runs next.
                if (string.IsNullOrWhiteSpace(config.SerialTablet))
                {
                    config.SerialTablet = Guid.NewGuid().ToString();
                }

                // The integer pairs give each step's start and end percent on the progress dialog,
                // chaining from 0 to 66, with Cidade, Produto and Pessoa getting the widest
                // slices. Tablet authorization throws when the server refuses the device, and that
                // aborts every remaining step.
                await SincronizarTabletAutorizado(UrlWeb, stringPesquisa, token, VersaoSoftware, config, dsConfiguracao, 0, 1, pDialog);
                await SincronizarConfiguracao(UrlWeb, stringPesquisa, token, 1, 2, config, dsConfiguracao, pDialog);
                await SincronizarEmail(UrlWeb, stringPesquisa, token, 2, 3, dsEmail, pDialog);
                await SincronizarEmpresaIncricoes(UrlWeb, stringPesquisa, token, 3, 4, dsEmpresaInscricoes, pDialog);
                await SincronizarCidade(UrlWeb, stringPesquisa, token, 4, 25, dsCidade, pDialog);
                await SincronizarProduto(UrlWeb, stringPesquisa, token, 25, 42, dsProduto, pDialog);
                await SincronizarFuncionario(UrlWeb, stringPesquisa, token, 42, 44, dsFuncionario, pDialog);
                // Pessoa also receives the stored last sync time, which decides whether local
                // changes are pushed to the server.
                await SincronizarPessoa(UrlWeb, stringPesquisa, token, 44, 57, dsPessoa, pDialog, dhUltimaSincronizacaoPessoa);
                await SincronizarCondicaoPagamento(UrlWeb, stringPesquisa, token, 57, 59, dsCondicao, pDialog);
                await SincronizarTipoMovimento(UrlWeb, stringPesquisa, token, 59, 63, dsTipoMovto, pDialog);
                await SincronizarNotasCanceladas(UrlWeb, stringPesquisa, token, 63, 66, dsPedido, pDialog);

                // The next incremental timestamp is the server clock read after all downloads,
                // falling back to the device clock. It is saved only when every step has
                // succeeded, so a failed run requests the same window again next time.
                config.DhUltimaSincronizacao = await FetchData<DateTime?>($"{UrlWeb}data-hora") ?? DateTime.Now;

                await dsConfiguracao.Update(config);
            }
            catch (Exception e)
            {
                // Any exception from a step ends the run here. The returned text lists likely
                // causes, followed by the exception message.
                return $"Possíveis Causas:\n • Endereço (URL) do servidor incorreto\n • Servidor de dados inacessível\n • Tarefa do servidor parada\n • Sua conexão de Internet\n\n{e.Message}";
            }
            finally
            {
                _sincronizando = false;
            }
            // Reached only when every step has completed.
            return _erros;
        }

        /// <summary>
        /// Sends one order to the server for fiscal emission and applies the result locally. An
        /// order flagged DeletarWeb is deleted on the server instead. When the order's customer has
        /// never reached the server, people are synchronized first so the order can carry the
        /// customer's external code. Errors come back as text and are never thrown.
        /// </summary>
        public async Task<string> SincronizarMovimento(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService, bool deveImprimir = true, bool emitePeloPos = false)
        {
            try
            {
                if (_sincronizando)
                    return "Já existe uma sincronização em andamento";

                _erros = string.Empty;

                if (pedido.DeletarWeb)
                {
                    return await DeletarMovimento(pedido, dataServiceFactory);
                }

                var dsPedido = dataServiceFactory.CreateFactory<Pedido>();
                var dsPessoa = dataServiceFactory.CreateFactory<Pessoa>();
                var dsitensPedido = dataServiceFactory.CreateFactory<ItemPedido>();

                Configuracao config = await dataServiceFactory.CreateFactory<Configuracao>().Get(1);

                // Uses the stored timestamp as it is, without the full-sync option or the clock
                // check that SincronizarTudo applies.
                DateTime dhUltimaSincronizacao = config.DhUltimaSincronizacao;

                string stringPesquisa = "?DhUltimaSincronizacao=" + dhUltimaSincronizacao.ToString("yyyy-MM-ddTHH:mm:ss.fff");

                dynamic usuarioLogado = await Login(config.UsuarioWeb, config.SenhaWeb, $"{UrlWeb}usuario/authenticate");
                string token = usuarioLogado.Token;
                string mensagemLogin = usuarioLogado.Mensagem;

                if (string.IsNullOrWhiteSpace(token))
                {
                    return mensagemLogin;
                }

                _timeout = config.TimeoutSincronizacao;

                // Print-width header: a missing configuration or a zero TamanhoImpressao gives
                // "58", and any other value gives "80".
                var tamImp = (config?.TamanhoImpressao ?? 0) == 0 ? "58" : "80";

                // A CdPessoaExterno of 0 means the customer exists only on this device.
                if (pedido.Pessoa != null && pedido.Pessoa.CdPessoaExterno == 0)
                {
                    await DeletarPessoas(UrlWeb, dsPessoa, token);
                    // A null progress dialog is passed here; SincronizarPessoa checks for null
                    // before using it. The push phase that creates local-only people on the server
                    // runs only when the stored timestamp is later than MinValue.
                    await SincronizarPessoa(UrlWeb, stringPesquisa, token, 44, 57, dsPessoa, null, dhUltimaSincronizacao);

                    // Reloads the customer by internal key to pick up the external code written by
                    // the push, then copies that code onto the order.
                    pedido.Pessoa = await dsPessoa.Get(pedido.Pessoa.CdPessoaInterno);
                    pedido.CdPessoaExterno = pedido.Pessoa.CdPessoaExterno;
                }

                mensagemLogin = await SincronizarMovimentoNovo(pedido, UrlWeb, dsPedido, dsitensPedido, token, fileService, tamImp, config?.TipoImpressao ?? 0, deveImprimir, emitePeloPos);
                return mensagemLogin;
            }
            catch (Exception e)
            {
                return $"Possíveis Causas:\n • Endereço (URL) do servidor incorreto\n • Servidor de dados inacessível\n • Tarefa do servidor parada\n • Sua conexão de Internet\n\n{e.Message}";
            }
        }

        /// <summary>
        /// Sends a reversal of an order that was already emitted and returns the server's message
        /// or an error text. It follows the same login and print-width steps as
        /// SincronizarMovimento but does no people sync.
        /// </summary>
        public async Task<string> SincronizarEstorno(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            try
            {
                if (_sincronizando)
                    return "Já existe uma sincronização em andamento";

                _erros = string.Empty;

                var dsPedido = dataServiceFactory.CreateFactory<Pedido>();
                var dsitensPedido = dataServiceFactory.CreateFactory<ItemPedido>();

                Configuracao config = await dataServiceFactory.CreateFactory<Configuracao>().Get(1);

                dynamic usuarioLogado = await Login(config.UsuarioWeb, config.SenhaWeb, $"{UrlWeb}usuario/authenticate");
                string token = usuarioLogado.Token;
                string mensagemLogin = usuarioLogado.Mensagem;

                if (string.IsNullOrWhiteSpace(token))
                {
                    return mensagemLogin;
                }

                _timeout = config.TimeoutSincronizacao;

                var tamImp = (config?.TamanhoImpressao ?? 0) == 0 ? "58" : "80";

                mensagemLogin = await SincronizarEstornoNovo(pedido, UrlWeb, dsPedido, dsitensPedido, token, fileService, tamImp, config?.TipoImpressao ?? 0);
                return mensagemLogin;
            }
            catch (Exception e)
            {
                return $"Possíveis Causas:\n • Endereço (URL) do servidor incorreto\n • Servidor de dados inacessível\n • Tarefa do servidor parada\n • Sua conexão de Internet\n\n{e.Message}";
            }
        }

        /// <summary>
        /// Downloads payment conditions changed since the timestamp and upserts each one by
        /// CdCondicaoPagamentoExterno, moving the progress bar after every item.
        /// </summary>
        private async Task SincronizarCondicaoPagamento(string url, string stringPesquisa, string token, int outputStart, int outputEnd, IDataService<CondicaoPagamento> dsCondicao, IProgressDialog pDialog)
        {
            pDialog.Title = "Sincronizando\nCondição";

            var tableName = "condicao-pagamento";

            var listaCondicaoEmp = await FetchData<JsonItemsWrapper<CondicaoPagamento>>($"{url}{tableName}{stringPesquisa}", token);

            List<CondicaoPagamento> listaCondicao = listaCondicaoEmp?.Items ?? new List<CondicaoPagamento>();

            int inputEnd = listaCondicao.Count;
            int pos = 0;

            while (pos < inputEnd)
            {
                var condicao = listaCondicao[pos];

                var condicaoAtual = await dsCondicao.Get(condicao.CdCondicaoPagamentoExterno);

                if ((condicaoAtual) == null)
                {
                    await dsCondicao.Insert(condicao);
                }
                else
                {
                    await dsCondicao.Update(condicao);
                }

                // Linear interpolation over this step's slice: with start 57, end 59 and 4 items,
                // pos 2 gives 57 + 2 / 4 × 2 = 58. The float cast keeps the per-item share from
                // truncating to zero. Because pos stops one short of inputEnd, the last item stays
                // just below the end value.
                float percent = outputStart + (float)(outputEnd - outputStart) / inputEnd * pos;

                float progress = percent;
                // The float is truncated only when assigned, so a value like 57.5 displays as 57.
                if (pDialog is not null && progress != pDialog.PercentComplete)
                {
                    pDialog.PercentComplete = (int)progress;
                }

                ++pos;
            }

            // After the upserts, conditions whose Inativo is NULL get an explicit 0, so later
            // filters on Inativo see a value.
            await dsCondicao.Execute($"UPDATE CondicaoPagamento SET Inativo = 0 WHERE Inativo IS NULL", Array.Empty<object>());
        }

        /// <summary>
        /// Inscriptions are requested without the timestamp, so every run downloads the whole list.
        /// Each row is matched through a predicate on CdEmpresaInscricoesExterno rather than a key
        /// lookup.
        /// </summary>
        private async Task SincronizarEmpresaIncricoes(string url, string stringPesquisa, string token, int outputStart, int outputEnd, IDataService<EmpresaInscricoes> dsEmpresaInscricao, IProgressDialog pDialog)
        {
            pDialog.Title = "Sincronizando\nInscrições";

            var tableName = "empresa-inscricoes";

            var listaEmpresaInscricaoWrap = await FetchData<JsonItemsWrapper<EmpresaInscricoes>>($"{url}{tableName}", token);

            List<EmpresaInscricoes> listaInscricoes = listaEmpresaInscricaoWrap?.Items ?? new List<EmpresaInscricoes>();

            int inputEnd = listaInscricoes.Count;
            int pos = 0;

            while (pos < inputEnd)
            {
                EmpresaInscricoes EmpresaInscricao = listaInscricoes[pos];

                var EmpresaInscricaoAtual = await dsEmpresaInscricao.Get(g => g.CdEmpresaInscricoesExterno == EmpresaInscricao.CdEmpresaInscricoesExterno);

                if ((EmpresaInscricaoAtual) == null)
                {
                    await dsEmpresaInscricao.Insert(EmpresaInscricao);
                }
                else
                {
                    await dsEmpresaInscricao.Update(EmpresaInscricao);
                }

                // Same per-item progress formula as the other list steps.
                float percent = outputStart + (float)(outputEnd - outputStart) / inputEnd * pos;

                float progress = percent;
                if (pDialog is not null && progress != pDialog.PercentComplete)
                {
                    pDialog.PercentComplete = (int)progress;
                }

                ++pos;
            }
        }

        /// <summary>
        /// Upserts movement types keyed by CdTipoMovimento, using the timestamp filter and the
        /// per-item progress formula.
        /// </summary>
        private async Task SincronizarTipoMovimento(string url, string stringPesquisa, string token, int outputStart, int outputEnd, IDataService<TipoMovimento> dsTipoMovto, IProgressDialog pDialog)
        {
            pDialog.Title = "Sincronizando\nTipo Movimento";

            var tableName = "tipo-movimento";

            var listaTipoMovtoEmp = await FetchData<JsonItemsWrapper<TipoMovimento>>($"{url}{tableName}{stringPesquisa}", token);

            List<TipoMovimento> listaTipoMov = listaTipoMovtoEmp?.Items ?? new List<TipoMovimento>();

            int inputEnd = listaTipoMov.Count;
            int pos = 0;

            while (pos < inputEnd)
            {
                var tipoMovimento = listaTipoMov[pos];

                var tipoMovimentoAtual = await dsTipoMovto.Get(tipoMovimento.CdTipoMovimento);

                if ((tipoMovimentoAtual) == null)
                {
                    await dsTipoMovto.Insert(tipoMovimento);
                }
                else
                {
                    await dsTipoMovto.Update(tipoMovimento);
                }

                float percent = outputStart + (float)(outputEnd - outputStart) / inputEnd * pos;

                float progress = percent;
                if (pDialog is not null && progress != pDialog.PercentComplete)
                {
                    pDialog.PercentComplete = (int)progress;
                }

                ++pos;
            }
        }

        /// <summary>
        /// Registers this device with the server, sending its model, platform, version, configured
        /// name and serial; the serial also goes in the serial header. On success the server's
        /// tablet code and device name replace the local ones, and the configuration is saved,
        /// which also persists a newly generated serial.
        /// </summary>
        private async Task SincronizarTabletAutorizado(string url, string stringPesquisa, string token, string versaoSoftware, Configuracao config, IDataService<Configuracao> dsConfiguracao, int outputStart, int outputEnd, IProgressDialog pDialog)
        {
            pDialog.PercentComplete = outputStart;
            pDialog.Title = "Autorizando\nDispositivo";

            var deviceInfo = CrossDeviceInfo.Current;

            var tabletWeb = new TabletSincronizacaoWeb
            {
                ModeloTablet = deviceInfo.Model,
                SerialTablet = config.SerialTablet,
                NomeInterno = config.NomeDispositivo,
                SistemaTablet = $"{deviceInfo.Platform}: {deviceInfo.Version}",
                VersaoTablet = versaoSoftware
            };

            var resultTabletAutorizado = await InsertData<TabletSincronizacaoWeb, TabletSincronizacaoWeb>(tabletWeb, $"{url}tablet/insert", token, config.SerialTablet);

            // The result is 0 when the envelope, its Data or the code is missing, because each
            // null falls back to 0. In that case the thrown account-limit message is what
            // SincronizarTudo returns to the user.
            if (0.Equals(resultTabletAutorizado?.Data?.CdTabletAutorizado ?? 0))
            {
                throw new Exception($"Houve um erro ao tentar adicionar esse tablet como autorizado ao sincronizar.\nVerifique se o limite da sua conta não foi atingido.");
            }

            config.CdTablet = resultTabletAutorizado.Data.CdTabletAutorizado;
            config.NomeDispositivo = resultTabletAutorizado.Data.NomeInterno;

            await dsConfiguracao.Update(config);

            pDialog.PercentComplete = outputEnd;
        }

        /// <summary>
        /// Takes the default payment condition from the server's configuration and forces the
        /// remaining tablet options to fixed values. It then mirrors the settings into Global, so
        /// the running app sees them without reloading. The configuration is requested without the
        /// timestamp, so every run reads it.
        /// </summary>
        private async Task SincronizarConfiguracao(string url, string stringPesquisa, string token, int outputStart, int outputEnd, Configuracao config, IDataService<Configuracao> dsConfiguracao, IProgressDialog pDialog)
        {
            pDialog.Title = "Sincronizando\nConfiguração";
            pDialog.PercentComplete = outputStart;
            //Configuração da empresa
            var configWeb = await FetchData<ConfiguracaoWeb>($"{url}configuracao", token);

            //Configuração
            config.CdCondicaoPagamentoPadrao = configWeb.CdCondicaoPagamento;
            // Fixed values written on every sync, overriding whatever was stored locally.
            config.RelatorioZebrado = true;
            config.PermiteLetrasProduto = true;
            config.OrdenarComprados = false;
            config.TipoPedido = TipoPedido.Web;
            config.ExibeComissaoTablet = false;
            config.NaoPermitirNegativarPedido = false;
            config.AdicaoSeparadaTablet = false;
            config.VersaoMinimaTablet = "0.0.0.1904";
            config.BloqueiaAtualizacaoMobile = false;
            config.TrocaTablet = false;
            config.OrcamentoTablet = false;
            config.OrdemCompraTablet = false;
            config.OrdemCompraCustoTablet = false;
            config.ModuloConsulta = false;
            config.UtilizaImagemTablet = false;
            config.LiberaCodigoBarras = false;
            config.InserirEanTrib = false;
            config.IsWeb = true;
            config.ConsultaMovCprTablet = false;
            config.HabilitarVisitasTablet = false;
            config.ExibirTodosMovCprTablet = false;
            config.HabilitarImpNaoFiscalPedAndroid = false;
            config.InserirProdutoDiretoPedAndroid = false;
            config.ManterLeitorBarrasAbertoPedAndroid = false;
            config.ExibirImagensImpressaoPedAndroid = false;
            config.ExibirCodigoProdutoPedAndroid = false;
            config.ExibirQuantidadePedAndroid = false;
            config.ExibirFormaPagtoPedAndroid = false;
            config.ExibirCustoProdutoAndroid = false;
            config.ExibirEanTribAndroid = false;
            config.ProdutoSugeridoAndroid = false;
            config.ExibirFretePedAndroid = false;
            config.EnviaEmailSes = false;
            config.ExibirClientesSemVendedor = false;
            config.ContEstoqueTablet = false;
            config.VisitasNaoObrigarGps = false;
            config.SemVeiculoOs = false;
            config.BuscarVeiculoOs = false;
            config.ExibirCnpjPreVendas = false;
            config.ImagemOrdemServico = false;
            config.AplicarIndiceCondicaoPedido = false;
            config.PesquisaProdutoAvancada = false;
            config.UsuarioPos = config.UsuarioPos;
            config.SenhaPos = config.SenhaPos;
            config.SerialPos = config.SerialPos;
            config.IdCobranca = config.IdCobranca;
            config.SeqCobranca = config.SeqCobranca;
            config.ChaveAssinatura = config.ChaveAssinatura;
            config.TokenPos = config.TokenPos;
            config.EmiteNfcePos = config.EmiteNfcePos;
            
            // The Global mirrors are copied after the overrides above, so they reflect the forced
            // values. Fields not assigned above, such as HabilitarProdutosEmPedidoTablet, pass on
            // their stored values.
            Global.NaoPermitirNegativarPedido = config.NaoPermitirNegativarPedido;
            Global.ExibeComissaoTablet = config.ExibeComissaoTablet;
            Global.ConsultaMovCprTablet = config.ConsultaMovCprTablet;
            Global.ModuloContagemEstoque = config.ContEstoqueTablet;
            Global.HabilitarVisitasTablet = config.HabilitarVisitasTablet;
            Global.HabilitarProdutosEmPedidoTablet = config.HabilitarProdutosEmPedidoTablet;
            Global.ExibirTodosMovCprTablet = config.ExibirTodosMovCprTablet;
            Global.PedidoInternoResumidoTablet = config.PedidoInternoResumidoTablet;
            Global.PedidoInternoSemItensTablet = config.PedidoInternoSemItensTablet;
            Global.AdicaoSeparadaTablet = config.AdicaoSeparadaTablet;
            Global.ExibeTroca = config.TrocaTablet;
            Global.ExibeOrcamento = config.OrcamentoTablet;
            Global.ExibeOrdemCompra = config.OrdemCompraTablet;
            Global.ExibeCustoOrdemCompra = config.OrdemCompraCustoTablet;
            Global.ExibeImagem = config.UtilizaImagemTablet;
            Global.LiberaCodigoBarras = config.LiberaCodigoBarras;
            Global.InserirEanTrib = config.InserirEanTrib;
            Global.ModuloConsulta = config.ModuloConsulta;
            Global.TipoPedido = config.TipoPedido;
            Global.IsWeb = config.IsWeb;
            Global.CondicaoPagamentoPadrao = config.CdCondicaoPagamentoPadrao;
            Global.SemVeiculoOs = config.SemVeiculoOs;
            Global.BuscarVeiculoOs = config.BuscarVeiculoOs;
            Global.ImagemOrdemServico = config.ImagemOrdemServico;
            Global.ExibirProdutoSugerido = config.ProdutoSugeridoAndroid;
            // Persists the overridden configuration before the progress bar reaches this step's
            // end.
            await dsConfiguracao.Update(config);

            pDialog.PercentComplete = outputEnd;
        }

        /// <summary>
        /// The e-mail settings arrive as a single record with no timestamp filter and are upserted
        /// by CdEmail.
        /// </summary>
        private async Task SincronizarEmail(string url, string stringPesquisa, string token, int outputStart, int outputEnd, IDataService<Email> dsEmail, IProgressDialog pDialog)
        {
            pDialog.Title = "Sincronizando\nE-mail";
            pDialog.PercentComplete = outputStart;

            var email = await FetchData<Email>($"{url}email", token);

            var emailAtual = await dsEmail.Get(email.CdEmail);

            if (emailAtual == null)
            {
                await dsEmail.Insert(email);
            }
            else
            {
                await dsEmail.Update(email);
            }
            pDialog.PercentComplete = outputEnd;
        }

        /// <summary>
        /// Cities are handled in bulk. Local ids are loaded once and the download is split into
        /// rows to insert and rows to update, so progress jumps straight from this step's start to
        /// its end.
        /// </summary>
        private async Task SincronizarCidade(string url, string stringPesquisa, string token, int outputStart, int outputEnd, IDataService<Cidade> dsCidade, IProgressDialog pDialog)
        {
            pDialog.Title = "Sincronizando\nCidade";

            var tableName = "cidade";

            var listaCidadeWrap = await FetchData<JsonItemsWrapper<Cidade>>($"{url}{tableName}{stringPesquisa}", token);

            List<Cidade> listaCidade = listaCidadeWrap?.Items ?? new List<Cidade>();

            pDialog.PercentComplete = outputStart;

            var idsBase = await dsCidade.GetIds();

            // Example: with local ids {1, 2} and downloaded cities 2 and 3, city 3 is inserted and
            // city 2 is updated.
            var importarCidades = listaCidade.Where(w => !idsBase.Any(a => a == w.CdCidade)).ToList();
            var cidadesAtualizar = listaCidade.Where(w => idsBase.Any(a => a == w.CdCidade)).ToList();

            await dsCidade.InsertAll(importarCidades);
            await dsCidade.UpdateAll(cidadesAtualizar);

            pDialog.PercentComplete = outputEnd;
        }

        /// <summary>
        /// Upserts products by CdProdutoExterno while keeping the local image file name where it
        /// still applies.
        /// </summary>
        private async Task SincronizarProduto(string url, string stringPesquisa, string token, int outputStart, int outputEnd, IDataService<Produto> dsProduto, IProgressDialog pDialog)
        {
            pDialog.Title = "Sincronizando\nProduto";

            var tableName = "produto";

            var listaProdutosEmp = await FetchData<JsonItemsWrapper<Produto>>($"{url}{tableName}{stringPesquisa}", token);

            List<Produto> listaProduto = listaProdutosEmp?.Items ?? new List<Produto>();

            int inputEnd = listaProduto.Count;
            int pos = 0;

            while (pos < inputEnd)
            {
                var produto = listaProduto[pos];

                var produtoAtual = await dsProduto.Get(produto.CdProdutoExterno);

                if ((produtoAtual) == null)
                {
                    // A new product starts with the placeholder image name.
                    produto.NomeImagem = "semimagem.png";
                    await dsProduto.Insert(produto);
                }
                else
                {
                    // An existing product keeps its local NomeImagem only when it already has one
                    // and the server still reports PossuiImagem. For example, a product whose
                    // server flag has turned false goes back to the placeholder.
                    produto.NomeImagem = string.IsNullOrWhiteSpace(produtoAtual.NomeImagem) || !produto.PossuiImagem ? "semimagem.png" : produtoAtual.NomeImagem;
                    await dsProduto.Update(produto);
                }


                float percent = outputStart + (float)(outputEnd - outputStart) / inputEnd * pos;

                float progress = percent;
                if (pDialog is not null && progress != pDialog.PercentComplete)
                {
                    pDialog.PercentComplete = (int)progress;
                }

                ++pos;
            }
        }

        /// <summary>
        /// Upserts employees from the usuario endpoint and refreshes Global.Vendedor when a record
        /// matches the current seller's CdVendedor.
        /// </summary>
        private async Task SincronizarFuncionario(string url, string stringPesquisa, string token, int outputStart, int outputEnd, IDataService<Funcionario> dsFuncionario, IProgressDialog pDialog)
        {
            pDialog.Title = "Sincronizando\nFuncionario";

            var tableName = "usuario";

            var listaFuncionariosEmp = await FetchData<JsonItemsWrapper<Funcionario>>($"{url}{tableName}{stringPesquisa}", token);

            List<Funcionario> listaFuncionario = listaFuncionariosEmp?.Items ?? new List<Funcionario>();

            int inputEnd = listaFuncionario.Count;
            int pos = 0;

            while (pos < inputEnd)
            {
                var funcionario = listaFuncionario[pos];

                var funcionarioAtual = await dsFuncionario.Get(funcionario.CdFuncionario);

                if ((funcionarioAtual) == null)
                {
                    await dsFuncionario.Insert(funcionario);
                }
                else
                {
                    await dsFuncionario.Update(funcionario);
                }

                // Global.Vendedor is read later by SincronizarPessoaNova, so it is replaced with
                // the freshly downloaded record.
                if (funcionario.CdFuncionario == Global.CdVendedor)
                {
                    Global.Vendedor = funcionario;
                }

                float percent = outputStart + (float)(outputEnd - outputStart) / inputEnd * pos;

                float progress = percent;
                if (pDialog is not null && progress != pDialog.PercentComplete)
                {
                    pDialog.PercentComplete = (int)progress;
                }

                ++pos;
            }

        }

        /// <summary>
        /// Runs in two phases. First it downloads people and upserts them locally. Then, if the
        /// device has synced before, it pushes every local person still marked unsynced. pDialog
        /// may be null when called from SincronizarMovimento.
        /// </summary>
        private async Task SincronizarPessoa(string url, string stringPesquisa, string token, int outputStart, int outputEnd, IDataService<Pessoa> dsPessoa, IProgressDialog pDialog, DateTime dhUltimaSincronizacaoPessoa)
        {
            if (pDialog is not null)
                pDialog.Title = "Sincronizando\nPessoa";

            string tableName = "pessoa";

            var listaPessoasEmp = await FetchData<JsonItemsWrapper<Pessoa>>($"{url}{tableName}{stringPesquisa}", token);

            List<Pessoa> listaPessoa = listaPessoasEmp?.Items ?? new List<Pessoa>();

            int inputEnd = listaPessoa.Count;
            int pos = 0;

            while (pos < inputEnd)
            {
                var pessoa = listaPessoa[pos];

                // Downloaded records are marked synchronized, so the push phase below does not
                // send them back to the server.
                pessoa.Sincronizado = true;
                pessoa.TipoVenda = TipoVenda.Todos;

                // Looks up existing rows by CdPessoaExterno; the first match decides whether an
                // update happens.
                var listaBuscaPessoa = await dsPessoa.Get<Pessoa>(prop => prop.CdPessoaExterno == pessoa.CdPessoaExterno, null, null, null, true);

                if (!string.IsNullOrWhiteSpace(pessoa.Cpf))
                {
                    // Document numbers are stored as digits only: 111.222.333-44 becomes
                    // 11122233344, and a CNPJ also loses its slash.
                    pessoa.Cpf = pessoa.Cpf.Replace(".", "").Replace("-", "");
                }

                if (!string.IsNullOrWhiteSpace(pessoa.Cnpj))
                {
                    pessoa.Cnpj = pessoa.Cnpj.Replace(".", "").Replace("/", "").Replace("-", "");
                }

                if (listaBuscaPessoa == null || listaBuscaPessoa.Count == 0)
                {
                    await dsPessoa.Insert(pessoa);
                }
                else if (pessoa.DhAlteracao >= listaBuscaPessoa[0].DhAlteracaoInterna)
                {
                    // Keeps the local primary key, so Update targets the existing row instead of
                    // the downloaded key.
                    pessoa.CdPessoaInterno = listaBuscaPessoa[0].CdPessoaInterno;
                    await dsPessoa.Update(pessoa);
                }

                float percent = outputStart + (float)(outputEnd - outputStart) / inputEnd * pos;

                float progress = percent;
                if (pDialog is not null && progress != pDialog.PercentComplete)
                {
                    pDialog.PercentComplete = (int)progress;
                }

                ++pos;
            }
            // Skipped when the timestamp is MinValue, meaning the device has never completed a
            // sync.
            if (dhUltimaSincronizacaoPessoa > DateTime.MinValue)
            {
                // Reloaded after the download, so people inserted or updated above, now flagged
                // synchronized, are left out.
                listaPessoa = await dsPessoa.Get<Pessoa>(p => !p.Sincronizado, null, null, null, true);
                pos = 0;

                while (pos < listaPessoa.Count)
                {
                    var pessoa = listaPessoa[pos];

                    if (pessoa.Isento)
                    {
                        // Exempt people are sent with the literal ISENTO as their state
                        // registration.
                        pessoa.InscricaoEstadual = "ISENTO";
                    }

                    // An external code of 0 means the server has never seen this person, so it is
                    // created with a POST; otherwise it is updated with a PUT.
                    if (pessoa.CdPessoaExterno == 0)
                    {
                        await SincronizarPessoaNova(pessoa, url, dsPessoa, token);
                    }
                    else
                    {
                        await SincronizarPessoaExistente(pessoa, url, dsPessoa, token);
                    }

                    ++pos;
                }
            }
        }

        /// <summary>
        /// Removes local people whose positive external code is missing from the server's id list.
        /// People with code 0 exist only locally and are never touched.
        /// </summary>
        private async Task DeletarPessoas(string url, IDataService<Pessoa> dsPessoa, string token)
        {
            var tableName = "pessoa";

            var listaPessoasWrap = await FetchData<JsonItemsWrapper<int>>($"{url}{tableName}/lista-id", token);

            List<int> listaPessoaServidor = listaPessoasWrap?.Items ?? new List<int>();

            // Example: local codes {1, 2, 5} and server ids {1, 2, 3} leave {5}, which is then
            // deleted.
            var listaPessoaDeletar = (await dsPessoa.Query<PessoaIdSincronizacao>("SELECT CdPessoaExterno AS cd_pessoa FROM Pessoa WHERE CdPessoaExterno > 0"))
                .Select(s => s.cd_pessoa)
                .Except(listaPessoaServidor)
                .ToList();

            // Returning early keeps the statement from being built with an empty IN list.
            if (listaPessoaDeletar.Count == 0)
            {
                return;
            }

            // The ids are integers from the local query, joined with commas into the IN clause.
            var sqlDeletar = $"DELETE FROM Pessoa WHERE CdPessoaExterno IN ({string.Join(",", listaPessoaDeletar)});";

            await dsPessoa.Execute(sqlDeletar, Array.Empty<object>());
        }

        /// <summary>
        /// Same id-list reconciliation as DeletarPessoas, applied to payment conditions through
        /// CdCondicaoPagamentoExterno.
        /// </summary>
        private async Task DeletarCondicoes(string url, IDataService<CondicaoPagamento> dsCondicao, string token)
        {
            var tableName = "condicao-pagamento";

            var listaCondicaoWrap = await FetchData<JsonItemsWrapper<int>>($"{url}{tableName}/lista-id", token);

            List<int> listaCondicaoServidor = listaCondicaoWrap?.Items ?? new List<int>();

            var listaCondicaoDeletar = (await dsCondicao.Query<CondicaoPagamentoIdSincronizacao>("SELECT CdCondicaoPagamentoExterno AS cd_condicao FROM CondicaoPagamento WHERE CdCondicaoPagamentoExterno > 0"))
                .Select(s => s.cd_condicao)
                .Except(listaCondicaoServidor)
                .ToList();

            if (listaCondicaoDeletar.Count == 0)
            {
                return;
            }

            var sqlDeletar = $"DELETE FROM CondicaoPagamento WHERE CdCondicaoPagamentoExterno IN ({string.Join(",", listaCondicaoDeletar)});";

            await dsCondicao.Execute(sqlDeletar, Array.Empty<object>());
        }

        /// <summary>
        /// Same reconciliation for company inscriptions through CdEmpresaInscricoesExterno.
        /// </summary>
        private async Task DeletarInscricoes(string url, IDataService<EmpresaInscricoes> dsEmpresaInscricao, string token)
        {
            var tableName = "empresa-inscricoes";

            var listaInscricaoWrap = await FetchData<JsonItemsWrapper<int>>($"{url}{tableName}/lista-id", token);

            List<int> listaInscricaoServidor = listaInscricaoWrap?.Items ?? new List<int>();

            var listaInscricaoDeletar = (await dsEmpresaInscricao.Query<EmpresaInscricoesIdSincronizacao>("SELECT CdEmpresaInscricoesExterno AS cd_empresa_inscricoes FROM EmpresaInscricoes WHERE CdEmpresaInscricoesExterno > 0"))
                .Select(s => s.cd_empresa_inscricoes)
                .Except(listaInscricaoServidor)
                .ToList();

            if (listaInscricaoDeletar.Count == 0)
            {
                return;
            }

            var sqlDeletar = $"DELETE FROM EmpresaInscricoes WHERE CdEmpresaInscricoesExterno IN ({string.Join(",", listaInscricaoDeletar)});";

            await dsEmpresaInscricao.Execute(sqlDeletar, Array.Empty<object>());
        }

        /// <summary>
        /// Same reconciliation for products through CdProdutoExterno; in a full sync it runs before
        /// SincronizarProduto.
        /// </summary>
        private async Task DeletarProdutos(string url, IDataService<Produto> dsProduto, string token)
        {
            var tableName = "produto";

            var listaProdutosWrap = await FetchData<JsonItemsWrapper<int>>($"{url}{tableName}/lista-id", token);

            List<int> listaProdutos = listaProdutosWrap?.Items ?? new List<int>();

            var listaProdutosDeletar = (await dsProduto.Query<ProdutoIdSincronizacao>("SELECT CdProdutoExterno AS cd_produto FROM Produto WHERE CdProdutoExterno > 0"))
                .Select(s => s.cd_produto)
                .Except(listaProdutos)
                .ToList();

            if (listaProdutosDeletar.Count == 0)
            {
                return;
            }

            var sqlDeletar = $"DELETE FROM Produto WHERE CdProdutoExterno IN ({string.Join(",", listaProdutosDeletar)});";

            await dsProduto.Execute(sqlDeletar, Array.Empty<object>());
        }

        /// <summary>
        /// Creates a locally added person on the server. When the result is null the person stays
        /// unsynced and is retried by the next push phase. Otherwise the server's external code is
        /// stored and Sincronizado is set.
        /// </summary>
        private async Task SincronizarPessoaNova(Pessoa pessoa, string url, IDataService<Pessoa> dsPessoa, string token)
        {
            var regiaoVendedor = Global.Vendedor?.CdRegiao;

            var result = await InsertData<Pessoa, Pessoa>(pessoa, $"{url}pessoa/tablet", token);

            if (result?.Data is null)
            {
                return;
            }

            pessoa.Sincronizado = true;
            pessoa.CdPessoaExterno = result.Data.CdPessoaExterno;

            await dsPessoa.Update(pessoa);
        }

        /// <summary>
        /// Sends a changed person with a PUT to its external code. A default result leaves the
        /// person unsynced, so the next push retries it.
        /// </summary>
        private async Task SincronizarPessoaExistente(Pessoa pessoa, string url, IDataService<Pessoa> dsPessoa, string token)
        {
            var pessoaAtualizada = await UpdateData<Pessoa, Pessoa>(pessoa, $"{url}pessoa/tablet/{pessoa.CdPessoaExterno}", token);

            if (pessoaAtualizada == null)
                return;

            pessoa.Sincronizado = true;
            // The external code returned by the server is stored along with the synchronized flag.
            pessoa.CdPessoaExterno = pessoaAtualizada.CdPessoaExterno;

            await dsPessoa.Update(pessoa);
        }

        /// <summary>
        /// Posts the order to a fiscal endpoint, writes the outcome onto the order and its items,
        /// then prints or opens the returned document. Returns the server's message, or an error
        /// text when no data comes back.
        /// </summary>
        private async Task<string> SincronizarMovimentoNovo(Pedido pedido, string url, IDataService<Pedido> dsPedido, IDataService<ItemPedido> dsItensPedido, string token, IFileService fileService, string tamanhoImpressao, int tipoImpressao,
            bool deveImprimir, bool emitePeloPos)
        {
            JsonWrapper<RetornoEmissaoDTO> wrapper = null;
            // POS emission with a POS-integrated payment condition uses the non-emitting endpoint.
            // That call omits the print-width argument, so the header takes the default "58".
            // Every other case uses the emitting endpoint with the configured width.
            if (emitePeloPos && pedido.CondicaoPagamento.IntegracaoPos)
            {
                wrapper = await InsertData<Pedido, RetornoEmissaoDTO>(pedido, $"{url}fiscal/nao-emite/tablet", token);
            }
            else
            {
                wrapper = await InsertData<Pedido, RetornoEmissaoDTO>(pedido, $"{url}fiscal/emite/tablet", token, null, tamanhoImpressao);
            }

            var pedidoInserido = wrapper?.Data;

            if (pedidoInserido is null)
            {
                // Mensagem explains the failure when an envelope arrived without data. A failed
                // request returns no envelope, so only the fixed prefix is returned.
                return $"Houve um erro ao sincronizar.\n{wrapper?.Mensagem ?? string.Empty}";
            }

            pedido.CdPedidoExterno = pedidoInserido.CdMovimento;
            pedido.DescricaoEvento = pedidoInserido.DescricaoEvento;
            // A message ending in Cancelada sets Situacao 4, whatever Sucesso says.
            if ((pedidoInserido.Mensagem?.EndsWith("Cancelada")) ?? false)
            {
                pedido.Situacao = 4;
            }
            else
            {
                // A certificate message is returned at once, before the order or its items are
                // saved.
                if (pedidoInserido.Mensagem?.Contains("Verifique o Certificado Digital") ?? false)
                {
                    return pedidoInserido.Mensagem;
                }
                // Otherwise Sucesso chooses Situacao 8, and its absence chooses 9.
                pedido.Situacao = pedidoInserido.Sucesso ? 8 : 9;
            }

            pedido.NumeroPedido = pedidoInserido.NumeroDocumento;

            await dsPedido.Update(pedido);

            foreach (var item in pedido.ItemPedidoList)
            {
                // Each local item gets the external id of the returned item whose
                // CdItemMovimentoInterno equals its internal id; an item with no match gets 0.
                item.CdItemPedidoExterno = pedidoInserido.ListaItens.FirstOrDefault(f => f.CdItemMovimentoInterno == item.CdItemPedidoInterno)?.CdItemMovimentoExterno ?? 0;

                await dsItensPedido.Update(item);
            }

            byte[] arquivoImpresso = null;
            // ImpressaoBase64 takes precedence over PdfBase64 when both are present.
            if (!string.IsNullOrWhiteSpace(pedidoInserido.ImpressaoBase64))
            {
                arquivoImpresso = Convert.FromBase64String(pedidoInserido.ImpressaoBase64);
            }
            else if (!string.IsNullOrWhiteSpace(pedidoInserido.PdfBase64))
            {
                arquivoImpresso = Convert.FromBase64String(pedidoInserido.PdfBase64);
            }

            // Arquivo and XmlEmissao are set after the Update above, so that save does not include
            // them.
            pedido.Arquivo = arquivoImpresso;
            pedido.XmlEmissao = pedidoInserido.XmlEmissao;

            // tipoImpressao 0 sends the document to a printer, and any other value opens it in a
            // viewer. Whether PdfBase64 is present decides between the PDF call and the raw-file
            // or image call.
            if (deveImprimir && pedido.Arquivo is not null)
            {
                if (tipoImpressao == 0)
                {
                    if (!string.IsNullOrWhiteSpace(pedidoInserido.PdfBase64))
                    {
                        fileService.ImprimePdf(pedido.Arquivo);
                    }
                    else
                    {
                        fileService.ImprimeArquivo(pedido.Arquivo);
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(pedidoInserido.PdfBase64))
                    {
                        fileService.AbrePdf(pedido.Arquivo);
                    }
                    else
                    {
                        fileService.AbreImagem(pedido.Arquivo);
                    }
                }
            }

            return pedidoInserido.Mensagem;
        }

        /// <summary>
        /// Posts a reversal to the fiscal endpoint and records the outcome on the order: Sucesso
        /// sets Situacao 4 and anything else sets 8. The order is saved before any returned
        /// document is handled.
        /// </summary>
        private async Task<string> SincronizarEstornoNovo(Pedido pedido, string url, IDataService<Pedido> dsPedido, IDataService<ItemPedido> dsItensPedido, string token, IFileService fileService, string tamanhoImpressao, int tipoImpressao)
        {
            var wrapper = await InsertData<Pedido, RetornoEmissaoDTO>(pedido, $"{url}fiscal/estorno/tablet", token, null, tamanhoImpressao);

            var pedidoInserido = wrapper?.Data;

            if (pedidoInserido is null)
            {
                return $"Houve um erro ao sincronizar.\n{wrapper?.Mensagem ?? string.Empty}";
            }

            pedido.DescricaoEvento = pedidoInserido.DescricaoEvento;
            if (pedidoInserido?.Sucesso ?? false)
            {
                pedido.Situacao = 4;
            }
            else
            {
                pedido.Situacao = 8;
            }

            await dsPedido.Update(pedido);

            // The two returned documents are handled independently. When both exist, both are
            // printed or opened, and Arquivo ends up holding the PDF bytes because they are
            // assigned last. These assignments come after the save.
            if (!string.IsNullOrWhiteSpace(pedidoInserido.ImpressaoBase64))
            {
                var pdf = Convert.FromBase64String(pedidoInserido.ImpressaoBase64);

                if (tipoImpressao == 0)
                {
                    fileService.ImprimeArquivo(pdf);
                }
                else
                {
                    fileService.AbreImagem(pdf);
                }

                pedido.Arquivo = pdf;
            }

            if (!string.IsNullOrWhiteSpace(pedidoInserido.PdfBase64))
            {
                var pdfCapaLote = Convert.FromBase64String(pedidoInserido.PdfBase64);

                if (tipoImpressao == 0)
                {
                    fileService.ImprimePdf(pdfCapaLote);
                }
                else
                {
                    fileService.AbrePdf(pdfCapaLote);
                }

                pedido.Arquivo = pdfCapaLote;
            }

            return pedidoInserido.Mensagem;
        }

        /// <summary>
        /// Asks the server to cancel an emitted order and saves the result on it. The order is
        /// saved before documents are printed, and returned documents always go to the printer,
        /// whatever the print type. When the cancellation fails with a positive
        /// CodigoSituacaoSefaz, the event description is returned instead of the message.
        /// </summary>
        public async Task<string> SincronizarCancelamento(Pedido pedido, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            try
            {
                if (_sincronizando)
                    return "Já existe uma sincronização em andamento";

                _erros = string.Empty;

                var dsPedido = dataServiceFactory.CreateFactory<Pedido>();
                var dsitensPedido = dataServiceFactory.CreateFactory<ItemPedido>();

                Configuracao config = await dataServiceFactory.CreateFactory<Configuracao>().Get(1);

                dynamic usuarioLogado = await Login(config.UsuarioWeb, config.SenhaWeb, $"{UrlWeb}usuario/authenticate");
                string token = usuarioLogado.Token;
                string mensagemLogin = usuarioLogado.Mensagem;

                if (string.IsNullOrWhiteSpace(token))
                {
                    return mensagemLogin;
                }

                _timeout = config.TimeoutSincronizacao;

                // Sent without the print-width argument, so the default "58" header applies.
                var resposta = await InsertData<Pedido, RetornoEmissaoDTO>(pedido, $"{UrlWeb}fiscal/cancela/tablet", token);

                var pedidoInserido = resposta?.Data;

                if (pedidoInserido is null)
                {
                    return $"Houve um erro ao sincronizar.\n{resposta?.Data.DescricaoEvento ?? string.Empty}";
                }

                pedido.CdPedidoExterno = pedidoInserido.CdMovimento;
                pedido.DescricaoEvento = pedidoInserido.DescricaoEvento;
                pedido.XmlEmissao = pedidoInserido.XmlEmissao;

                // A positive code is appended after a space, so description X with code 100
                // becomes "X 100", and a null description gives " 100".
                if (pedidoInserido.CodigoSituacaoSefaz > 0)
                {
                    pedido.DescricaoEvento = $"{pedido.DescricaoEvento ?? ""} {pedidoInserido.CodigoSituacaoSefaz}";
                }

                if (pedidoInserido.Sucesso)
                {
                    pedido.Situacao = 4;
                }
                else
                {
                    pedido.Situacao = 8;
                }

                await dsPedido.Update(pedido);

                if (!string.IsNullOrWhiteSpace(pedidoInserido.ImpressaoBase64))
                {
                    var arquivoImpresso = Convert.FromBase64String(pedidoInserido.ImpressaoBase64);
                    fileService.ImprimeArquivo(arquivoImpresso);
                }

                if (!string.IsNullOrWhiteSpace(pedidoInserido.PdfBase64))
                {
                    var arquivoImpresso = Convert.FromBase64String(pedidoInserido.PdfBase64);
                    fileService.ImprimePdf(arquivoImpresso);
                }

                if (!pedidoInserido.Sucesso)
                {
                    if (resposta.Data?.CodigoSituacaoSefaz > 0)
                    {
                        return resposta.Data.DescricaoEvento;
                    }
                }

                return pedidoInserido.Mensagem;
            }
            catch (Exception e)
            {
                // On any exception the order is set to Situacao 8 and a save is attempted. A
                // failure of that save is ignored, so the cause message is still returned.
                try
                {
                    var dsPedido = dataServiceFactory.CreateFactory<Pedido>();
                    pedido.Situacao = 8;
                    await dsPedido.Update(pedido);
                }
                catch (Exception)
                {
                }

                return $"Possíveis Causas:\n • Endereço (URL) do servidor incorreto\n • Servidor de dados inacessível\n • Tarefa do servidor parada\n • Sua conexão de Internet\n\n{e.Message}";
            }
        }

        /// <summary>
        /// Posts the order to the server's delete endpoint. An empty string means the server
        /// answered true; otherwise the envelope's Mensagem is returned. Exceptions come back as
        /// their message text.
        /// </summary>
        private async Task<string> DeletarMovimento(Pedido pedido, IDataServiceFactory dataServiceFactory)
        {
            try
            {
                Configuracao config = await dataServiceFactory.CreateFactory<Configuracao>().Get(1);

                dynamic usuarioLogado = await Login(config.UsuarioWeb, config.SenhaWeb, $"{UrlWeb}usuario/authenticate");
                string token = usuarioLogado.Token;

                var resposta = await InsertData<Pedido, bool>(pedido, $"{UrlWeb}movimento/delete/tablet", token);

                if (resposta?.Data == true)
                {
                    return string.Empty;
                }

                return resposta?.Mensagem ?? "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Throws NotImplementedException on every call and has no other effect.
        /// </summary>
        public Task<string> SincronizarContagemEstoque(IDataServiceFactory dataServiceFactory, IProgressDialog pDialog, IFileService fileService)
        {
            throw new NotImplementedException("Sincronização exclusiva completa não implementada neste módulo");
        }

        /// <summary>
        /// Logs in and posts the number-range DTO. A true Data gives an empty string and false
        /// gives the server message. Any exception, including one raised by a missing response,
        /// returns the exception message.
        /// </summary>
        public async Task<string> SincronizarInutilizacaoFaixa(InutilizarFaixaDTO inutilizar, IDataServiceFactory dataServiceFactory, IFileService fileService)
        {
            try
            {
                Configuracao config = await dataServiceFactory.CreateFactory<Configuracao>().Get(1);

                dynamic usuarioLogado = await Login(config.UsuarioWeb, config.SenhaWeb, $"{UrlWeb}usuario/authenticate");
                string token = usuarioLogado.Token;
                string mensagemLogin = usuarioLogado.Mensagem;

                if (string.IsNullOrWhiteSpace(token))
                {
                    return mensagemLogin;
                }

                var resposta = await InsertData<InutilizarFaixaDTO, bool>(inutilizar, $"{UrlWeb}movimento/inutilizar-faixa/tablet", token);

                if (resposta.Data)
                    return string.Empty;
                else
                    return resposta.Mensagem;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Sets Situacao 4 on local orders whose positive CdPedidoExterno appears in the id list
        /// from movimento/lista-id. Unlike the deletion helpers, this keeps the intersection: local
        /// {10, 11} and server {11, 12} update only order 11.
        /// </summary>
        private async Task SincronizarNotasCanceladas(string url, string stringPesquisa, string token, int outputStart, int outputEnd, IDataService<Pedido> dsPedido, IProgressDialog pDialog)
        {
            pDialog.Title = "Sincronizando\nNotas Canceladas";

            var tableName = "movimento";

            var listaPedidosEmp = await FetchData<JsonItemsWrapper<int>>($"{url}{tableName}/lista-id", token);

            List<int> listaPedidosServidor = listaPedidosEmp?.Items ?? new List<int>();

            var listaPedidosCancelados = (await dsPedido.Query<PedidoIdSincronizacao>("SELECT CdPedidoExterno AS cd_pedido FROM Pedido WHERE CdPedidoExterno > 0"))
                .Select(s => s.cd_pedido)
                .Intersect(listaPedidosServidor)
                .ToList();

            // An empty intersection returns early, so no statement is built with an empty IN list.
            if (listaPedidosCancelados.Count == 0)
            {
                return;
            }

            var sqlCancelar = $"UPDATE Pedido SET Situacao = 4 WHERE CdPedidoExterno IN ({string.Join(",", listaPedidosCancelados)});";

            await dsPedido.Execute(sqlCancelar, Array.Empty<object>());
        }
    }
}
