/*
 * Downloads lists of records as JSON from a remote HTTP service and merges them into local data
 * stores, one entity type per method. FetchData is the shared GET used by AtualizaSaldoProdutos
 * and every Sincronizar method. Each of those builds its URL from a base url, a resource name and,
 * for most, a query string, then looks up each item's key in the local store to choose between
 * insert and update. While they loop, most of them map the item index onto a slice of an optional
 * progress dialog. InsertData, UpdateData and DeleteData send one object at a time and turn
 * failures into empty or false results instead of exceptions.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GardaRen.Core.Services
{
    public partial class FetchDataServiceExterno : IFetchDataService
    {
        private string _erros;
        private bool _sincronizando;
        /// <summary>
        /// Request timeout in seconds. Each request method multiplies it by 1000 to build a
        /// millisecond TimeSpan, so 120 gives a limit of 120000 ms, or two minutes, per request.
        /// </summary>
        private int _timeout = 120; //segundos      

        /// <summary>
        /// Stores the version string it is given. Nothing else is set up, because each request
        /// method creates and disposes its own HttpClient.
        /// </summary>
        public FetchDataServiceExterno(string versaoSoftware)
        {
            VersaoSoftware = versaoSoftware;
        }

        public bool Sincronizando { get => _sincronizando; set => _sincronizando = value; }
        public string VersaoSoftware { get; set; }

        /// <summary>
        /// Sends a GET with a fresh HttpClient and parses the whole body as a JSON array of T. The
        /// body is parsed whatever the status code, so a reply that is not a JSON array makes
        /// JsonConvert throw. Every exception reaches the caller, which is why the Sincronizar
        /// methods have no catch of their own.
        /// </summary>
        public async Task<List<T>> FetchData<T>(string url)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // With _timeout at 120, this is FromMilliseconds(120000).
                    httpClient.Timeout = TimeSpan.FromMilliseconds(_timeout * 1000);

                    using (var response = await httpClient.GetAsync(url))
                    {
                        return JsonConvert.DeserializeObject<List<T>>(await response.Content.ReadAsStringAsync());
                    }
                }
            }
            catch (Exception ex)
            {
                // A bare rethrow keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Posts dados as JSON and returns the rows the server sends back, parsed as a list of X.
        /// Any failure yields an empty list: a non-2xx status, a network error, a timeout or bad
        /// JSON. A caller therefore cannot tell a failed insert from one that returned no rows.
        /// </summary>
        public async Task<List<X>> InsertData<T, X>(T dados, string url)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    // Asks the server to send the written rows back in the response body. Without
                    // this header the body would not carry the rows that are parsed below.
                    httpClient.DefaultRequestHeaders.Add("Prefer", "return=representation");
                    httpClient.Timeout = TimeSpan.FromMilliseconds(_timeout * 1000);

                    // The object is serialized with Newtonsoft defaults and sent as UTF-8
                    // application/json.
                    var content = new StringContent(JsonConvert.SerializeObject(dados), Encoding.UTF8, "application/json");

                    using (var response = await httpClient.PostAsync(url, content))
                    {
                        // The body is read before the status check. On a non-2xx status, the next
                        // line throws HttpRequestException, which the general catch turns into an
                        // empty list.
                        string responseContent = await response.Content.ReadAsStringAsync();
                        response.EnsureSuccessStatusCode();

                        List<X> responseObject = JsonConvert.DeserializeObject<List<X>>(responseContent);
                        // A null result, which JsonConvert gives for an empty body, and an empty
                        // array both become a new empty list. Callers never get null from this
                        // method.
                        if (responseObject != null && responseObject.Count > 0)
                        {
                            return responseObject;
                        }
                        else
                        {
                            return new List<X>();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (var httpResponse = (HttpWebResponse)ex.Response)
                    {
                        using (var reader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            var error = reader.ReadToEnd();
                        }
                    }
                }

                // Both catch branches end the same way: the caller gets an empty list, not an
                // exception.
                return new List<X>();
            }
            catch (Exception ex)
            {
                return new List<X>();
            }
        }

        /// <summary>
        /// Works the same way as InsertData but sends a PATCH. The url is wrapped in new Uri, so it
        /// must be absolute. A relative or malformed url throws UriFormatException inside the try,
        /// and the method then returns an empty list.
        /// </summary>
        public async Task<List<X>> UpdateData<T, X>(T dados, string url)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Prefer", "return=representation");
                    httpClient.Timeout = TimeSpan.FromMilliseconds(_timeout * 1000);

                    var content = new StringContent(JsonConvert.SerializeObject(dados), Encoding.UTF8, "application/json");
                    using (var response = await httpClient.PatchAsync(new Uri(url), content))
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        response.EnsureSuccessStatusCode();

                        // The same null and empty handling as InsertData applies here: the caller
                        // always receives a list.
                        List<X> responseObject = JsonConvert.DeserializeObject<List<X>>(responseContent);
                        if (responseObject != null && responseObject.Count > 0)
                        {
                            return responseObject;
                        }
                        else
                        {
                            return new List<X>();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (var httpResponse = (HttpWebResponse)ex.Response)
                    {
                        using (var reader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            var error = reader.ReadToEnd();
                        }
                    }
                }

                return new List<X>();
            }
            catch (Exception ex)
            {
                return new List<X>();
            }
        }

        /// <summary>
        /// Sends a DELETE to url with the same headers and timeout as the other write methods. It
        /// returns true on a 2xx response and false for any exception, including a non-2xx status,
        /// a timeout or a malformed url.
        /// </summary>
        public async Task<bool> DeleteData<T>(T dados, string url)
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Prefer", "return=representation");
                    httpClient.Timeout = TimeSpan.FromMilliseconds(_timeout * 1000);

                    var content = new StringContent(JsonConvert.SerializeObject(dados), Encoding.UTF8, "application/json");

                    using (var response = await httpClient.DeleteAsync(new Uri(url)))
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();
                        response.EnsureSuccessStatusCode();
                        // This line is reached only for a 2xx status, because the line above
                        // throws otherwise, so the value returned here is true.
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (var httpResponse = (HttpWebResponse)ex.Response)
                    {
                        using (var reader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            var error = reader.ReadToEnd();
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches produto_tablet with the given query and keeps only the products of the
        /// configured company. It then upserts each one into the local store by its external code.
        /// Exceptions from the fetch or the store are thrown on to the caller.
        /// </summary>
        private async Task AtualizaSaldoProdutos(string url, string stringPesquisaProdutoAtual, IDataService<Produto> dsProduto, Configuracao config)
        {
            try
            {
                List<Produto> listaProduto = await FetchData<Produto>($"{url}produto_tablet{stringPesquisaProdutoAtual}");
                // Filters by the company from config, or by company 1 when config gives no value.
                // For example, with no config, only products whose CdEmpresa is 1 are written.
                listaProduto = listaProduto.Where(w => w.CdEmpresa == (config?.CdEmpresa ?? 1)).ToList();
                for(int i = 0; i < listaProduto.Count; i++)
                {
                    var tabelaRM = listaProduto[i];
                    // The local store is looked up by CdProdutoExterno, so the server's code is
                    // the key that matches rows.
                    var produtoBD = await dsProduto.Get(tabelaRM.CdProdutoExterno);
                    if (produtoBD == null)
                    {
                        // A product that is new locally always starts with the placeholder image
                        // name.
                        tabelaRM.NomeImagem = "semimagem.png";
                        await dsProduto.Insert(tabelaRM);
                    }
                    else
                    {
                        // The local image name is kept only when it is set and the server says the
                        // product has an image. For example, local "a.jpg" with PossuiImagem true
                        // stays "a.jpg". Either a blank local name or PossuiImagem false gives
                        // "semimagem.png".
                        tabelaRM.NomeImagem = string.IsNullOrWhiteSpace(produtoBD.NomeImagem)
                                            || !tabelaRM.PossuiImagem ? "semimagem.png" : produtoBD.NomeImagem;
                        // Every field other than NomeImagem comes from the server record, which
                        // replaces the local row.
                        await dsProduto.Update(tabelaRM);
                    }
                }
                listaProduto = null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Syncs vehicles both ways. The download phase fetches veiculo_tablet, queues new vehicles
        /// for insert and queues server-newer ones for update, then writes both batches. The upload
        /// phase runs only after an earlier sync. It finds local vehicles that changed since then
        /// or are not yet synced and sends each to SincronizarVeiculoNovo or
        /// SincronizarVeiculoExistente. The progress bar moves from outputStart to outputEnd while
        /// downloading, then from outputEnd to 74 while uploading.
        /// </summary>
        private async Task SincronizarVeiculo(string url, string stringPesquisa, IDataService<Veiculo> dsVeiculo, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, Configuracao config)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nVeículo";
            }

            var listaVeiculos = await FetchData<Veiculo>($"{url}veiculo_tablet{stringPesquisa}");
            List<Veiculo> veiculosInserir = new List<Veiculo>();
            List<Veiculo> veiculosAtualizar = new List<Veiculo>();
            float inputEnd = listaVeiculos.Count;
            for (int i = 0; i < inputEnd; i++)
            {
                Veiculo tabelaRM = listaVeiculos[i];
                // Downloaded vehicles are marked as synced before they are stored. As a result,
                // the upload query below does not pick them up through its Sincronizado == false
                // condition.
                tabelaRM.Sincronizado = true;
                // This overload takes a predicate and returns a list; a match on the external code
                // is treated as the existing local vehicle.
                var conferenciaVeiculo = await dsVeiculo.Get<Veiculo>(prop => prop.CdVeiculoExterno == tabelaRM.CdVeiculoExterno);

                if (conferenciaVeiculo == null || conferenciaVeiculo.Count == 0)
                {
                    veiculosInserir.Add(tabelaRM);
                }
                else if (tabelaRM.DhAlteracao >= conferenciaVeiculo[0].DhAlteracaoInterna)
                {
                    // This branch runs only when the server copy is at least as recent as the
                    // local change time. The local internal key is copied over so the update hits
                    // the existing row. A vehicle that is newer locally is left alone here and can
                    // be picked up by the upload phase.
                    tabelaRM.CdVeiculoInterno = conferenciaVeiculo[0].CdVeiculoInterno;
                    veiculosAtualizar.Add(tabelaRM);
                }

                // Maps item index i linearly from the range inputStart to inputEnd onto
                // outputStart to outputEnd. For example, with outputStart 10, outputEnd 20,
                // inputStart 0 and 50 vehicles, i = 25 gives 10 + (10 / 50) × 25 = 15.
                float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                if (pDialog != null)
                {
                    if (result != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)result;
                    }
                }
            }

            // The writes happen only after the loop, so every lookup above sees the store as it
            // was before this sync. Two server rows with the same external code that is not yet
            // stored would both be queued for insert.
            await dsVeiculo.InsertAll(veiculosInserir);
            await dsVeiculo.UpdateAll(veiculosAtualizar);

            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputEnd;
            }

            // The parameters are reused as the progress range of the upload phase, which runs from
            // where the download phase ended up to the fixed value 74.
            outputStart = outputEnd;
            outputEnd = 74f;

            // DateTime.MinValue marks a device that has never synced, and then the upload phase is
            // skipped. config must not be null here, because it is dereferenced without a check.
            if (config.DhUltimaSincronizacao > DateTime.MinValue)
            {
                listaVeiculos = await dsVeiculo.Get<Veiculo>(p => p.DhAlteracaoInterna >= config.DhUltimaSincronizacao || p.Sincronizado == false);
                for (int i = 0; i < listaVeiculos.Count; i++)
                {
                    Veiculo veiculo = listaVeiculos[i];
                    // An external code of 0 means the server has never assigned one, so the
                    // vehicle is sent as new. Any other code updates the server's existing record.
                    if (veiculo.CdVeiculoExterno == 0)
                    {
                        await SincronizarVeiculoNovo(veiculo, url, dsVeiculo);
                    }
                    else
                    {
                        await SincronizarVeiculoExistente(veiculo, url, dsVeiculo);
                    }

                    float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                    if (pDialog != null)
                    {
                        if (result != pDialog.PercentComplete)
                        {
                            pDialog.PercentComplete = (int)result;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upserts each e-mail from email_tablet by its CdEmail. An existing row is replaced by the
        /// server copy.
        /// </summary>
        private async Task SincronizarEmail(string url, string stringPesquisa, IDataService<Email> dsEmail, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, Configuracao config)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nE-mail";
            }
            var listaEmail = await FetchData<Email>($"{url}email_tablet{stringPesquisa}");
            float inputEnd = listaEmail.Count;
            for (int i = 0; i < inputEnd; i++)
            {
                Email tabelaRM = listaEmail[i];
                var conferenciaEmail = await dsEmail.Get(tabelaRM.CdEmail);

                if (conferenciaEmail == null)
                {
                    await dsEmail.Insert(tabelaRM);
                }
                else
                {
                    await dsEmail.Update(tabelaRM);
                }

                float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                if (pDialog != null)
                {
                    if (result != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)result;
                    }
                }
            }
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputEnd;
                // The title names the next step before that step starts, so the dialog does not
                // keep showing "E-mail" in between.
                pDialog.Title = "Sincronizando\nCidade";
            }
        }

        /// <summary>
        /// Syncs cities in bulk instead of item by item. It loads all local ids once, then splits
        /// the server list by membership in them. It ends with one InsertAll and one UpdateAll.
        /// There are no per-item progress updates, only the start and end values.
        /// </summary>
        private async Task SincronizarCidade(string url, string stringPesquisa, IDataService<Cidade> dsCidade, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, Configuracao config)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nCidade";
            }
            var listaCidade = await FetchData<Cidade>($"{url}cidade_tablet{stringPesquisa}");
            float inputEnd = listaCidade.Count;

            var idsBase = await dsCidade.GetIds();

            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
            }
            
            // For example, with local ids {1, 2} and server cities 2 and 3, cidadesInserir holds 3
            // and cidadesAtualizar holds 2. Each Any scans the whole id list, so the work grows
            // with the number of server cities times the number of local ids.
            var cidadesInserir = listaCidade.Where(w => idsBase.Any(a => a == w.CdCidade) == false).ToList();            
            var cidadesAtualizar = listaCidade.Where(w => idsBase.Any(a => a == w.CdCidade) == true).ToList();
            await dsCidade.InsertAll(cidadesInserir);
            await dsCidade.UpdateAll(cidadesAtualizar);
            
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputEnd;
            }
            
        }

        /// <summary>
        /// Fetches the full grupo_pessoa_tablet list and does not use stringPesquisa. For an
        /// existing group, only Descricao is copied onto the local record, so its other local
        /// fields are kept.
        /// </summary>
        private async Task SincronizarGrupoPessoa(string url, string stringPesquisa, IDataService<GrupoPessoa> dsGrupoPessoa, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, Configuracao config)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nGrupos de Pessoa";
            }
            var listaGruposPessoa = await FetchData<GrupoPessoa>($"{url}grupo_pessoa_tablet");
            float inputEnd = listaGruposPessoa.Count;
            for (int i = 0; i < inputEnd; i++)
            {
                GrupoPessoa tabelaRM = listaGruposPessoa[i];
                var conferenciaGrupoPessoa = await dsGrupoPessoa.Get(tabelaRM.CdGrupoPessoaExterno);

                if (conferenciaGrupoPessoa == null)
                {
                    await dsGrupoPessoa.Insert(tabelaRM);
                }
                else
                {
                    conferenciaGrupoPessoa.Descricao = tabelaRM.Descricao;
                    await dsGrupoPessoa.Update(conferenciaGrupoPessoa);
                }

                float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                if (pDialog != null)
                {
                    if (result != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)result;
                    }
                }
            }
        }

        /// <summary>
        /// Upserts payment conditions by their external code, replacing local rows with the server
        /// copies.
        /// </summary>
        private async Task SincronizarCondicao(string url, string stringPesquisa, IDataService<CondicaoPagamento> dsCondicao, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, Configuracao config)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nCondição";
            }
            var listaCondicao = await FetchData<CondicaoPagamento>($"{url}condicao_tablet{stringPesquisa}");
            float inputEnd = listaCondicao.Count;
            for (int i = 0; i < inputEnd; i++)
            {
                CondicaoPagamento tabelaRM = listaCondicao[i];
                var conferenciaCondicao = await dsCondicao.Get(tabelaRM.CdCondicaoPagamentoExterno);

                if (conferenciaCondicao == null)
                {
                    await dsCondicao.Insert(tabelaRM);
                }
                else
                {
                    await dsCondicao.Update(tabelaRM);
                }

                float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                if (pDialog != null)
                {
                    if (result != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)result;
                    }
                }
            }
            // Runs after all the upserts, so every row whose Inativo is NULL, whether newly
            // downloaded or already stored, ends up with 0.
            await dsCondicao.Execute("UPDATE CondicaoPagamento SET Inativo = 0 WHERE Inativo IS NULL");
        }

        /// <summary>
        /// Upserts payment forms by their external code, with the same loop and progress mapping as
        /// the other entities.
        /// </summary>
        private async Task SincronizarFormaPagamento(string url, string stringPesquisa, IDataService<FormaPagamento> dsFormaPagto, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, Configuracao config)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nParma Pagamento";
            }
            var listaFormasPagto = await FetchData<FormaPagamento>($"{url}forma_pagto_tablet{stringPesquisa}");
            float inputEnd = listaFormasPagto.Count;
            for (int i = 0; i < inputEnd; i++)
            {
                FormaPagamento tabelaRM = listaFormasPagto[i];
                var conferenciaFormaPagamento = await dsFormaPagto.Get(tabelaRM.CdFormaPagtoExterno);

                if (conferenciaFormaPagamento == null)
                {
                    await dsFormaPagto.Insert(tabelaRM);
                }
                else
                {
                    await dsFormaPagto.Update(tabelaRM);
                }

                float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                if (pDialog != null)
                {
                    if (result != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)result;
                    }
                }
            }
            // Runs after all the upserts and sets Inativo to 0 on every payment form row where it
            // is NULL.
            await dsFormaPagto.Execute("UPDATE FormaPagamento SET Inativo = 0 WHERE Inativo IS NULL");
        }

        /// <summary>
        /// Fetches the full comanda_tablet list. It only inserts comandas that are missing locally;
        /// existing ones are never updated.
        /// </summary>
        private async Task SincronizarComandas(string url, string stringPesquisa, IDataService<Comandas> dsComandas, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, Configuracao config)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nComandas";
            }
            var listaComandas = await FetchData<Comandas>($"{url}comanda_tablet");
            float inputEnd = listaComandas.Count;

            // Set from the count before the loop, so an empty server list clears the global flag
            // even though nothing is written.
            Global.ValidaComandaAtiva = listaComandas.Count > 0 ? true : false;

            for (int i = 0; i < inputEnd; i++)
            {
                Comandas tabelaRM = listaComandas[i];
                var conferenciaComanda = await dsComandas.Get(tabelaRM.CdComanda);

                if (conferenciaComanda == null)
                {
                    await dsComandas.Insert(tabelaRM);
                }

                float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                if (pDialog != null)
                {
                    if (result != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)result;
                    }
                }
            }
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputEnd;
                // The title names the next step, the environments, before that step starts.
                pDialog.Title = "Sincronizando\nAmbientes";
            }
        }

        /// <summary>
        /// Fetches the full ambiente_tablet list, ignoring stringPesquisa. For an existing
        /// environment, only Descricao is copied, so its other local fields are kept.
        /// </summary>
        private async Task SincronizarAmbiente(string url, string stringPesquisa, IDataService<Ambiente> dsAmbientes, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, Configuracao config)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nAmbiente";
            }
            var listaAmbientes = await FetchData<Ambiente>($"{url}ambiente_tablet");
            float inputEnd = listaAmbientes.Count;
            for (int i = 0; i < inputEnd; i++)
            {
                Ambiente tabelaRM = listaAmbientes[i];
                var conferenciaAmbiente = await dsAmbientes.Get(tabelaRM.CdAmbienteExterno);

                if (conferenciaAmbiente == null)
                {
                    await dsAmbientes.Insert(tabelaRM);
                }
                else
                {
                    conferenciaAmbiente.Descricao = tabelaRM.Descricao;
                    await dsAmbientes.Update(conferenciaAmbiente);
                }

                float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                if (pDialog != null)
                {
                    if (result != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)result;
                    }
                }
            }
        }

        /// <summary>
        /// Downloads supplier–product links from fornec_prod and converts each one to a FornecProd
        /// with its external code, person and product. It inserts only the links that are missing
        /// locally, and existing links are not changed.
        /// </summary>
        private async Task SincronizarFornecProd(string url, string stringPesquisa, IDataService<FornecProd> dsFornecProd, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, Configuracao config)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nFornecedores de Produtos";
            }

            // This resource uses the snake_case column dh_ult_alteracao, so every "DhAlteracao" in
            // the query is renamed. stringPesquisa must not be null, or Replace throws.
            stringPesquisa = stringPesquisa.Replace("DhAlteracao", "dh_ult_alteracao");

            List<FornecProdSincronizacao> listaFornecedoresProdutos = await FetchData<FornecProdSincronizacao>(url + "fornec_prod" + stringPesquisa);
            float inputEnd = listaFornecedoresProdutos.Count;
            for (int i = 0; i < inputEnd; i++)
            {
                FornecProdSincronizacao tabelaRM = listaFornecedoresProdutos[i];
                // The lookup uses the server key cd_fornec_prod, which is stored as
                // CdFornecProdExterno on insert.
                var conferenciaProdutosFornecedores = await dsFornecProd.Get(tabelaRM.cd_fornec_prod);

                if (conferenciaProdutosFornecedores == null)
                {
                    FornecProd fornecProd = new FornecProd
                    {
                        CdFornecProdExterno = tabelaRM.cd_fornec_prod,
                        CdPessoa = tabelaRM.cd_pessoa,
                        CdProduto = tabelaRM.cd_produto
                    };
                    await dsFornecProd.Insert(fornecProd);
                }

                float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                if (pDialog != null)
                {
                    if (result != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)result;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the full situacao_os_tablet list with no filter and no company. Missing
        /// situations are inserted. Existing ones are rewritten only when Descricao, Padrao or
        /// Emitida differ.
        /// </summary>
        private async Task SincronizarSituacaoOrdemServico(string url, string stringPesquisa, IDataService<SituacaoOrdemServico> dsSituacaoOs, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nSituações O.S.";
            }

            var listaSituacoes = await FetchData<SituacaoOrdemServico>(url + "situacao_os_tablet");
            float inputEnd = listaSituacoes.Count;
            for (int i = 0; i < inputEnd; i++)
            {
                SituacaoOrdemServico tabelaRM = listaSituacoes[i];
                var conferenciaSituacao = await dsSituacaoOs.Get(tabelaRM.CdSituacaoOrdemServico);

                if (conferenciaSituacao == null)
                {
                    await dsSituacaoOs.Insert(tabelaRM);
                }
                else
                {
                    // Comparing the three fields first means a row whose values already match
                    // costs no write.
                    if (!conferenciaSituacao.Descricao.Equals(tabelaRM.Descricao) || conferenciaSituacao.Padrao != tabelaRM.Padrao
                        || conferenciaSituacao.Emitida != tabelaRM.Emitida)
                    {
                        conferenciaSituacao.Descricao = tabelaRM.Descricao;
                        conferenciaSituacao.Padrao = tabelaRM.Padrao;
                        conferenciaSituacao.Emitida = tabelaRM.Emitida;
                        await dsSituacaoOs.Update(conferenciaSituacao);
                    }
                }

                float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                if (pDialog != null)
                {
                    if (result != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)result;
                    }
                }
            }
        }

        /// <summary>
        /// Upserts commission movements for the configured company. The company filter is added
        /// with "&amp;", so stringPesquisa is expected to already hold the start of the query, and
        /// config must not be null.
        /// </summary>
        private async Task SincronizarComissao(string url, string stringPesquisa, IDataService<MovComissao> dsMovComissao, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, Configuracao config)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nComissões";
            }
            var listamovComissao = await FetchData<MovComissao>($"{url}mov_comissao_tablet{stringPesquisa}&CdEmpresa=eq.{config.CdEmpresa}");
            float inputEnd = listamovComissao.Count;
            for (int i = 0; i < inputEnd; i++)
            {
                MovComissao tabelaRM = listamovComissao[i];
                var conferenciaMovComissao = await dsMovComissao.Get(tabelaRM.CdMovComissao);

                if (conferenciaMovComissao == null)
                {
                    await dsMovComissao.Insert(tabelaRM);
                }
                else
                {
                    await dsMovComissao.Update(tabelaRM);
                }

                float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                if (pDialog != null)
                {
                    if (result != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)result;
                    }
                }
            }
        }

        /// <summary>
        /// Works like SincronizarComissao but for mov_cpr_tablet. Note the parameter order: the
        /// data service comes before stringPesquisa here, unlike in the other Sincronizar methods.
        /// </summary>
        private async Task SincronizarMovCpr(string url, IDataService<MovCpr> dsMovCpr, string stringPesquisa, IProgressDialog pDialog, float outputStart, float outputEnd, float inputStart, Configuracao config)
        {
            if (pDialog != null)
            {
                pDialog.PercentComplete = (int)outputStart;
                pDialog.Title = "Sincronizando\nMov. CPR";
            }
            var listaMovCpr = await FetchData<MovCpr>($"{url}mov_cpr_tablet{stringPesquisa}&CdEmpresa=eq.{config.CdEmpresa}");
            float inputEnd = listaMovCpr.Count;
            for (int i = 0; i < inputEnd; i++)
            {
                MovCpr tabelaRM = listaMovCpr[i];
                // A match on CdMovCpr makes the server copy replace the local row; otherwise the
                // server copy is inserted.
                var conferenciaMovCpr = await dsMovCpr.Get(tabelaRM.CdMovCpr);

                if (conferenciaMovCpr == null)
                {
                    await dsMovCpr.Insert(tabelaRM);
                }
                else
                {
                    await dsMovCpr.Update(tabelaRM);
                }

                float result = (outputStart + ((outputEnd - outputStart) / (inputEnd - inputStart) * (i - inputStart)));
                if (pDialog != null)
                {
                    if (result != pDialog.PercentComplete)
                    {
                        pDialog.PercentComplete = (int)result;
                    }
                }
            }
        }        
    }
}
