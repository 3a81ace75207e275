/*
 * Payload for sending a newly created person in the server's field naming. Unlike
 * PessoaSincronizacao, it also carries the region, creation date and last change date. Every int
 * field is non-nullable, so an absent value is sent as 0.
 */
using System;

namespace GardaRen.Core.Models
{
    public class PessoaNovaSincronizacao
    {
        public string nome { get; set; }
        public string n_fantasia { get; set; }
        public int tipo { get; set; }
        public string cpf { get; set; }
        public string cnpj { get; set; }
        public string inscricao_e { get; set; }
        public int cat_empresa { get; set; }
        public string endereco { get; set; }
        public int numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string cep { get; set; }
        public int cd_cidade { get; set; }
        public string telefone { get; set; }
        public string email { get; set; }
        public string contato { get; set; }
        public int cd_grupo_pessoa { get; set; }
        public int cd_regiao { get; set; }
        public int cd_vendedor { get; set; }
        public DateTime dt_cadastro { get; set; }
        public DateTime dt_ult_alt { get; set; }
    }
}
