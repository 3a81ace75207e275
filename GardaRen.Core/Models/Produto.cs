/*
 * Represents a product in two roles: a row in the local SQLite table, mapped through the
 * sqlite-net attributes, and a bindable MvvmCross object that carries state for the current order.
 * The stored columns hold prices, stock, grouping and promotion data. The [Ignore] members are
 * either computed or hold transient order and filter state, and none of them becomes a column.
 * PrPraticado chooses the effective selling price, and most display strings are built on top of
 * it. Setting QuantidadePedido passes the change on to QuantidadePedidoItensIguais, whose setter
 * notifies PrPraticado and DetalheListaPedidoInterno. Several members read Global settings and
 * Global.Vendedor each time they are read.
 */
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using GardaRen.Core.Helpers;
using SQLite;

namespace GardaRen.Core.Models
{
    /// <summary>
    /// Only setters that call RaisePropertyChanged notify bound views. Changing a plain
    /// auto-property refreshes nothing by itself.
    /// </summary>
    [Table("Produto")]
    public class Produto : MvvmCross.ViewModels.MvxNotifyPropertyChanged
    {
        /// <summary>
        /// These are the Situacao values that PrPraticado and the Detalhe* strings test for. Any
        /// other value gets no status suffix in the labels.
        /// </summary>
        public const int Inativo = 0;
        public const int Ativo = 1;
        public const int Promocional = 2;

        public Produto()
        {
        }

        /// <summary>
        /// percDesconto goes through the PercDescPedido setter, so a negative value is stored as
        /// zero and a change notification is raised.
        /// </summary>
        public Produto(int cdProduto, string descricao, decimal prUnitario, decimal percDesconto)
        {
            CdProdutoExterno = cdProduto;
            Descricao = descricao;
            PrVenda = prUnitario;
            PercDescPedido = percDesconto;
        }

        /// <summary>
        /// Backing fields for the setters below, which turn negative values into zero.
        /// </summary>
        private decimal _quantidadePedido;
        private decimal _quantidadePedidoItensIguais;
        private decimal _percDescPedido;
        public decimal? _prVendaPedido;
        private decimal? _prVendaPedidoAdicao;
        private string _observacaoItemAdicao;

