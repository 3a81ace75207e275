/*
 * Authenticates a Funcionario (employee) record and, on success, copies it into the static
 * Settings and Global state. The parameterless Login works from stored values: in web mode it
 * matches the configured web username, otherwise it looks up the saved code and checks the
 * password with Settings.SenhaConfere, then resolves the order type. The credential overloads
 * query by numeric code and password and save code, name and password to Settings. IsAuthenticated
 * holds the last attempt's result; ErrorMessage is set only on failure.
 */
using System.Linq;
using System.Threading.Tasks;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using System.Linq.Expressions;
using System;
using Convert = System.Convert;

namespace GardaRen.Core.Services
{
    public class LoginService : ILoginService
    {
        private IDataServiceFactory _dataServiceFactory;
        private IDataService<Funcionario> _dataService;
        public LoginService(IDataServiceFactory dataServiceFactory)
        {
            _dataServiceFactory = dataServiceFactory;
            _dataService = dataServiceFactory.CreateFactory<Funcionario>();

        }

        public bool IsAuthenticated { get; private set; }

        public string ErrorMessage { get; private set; }

        public async Task<bool> Login()
        {
            // Configuration row with key 1; it may be null, and every later use guards against
            // that.
            var config = await _dataServiceFactory.CreateFactory<Configuracao>().Get(1);
            // In web mode the user comes only from config.UsuarioWeb; no password or Inativo check
            // is made in this branch.
            if (config?.IsWeb ?? false)
            {
                var user = await _dataServiceFactory.CreateFactory<Funcionario>()
                    .Get(f => f.Username == config.UsuarioWeb);
                IsAuthenticated = user != null;
                if (IsAuthenticated)
                {
                    Settings.CodigoUsuario = user.CdFuncionario.ToString();
                    Settings.NomeUsuario = user.Nome;
                    Global.CdVendedor = user.CdFuncionario;
                    Global.Vendedor = user;
                }
                return IsAuthenticated;
            }

            Funcionario item = null;
            // Starts as true and is cleared on each failure path below.
            IsAuthenticated = true;

            int cdFunc = 0;
            // A missing or non-numeric stored code leaves cdFunc at 0, so the lookup searches for
            // code 0.
            int.TryParse(Settings.CodigoUsuario, out cdFunc);

            item = await _dataService.Get(w => w.CdFuncionario == cdFunc);
            if (item == null || !Settings.SenhaConfere(item.Senha))
            {
                IsAuthenticated = false;
                ErrorMessage = "Usuário ou senha não encontrados";
                return IsAuthenticated;
            }


            if (item.Inativo)
            {
                IsAuthenticated = false;
                ErrorMessage = "Usuário inativo";
                return IsAuthenticated;
            }

            Global.CdVendedor = item.CdFuncionario;
            Global.Vendedor = item;


            // When both order types are allowed, the saved choice in Settings.TipoPedido wins; "4"
            // becomes PedidoExterno and is reset to "0". Otherwise the configured type, or
            // PedidoExterno without a config, is forced and written back. Convert.ToInt32 turns
            // null into 0 and throws on non-numeric text.
            if (config != null && config.TipoPedido == TipoPedido.AmbosPedidos)
            {
                if ("4".Equals(Settings.TipoPedido))
                {
                    Global.TipoPedido = TipoPedido.PedidoExterno;
                    Settings.TipoPedido = "0";
                }
                else
                {
                    Global.TipoPedido = (TipoPedido)Convert.ToInt32(Settings.TipoPedido);
                }
            }
            else
            {
                Global.TipoPedido = config?.TipoPedido ?? TipoPedido.PedidoExterno;
                Settings.TipoPedido = ((int)Global.TipoPedido).ToString();
            }

            return IsAuthenticated;
        }


        /// <summary>
        /// scope is ignored.
        /// </summary>
        public async Task<bool> Login(string userName, string password, string scope)
        {
            return await Login(userName, password);
        }

        public async Task<bool> Login(string userName, string password)
        {
            try
            {
                int cdFuncionario = 0;
                int.TryParse(userName, out cdFuncionario);
                IsAuthenticated = true;
                // Upper-casing both sides makes the password match case-insensitive; the ? markers
                // are bound in order to the code and the password.
                string sql = @"SELECT f.* FROM Funcionario f WHERE f.CdFuncionario = ? AND UPPER(f.Senha) = ?;";

                // A null password throws NullReferenceException here, which the handler below does
                // not catch.
                var dados = await _dataService.Query<Funcionario>(sql, cdFuncionario, password.ToUpper());
                if (dados == null || dados.Count == 0)
                {
                    IsAuthenticated = false;
                    ErrorMessage = "Usuário ou senha não encontrados";
                    return IsAuthenticated;
                }

                // Only the first matching row is checked and used.
                if (dados.First().Inativo)
                {
                    IsAuthenticated = false;
                    ErrorMessage = "Usuário inativo";
                    return IsAuthenticated;
                }

                var user = dados.First();
                Settings.CodigoUsuario = user.CdFuncionario.ToString();
                Settings.NomeUsuario = user.Nome;
                // Saving the record's password lets a later parameterless Login verify it through
                // SenhaConfere.
                Settings.SenhaUsuario = user.Senha;
                Global.CdVendedor = user.CdFuncionario;
                Global.Vendedor = user;

                return IsAuthenticated;
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException is turned into a failed result; other exceptions
                // propagate to the caller.
                ErrorMessage = ex.Message;
                IsAuthenticated = false;
                return IsAuthenticated;
            }

        }
    }

}
