/*
 * Defines the SQLite-stored visit record and two flat snake_case models: one carries only
 * cd_visita, and one carries a new visit's fields without ids. Visita extends
 * MvxNotifyPropertyChanged so the two date setters can tell views that the formatted date text
 * changed. Situacao holds one of three constants. The [Ignore] properties are not stored as
 * columns; they turn the situation, the dates, the contact data and the address into display
 * strings. Pessoa, Funcionario and Cidade are in-memory links that nothing in this class fills.
 */
using System;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;
using MvvmCross.ViewModels;
using SQLite;

namespace GardaRen.Core.Models
{
    [Table("Visita")]
    public class Visita : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Values of Situacao; any other number makes SituacaoVisitaLista empty and counts as
        /// neither pending, visited nor cancelled.
        /// </summary>
        public const int NaoVisitado = 0;
        public const int Visitado = 1;
        public const int Cancelado = 2;

        private DateTime _dataHoraProgramada;
        private DateTime _dataHoraVisita;

        [PrimaryKey, AutoIncrement]
        public virtual int CdVisitaInterno { get; set; }
        public virtual int CdVisitaExterno { get; set; }
        public virtual string Logradouro { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public virtual int Numero { get; set; }
        public virtual string Bairro { get; set; }
        public virtual string Contato { get; set; }
        public virtual string Cep { get; set; }
        public virtual string Telefone { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public virtual int CdCidade { get; set; }
        public virtual string Complemento { get; set; }
        public virtual string Observacao { get; set; }
        public virtual string ObservacaoPreVisita { get; set; }
        /// <summary>
        /// The display properties below compare this against NaoVisitado, Visitado and Cancelado.
        /// </summary>
        public virtual int Situacao { get; set; }
        public virtual string NomePessoa { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public virtual int CdPessoa { get; set; }
        public virtual int CdFuncionario { get; set; }

        [JsonConverter(typeof(NullDecimalConverter))]
        public virtual decimal Latitude { get; set; }
        [JsonConverter(typeof(NullDecimalConverter))]
        public virtual decimal Longitude { get; set; }

        /// <summary>
        /// The setter notifies only DataMarcadaString, the text built from this value, not
        /// DataHoraProgramada itself.
        /// </summary>
        [JsonConverter(typeof(MinDateTimeConverter))]
        public virtual DateTime DataHoraProgramada
        {
            get => _dataHoraProgramada;
            set
            {
                _dataHoraProgramada = value;
                RaisePropertyChanged(() => DataMarcadaString);
            }
        }
        [JsonConverter(typeof(MinDateTimeConverter))]
        public virtual DateTime DataHoraVisita
        {
            get => _dataHoraVisita;
            set
            {
                _dataHoraVisita = value;
                RaisePropertyChanged(() => DataVisitaString);
            }
        }
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DhAlteracao { get; set; }
        public bool Sincronizado { get; set; }

        [Ignore]
        public virtual Pessoa Pessoa { get; set; }
        [Ignore]
        public virtual Funcionario Funcionario { get; set; }
        [Ignore]
        public virtual Cidade Cidade { get; set; }
        /// <summary>
        /// DateTime.MinValue means no date and gives an empty string; any other value is formatted
        /// as dd/MM/yyyy HH:mm with a 24-hour clock.
        /// </summary>
        [Ignore]
        public virtual string DataMarcadaString
        {
            get
            {
                if (DataHoraProgramada != DateTime.MinValue)
                    return DataHoraProgramada.ToString("dd/MM/yyyy HH:mm");
                return string.Empty;
            }
        }
        [Ignore]
        public virtual string DataVisitaString
        {
            get
            {
                if (DataHoraVisita != DateTime.MinValue)
                    return DataHoraVisita.ToString("dd/MM/yyyy HH:mm");
                return string.Empty;
            }
        }
        [Ignore]
        public virtual string SituacaoVisita => "Visita - Situação: " + SituacaoVisitaLista;
        [Ignore]
        public virtual string SituacaoVisitaLista
        {
            get
            {
                switch (Situacao)
                {
                    case Visitado:
                        return "Concluída";
                    case NaoVisitado:
                        return "Pendente";
                    case Cancelado:
                        return "Cancelada";
                    default:
                        return string.Empty;
                }
            }
        }
        [Ignore]
        public virtual bool OrigemPessoa { get; set; }
        /// <summary>
        /// Only Visitado shows the visit date; pending and cancelled both show "Marcado para" with
        /// the scheduled date, which is empty text when unset.
        /// </summary>
        [Ignore]
        public virtual string DataVisitaMarcadaOuRealizada => (Situacao == Visitado ? "Visitado em " + DataVisitaString : "Marcado para " + DataMarcadaString);
        /// <summary>
        /// Blank parts are skipped, and the separator is added only when both exist: Contato "X"
        /// and Telefone "555" give "Contato: X - Telefone: 555"; only Telefone gives "Telefone:
        /// 555"; neither gives an empty string.
        /// </summary>
        [Ignore]
        public virtual string ContatoTelefone
        {
            get
            {
                var ct = string.Empty;
                if (!string.IsNullOrWhiteSpace(Contato))
                    ct = $"{ct}Contato: {Contato}";
                if (!string.IsNullOrWhiteSpace(Telefone))
                    ct += string.IsNullOrWhiteSpace(ct) ? $"Telefone: {Telefone}" : $" - Telefone: {Telefone}";
                return ct;
            }
        }
        /// <summary>
        /// A Numero of zero or below prints "S/N", and " - " appears only when there is a
        /// complement: Logradouro "Rua A", Numero 0, Complemento "fundos" gives "Rua A, S/N -
        /// fundos". A null Logradouro still leaves the leading ", ".
        /// </summary>
        [Ignore]
        public virtual string EnderecoCompleto => (Logradouro ?? string.Empty) + ", " + (Numero > 0 ? Numero.ToString() : "S/N") + (string.IsNullOrEmpty(Complemento) ? string.Empty : " - ") + (Complemento ?? string.Empty);
        [Ignore]
        public virtual bool IsPendente => Situacao == NaoVisitado;
        [Ignore]
        public virtual bool IsVisitado => Situacao == Visitado;
        [Ignore]
        public virtual bool IsCancelado => Situacao == Cancelado;
        /// <summary>
        /// Falls back to the stored NomePessoa when Pessoa is not loaded or its name is null.
        /// </summary>
        [Ignore]
        public virtual string NomePessoaExibir => Pessoa?.NomeFantasiaOuRazao ?? NomePessoa;
        /// <summary>
        /// Plain settable text with no change notification and no column.
        /// </summary>
        [Ignore]
        public virtual string TextoExibir { get; set; }
    }

    /// <summary>
    /// Holds only a visit id; NullIntConverter handles its JSON value.
    /// </summary>
    public class VisitaIdSincronizacao
    {
        [JsonConverter(typeof(NullIntConverter))]
        public virtual int cd_visita { get; set; }
    }

    /// <summary>
    /// Snake_case model with Visita's fields but no ids. It uses endereco in place of Logradouro
    /// and data_programada and data_visita for the two dates, each read and written through
    /// MinDateTimeConverter.
    /// </summary>
    public class VisitaNovaSincronizacao
    {
        public virtual string endereco { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public virtual int numero { get; set; }
        public virtual string bairro { get; set; }
        public virtual string contato { get; set; }
        public virtual string cep { get; set; }
        public virtual string telefone { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public virtual int cd_cidade { get; set; }
        public virtual string complemento { get; set; }
        public virtual string observacao { get; set; }
        public virtual string observacao_pre_visita { get; set; }
        public virtual int situacao { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public virtual int cd_pessoa { get; set; }
        public virtual int cd_funcionario { get; set; }
        [JsonConverter(typeof(NullDecimalConverter))]
        public virtual decimal latitude { get; set; }
        [JsonConverter(typeof(NullDecimalConverter))]
        public virtual decimal longitude { get; set; }
        [JsonConverter(typeof(MinDateTimeConverter))]
        public virtual DateTime data_programada { get; set; }
        [JsonConverter(typeof(MinDateTimeConverter))]
        public virtual DateTime data_visita { get; set; }
    }
}