        [PrimaryKey]
        public int CdProdutoExterno { get; set; }
        public string Codigo { get; set; }
        public string CodigoBarras { get; set; }
        public string EanTrib { get; set; }
        public string Descricao { get; set; }
        public int Situacao { get; set; }
        public int CdEmpresa { get; set; }
        /// <summary>
        /// These converters from GardaRen.Core.Helpers control how the marked JSON fields are read
        /// by Newtonsoft.Json.
        /// </summary>
        [JsonConverter(typeof(NullIntConverter))]
        public int CdUnidade { get; set; }
        public string SimboloUnidade { get; set; }
        public bool FracionaUnidade { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdGrupo { get; set; }
        public string DescricaoGrupo { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int CdSubGrupo { get; set; }
        public string DescricaoSubGrupo { get; set; }
        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal PrVenda { get; set; }
        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal PrPromocao { get; set; }
        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal PrEspecial { get; set; }
        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal QtdPrEspecial { get; set; }
        [JsonConverter(typeof(MinDateTimeConverter))]
        public DateTime DtLimitePromocao { get; set; }
        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal PercComissaoProduto { get; set; } = decimal.Zero;
        [JsonConverter(typeof(NullDecimalConverter))]
        public decimal PercComissaoGrupo { get; set; } = decimal.Zero;
        public decimal QuantidadeEstoque { get; set; }
        public decimal QuantidadeCaixa { get; set; }
        public string NomeImagem { get; set; }
        public bool PossuiImagem { get; set; }
        public string TituloAcompanhamento { get; set; }
        public string TituloModoPreparo { get; set; }
        public int ProdutoEspecifico { get; set; }

        /// <summary>
        /// Joins the directory part of Global.CaminhoBase with NomeImagem, so the image is looked
        /// up beside the last segment of CaminhoBase rather than inside it. Returns null when
        /// either value is blank.
        /// </summary>
        public string ImagePath =>
            string.IsNullOrWhiteSpace(NomeImagem) || string.IsNullOrWhiteSpace(Global.CaminhoBase)
                ? null
                : Path.Combine(Path.GetDirectoryName(Global.CaminhoBase), NomeImagem);

        public string Especificacao { get; set; }
        public bool ProdutoCompradoAnteriormente { get; set; }
        public bool ExibeTabelaPreco { get; set; }
        public bool PermiteAdicao { get; set; }
        public bool NaoListado { get; set; }
        public decimal PrCompra { get; set; }
        public decimal PrCusto { get; set; }
        public decimal QuantidadeCompra { get; set; }
        public bool ExibirBotaoInserir { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int DiaSemana { get; set; }
        [JsonConverter(typeof(NullIntConverter))]
        public int QtdCaixa { get; set; }
        public string IdPosControle { get; set; }
        public bool AlterarDescricao { get; set; }

        /// <summary>
        /// Checked in this order: a Promocional product whose DtLimitePromocao date is today or
        /// later (CompareTo &lt; 1) and whose PrPromocao is positive; then a Promocional product
        /// whose DiaSemana equals today's DayOfWeek (Sunday = 0); then PrEspecial once
        /// QuantidadePedidoItensIguais reaches QtdPrEspecial; otherwise PrVenda. Example: PrVenda
        /// 10, PrEspecial 9, QtdPrEspecial 12 and no promotion give 10 at 11 equal items and 9 at
        /// 12.
        /// </summary>
        [Ignore]
        public virtual decimal PrPraticado
        {
            get
            {
                if (Situacao == Promocional && DtLimitePromocao != null && DateTime.Today.CompareTo(DtLimitePromocao.Date) < 1 && PrPromocao > decimal.Zero)
                    return PrPromocao;
                if (Situacao == Promocional && DiaSemana == (int)(DateTime.Today.DayOfWeek))
                    return PrPromocao;
                if (PrEspecial > decimal.Zero && QtdPrEspecial > decimal.Zero && QuantidadePedidoItensIguais >= QtdPrEspecial)
                    return PrEspecial;
                return PrVenda;
            }
        }

        /// <summary>
        /// Shows PrVendaPedido when it is set and differs from PrPraticado. Otherwise it shows
        /// PrVendaPedidoAdicao when that differs; its getter never returns null. Otherwise it shows
        /// PrPraticado alone. Example: PrVendaPedido 8, PrPraticado 10 and unit UN give "R$
        /// 8.00/UN(R$ 10.00)", using the current culture's separator. A positive discount rounded
        /// to three places is added next, then the status suffix.
        /// </summary>
        [Ignore]
        public string DetalheLista
        {
            get
            {
                string preco = string.Empty;

                if (PrVendaPedido != null && PrPraticado != (decimal)PrVendaPedido)
                    preco = $"R$ {PrVendaPedido.Value.ToString("F2")}/{SimboloUnidade}(R$ {PrPraticado.ToString("F2")})";
                else if (PrVendaPedidoAdicao != null && PrPraticado != (decimal)PrVendaPedidoAdicao)
                    preco = $"R$ {PrVendaPedidoAdicao.Value.ToString("F2")}/{SimboloUnidade}(R$ {PrPraticado.ToString("F2")})";
                else
                    preco = $"R$ {PrPraticado.ToString("F2")}/{SimboloUnidade}";

                if (PercDescPedido > decimal.Zero)
                    preco = $"{preco}(Desc: {Math.Round(PercDescPedido, 3)}%)";

                switch (Situacao)
                {
                    case Inativo:
                        preco += " - Inativo";
                        break;
                    case Ativo:
                        preco += " - Ativo";
                        break;
                    case Promocional:
                        // The Promocional label follows only the limit-date rule of PrPraticado,
                        // not its weekday rule.
                        if (DtLimitePromocao != null && DateTime.Today.CompareTo(DtLimitePromocao.Date) < 1 && PrPromocao > decimal.Zero)
                            preco += " - Promocional";
                        else
                            preco += " - Ativo";
                        break;
                    default:
                        break;
                }

                return preco;
            }
        }

        /// <summary>
        /// The reference price is PrCusto or PrCompra, chosen by Global.ExibeCustoOrdemCompra. When
        /// PrVendaPedidoAdicao has no explicit value and OrdemCompra is set, its fallback equals
        /// that reference, so only the reference is shown.
        /// </summary>
        [Ignore]
        public string DetalheListaCompra
        {
            get
            {
                string preco = string.Empty;
                decimal valor = Global.ExibeCustoOrdemCompra ? PrCusto : PrCompra;

                if (PrVendaPedidoAdicao != null && valor != (decimal)PrVendaPedidoAdicao)
                    preco = $"R$ {PrVendaPedidoAdicao.Value.ToString("F2")}/{SimboloUnidade}(R$ {valor.ToString("F2")})";
                else
                    preco = $"R$ {valor.ToString("F2")}/{SimboloUnidade}";

                if (PercDescPedido > decimal.Zero)
                    preco = $"{preco}(Desc: {Math.Round(PercDescPedido, 3)}%)";

                switch (Situacao)
                {
                    case Inativo:
                        preco += " - Inativo";
                        break;
                    case Ativo:
                        preco += " - Ativo";
                        break;
                    case Promocional:
                        if (DtLimitePromocao != null && DateTime.Today.CompareTo(DtLimitePromocao.Date) < 1 && PrPromocao > decimal.Zero)
                            preco += " - Promocional";
                        else
                            preco += " - Ativo";
                        break;
                    default:
                        break;
                }

                return preco;
            }
        }

        /// <summary>
        /// Divides the effective PrVendaPedidoAdicao by QtdCaixa and formats the result in pt-BR.
        /// The &gt; 1 test also prevents a division by zero. Example: a price of 30 and QtdCaixa 12
        /// give "Qtd Cx: 12 - Pr Unid: R$ 2,50".
        /// </summary>
        [Ignore]
        public string ValorQtdCaixa
        {
            get
            {
                if (QtdCaixa > 1)
                    return $"Qtd Cx: {QtdCaixa} - Pr Unid: R$ {decimal.Round((PrVendaPedidoAdicao ?? 0) / QtdCaixa, 2).ToString("###,###,##0.00", new CultureInfo("pt-BR"))}";
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Hidden in purchase-order mode even when a box price text exists.
        /// </summary>
        [Ignore]
        public bool ExibeValorQtdCaixa
        {
            get
            {
                return !string.IsNullOrEmpty(ValorQtdCaixa) && !OrdemCompra;
            }
        }

        /// <summary>
        /// Built from PrPraticado only and ignores any order price override. The discount and
        /// status suffixes work as in DetalheLista.
        /// </summary>
        [Ignore]
        public string DetalheListaProduto
        {
            get
            {
                string preco = string.Empty;

                preco = $"R$ {PrPraticado.ToString("F2")}/{SimboloUnidade}";

                if (PercDescPedido > decimal.Zero)
                    preco = $"{preco}(Desc: {Math.Round(PercDescPedido, 3)}%)";

                switch (Situacao)
                {
                    case Inativo:
                        preco += " - Inativo";
                        break;
                    case Ativo:
                        preco += " - Ativo";
                        break;
                    case Promocional:
                        if (DtLimitePromocao != null && DateTime.Today.CompareTo(DtLimitePromocao.Date) < 1 && PrPromocao > decimal.Zero)
                            preco += " - Promocional";
                        else
                            preco += " - Ativo";
                        break;
                    default:
                        break;
                }

                return preco;
            }
        }

        /// <summary>
        /// Shows the cost or purchase price, chosen by Global.ExibeCustoOrdemCompra, plus the
        /// discount. It has no status suffix.
        /// </summary>
        [Ignore]
        public string DetalheListaProdutoCompra
        {
            get
            {
                string preco = string.Empty;

                preco = $"Compra: R$ {(Global.ExibeCustoOrdemCompra ? PrCusto.ToString("F2") : PrCompra.ToString("F2"))}/{SimboloUnidade}";

                if (PercDescPedido > decimal.Zero)
                    preco = $"{preco}(Desc: {Math.Round(PercDescPedido, 3)}%)";

                return preco;
            }
        }

        /// <summary>
        /// Any Promocional product gets " - Promoção", whatever its date. This label is notified
        /// whenever QuantidadePedidoItensIguais changes.
        /// </summary>
        [Ignore]
        public string DetalheListaPedidoInterno
        {
            get
            {
                string preco = $"R$ {PrPraticado.ToString("0.00")}";

                switch (Situacao)
                {
                    case Promocional:
                        preco += " - Promoção";
                        break;

                    default:
                        break;
                }

                return preco;
            }
        }

        /// <summary>
        /// The quantity is replaced by "Sem permissão" when the current seller has
        /// ConsultaSemEstoque. It is still shown when no seller is set.
        /// </summary>
        [Ignore]
        public string InfoQuantidadeEstoque
        {
            get
            {
                return $"Em Estoque: {(Global.Vendedor != null && Global.Vendedor.ConsultaSemEstoque ? "Sem permissão" : QuantidadeEstoque.ToString())}" +
                    $" - Em Compra: {QuantidadeCompra}";
            }
        }

        /// <summary>
        /// Same text as InfoQuantidadeEstoque, plus the box quantity when that is positive.
        /// </summary>
        [Ignore]
        public string InfoQuantidadeListaProduto
        {
            get
            {
                return $"Em Estoque: {(Global.Vendedor != null && Global.Vendedor.ConsultaSemEstoque ? "Sem permissão" : QuantidadeEstoque.ToString())}" +
                $" - Em Compra: {QuantidadeCompra}" +
                $"{(QuantidadeCaixa > 0 ? $" - Caixa: {QuantidadeCaixa}" : string.Empty)}";
            }
        }

        /// <summary>
        /// Negative values become zero. On a real change, the difference is applied to the
        /// equal-items total. Example: with a total of 5 and this item at 2, setting 3 makes the
        /// total 5 - 2 + 3 = 6.
        /// </summary>
        [Ignore]
        public decimal QuantidadePedido
        {
            get
            {
                return _quantidadePedido;
            }
            set
            {
                decimal valor = _quantidadePedido;
                _quantidadePedido = value < decimal.Zero ? decimal.Zero : value;

                if (valor != _quantidadePedido)
                {
                    // Assigning through the property rather than the field clamps the total and
                    // notifies PrPraticado, which may now cross the special-price threshold.
                    QuantidadePedidoItensIguais = (QuantidadePedidoItensIguais - valor) + _quantidadePedido;
                    RaisePropertyChanged(() => QuantidadePedido);
                    RaisePropertyChanged(() => QuantidadePedidoItensIguais);
                }
            }
        }

        /// <summary>
        /// This is the total that PrPraticado compares with QtdPrEspecial. It is clamped at zero,
        /// and the price and label are notified only when the stored value changes.
        /// </summary>
        [Ignore]
        public decimal QuantidadePedidoItensIguais
        {
            get
            {
                return _quantidadePedidoItensIguais;
            }

            set
            {
                decimal valor = _quantidadePedidoItensIguais;

                _quantidadePedidoItensIguais = value < decimal.Zero ? decimal.Zero : value;

                if (valor != _quantidadePedidoItensIguais)
                {
                    RaisePropertyChanged(() => QuantidadePedidoItensIguais);
                    RaisePropertyChanged(() => PrPraticado);
                    RaisePropertyChanged(() => DetalheListaPedidoInterno);
                }
            }
        }

        /// <summary>
        /// Negative values become zero. A notification is raised on every set, even when the value
        /// is the same.
        /// </summary>
        [Ignore]
        public decimal PercDescPedido
        {
            get { return _percDescPedido; }
            set
            {
                _percDescPedido = value < decimal.Zero ? decimal.Zero : value;

                RaisePropertyChanged(() => PercDescPedido);
            }
        }

        /// <summary>
        /// A null value stays null, because the lifted comparison with zero is false. Negative
        /// values become zero.
        /// </summary>
        [Ignore]
        public decimal? PrVendaPedido
        {
            get { return _prVendaPedido; }
            set
            {
                _prVendaPedido = value < decimal.Zero ? decimal.Zero : value;

                RaisePropertyChanged(() => PrVendaPedido);
            }
        }

        [Ignore]
        public string ObservacaoPedido { get; set; }

        /// <summary>
        /// With no explicit value, the getter falls back to PrCusto or PrCompra in purchase-order
        /// mode, chosen by Global.ExibeCustoOrdemCompra, and to PrPraticado otherwise. Setting null
        /// clears the override and brings the fallback back.
        /// </summary>
        [Ignore]
        public decimal? PrVendaPedidoAdicao
        {
            get { return _prVendaPedidoAdicao ?? (OrdemCompra ? Global.ExibeCustoOrdemCompra ? PrCusto : PrCompra : PrPraticado); }
            set
            {
                var valorAntigo = _prVendaPedidoAdicao;
                _prVendaPedidoAdicao = value < decimal.Zero ? decimal.Zero : value;

                if (valorAntigo != _prVendaPedidoAdicao)
                {
                    RaisePropertyChanged(() => PrVendaPedidoAdicao);
                }

                // ValorQtdCaixa depends on this price, so it is notified on every set, whether the
                // value changed or not.
                RaisePropertyChanged(() => ValorQtdCaixa);
            }
        }

        [Ignore]
        public decimal? PrVendaPedidoDefinido { get; set; }

        [Ignore]
        public decimal? PrVendaOSDefinido { get; set; }

        /// <summary>
        /// A notification is raised only when a non-null previous value differs from the new one.
        /// The first assignment after null raises none.
        /// </summary>
        [Ignore]
        public string ObservacaoItemAdicao {
            get
            {
                return _observacaoItemAdicao;
            }
            set
            {
                var antigo = _observacaoItemAdicao;
                _observacaoItemAdicao = value;

                if (antigo != null && !antigo.Equals(_observacaoItemAdicao))
                {
                    RaisePropertyChanged(() => ObservacaoItemAdicao);
                }
            }
        }

        [Ignore]
        public GrupoProduto GrupoProdutoFiltro { get; set; }

        [Ignore]
        public int CdGrupoProdutoFiltro { get; set; }

        [Ignore]
        public int CdSubgrupoProdutoFiltro { get; set; }

        [Ignore]
        public bool ModoPesquisa { get; set; }

        [Ignore]
        public bool OrdemCompra { get; set; }

        [Ignore]
        public bool LeitorGenerico { get; set; }

        /// <summary>
        /// False when no seller is set or when the seller has BloqueiaPreco.
        /// </summary>
        [Ignore]
        public bool PermiteAlteraPreco
        {
            get { return Global.Vendedor != null && !Global.Vendedor.BloqueiaPreco; }
        }

        /// <summary>
        /// False when no seller is set or when the seller has ConsultaSemEstoque.
        /// </summary>
        [Ignore]
        public bool PermiteConsultarEstoque
        {
            get { return Global.Vendedor != null && !Global.Vendedor.ConsultaSemEstoque; }
        }

        [Ignore]
        public string DescricaoProdutoAlterada { get; set; }

        /// <summary>
        /// DescricaoProdutoAlterada is used only when it has non-whitespace text. An empty or
        /// whitespace-only override falls back to Descricao.
        /// </summary>
        [Ignore]
        public string CodigoDescricao
        {
            get
            {
                return string.IsNullOrEmpty(DescricaoProdutoAlterada) || string.IsNullOrWhiteSpace(DescricaoProdutoAlterada)
                    ? Codigo + " - " + Descricao
                    : Codigo + " - " + DescricaoProdutoAlterada;
            }
        }

        [Ignore]
        public Action<Produto> CallbackLeitorBarras { get; set; }

        [Ignore]
        public TabelaPrecoProduto TabelaPreco { get; set; }

        [Ignore]
        public bool AddProdutoDireto { get; set; }

        [Ignore]
        public bool IsContagemEstoque { get; set; }

        [Ignore]
        public bool ManterLeitorAberto { get; set; }

        /// <summary>
        /// Tag auxiliar que informa que o item já foi selecionado anteriormente pelo leitor de código.
        /// </summary>
        [Ignore]
        public bool AdicionadoPeloLeitor { get; set; }

        [Ignore]
        public bool ExibirPrecoCusto { get; set; }

        [Ignore]
        public bool ExibirEanTrib { get; set; }

        /// <summary>
        /// Rounded to two places in pt-BR format, for example 1234.5 gives "Pr. Custo: R$
        /// 1.234,50".
        /// </summary>
        [Ignore]
        public string DetalheListaPrecoCusto
        {
            get
            {
                return $"Pr. Custo: R$ {decimal.Round(PrCusto, 2).ToString("###,###,##0.00", new CultureInfo("pt-BR"))}";
            }
        }

        /// <summary>
        /// "SEM GTIN" appears when EanTrib is null or empty. A whitespace-only value is shown as it
        /// is.
        /// </summary>
        [Ignore]
        public string DetalheEanTrib
        {
            get
            {
                return $"EAN Trib.:" + (!string.IsNullOrEmpty(EanTrib) ? EanTrib : "SEM GTIN");
            }
        }

        [Ignore]
        public bool ModoPesquisaRelProdutosPedido { get; set; }

        [Ignore]
        public int CdPessoaFiltro { get; set; }

        [Ignore]
        public int CdProdutoFiltro { get; set; }

        [Ignore]
        public int CdFuncionarioFiltro { get; set; }

        [Ignore]
        public string DataInicioFiltro { get; set; }

        [Ignore]
        public string DataFimFiltro { get; set; }

        [Ignore]
        public int TipoAgrupamentoFiltro { get; set; }

        [Ignore]
        public bool Encontrado { get; set; }
    }

    /// <summary>
    /// Sync payload that carries only a product id, under a snake_case name.
    /// </summary>
    public class ProdutoIdSincronizacao
    {
        public int cd_produto { get; set; }
    }
}
