/*
 * Builds order documents as PDFs with PdfSharpCore and sends them by e-mail. Both builders first
 * load the company, customer and items through Carrega. They share the number, totals and
 * truncation helpers, so both documents show the same figures. MontaDocumento draws an A4-style
 * page with a table that breaks onto new pages. MontaDocNaoFiscal lays out fixed-width text on a
 * narrow receipt page. EnviaEmail attaches either a PDF or plain text, chosen by the bytes'
 * header, and returns an error message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using GardaRen.Core.Helpers;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;

namespace GardaRen.Droid.Services
{
    public class MontaDocumentoService : IMontaDocumentoService
    {
        /// <summary>
        /// WinAnsi encoding is shared by every font below, so text is limited to the characters
        /// that encoding can hold.
        /// </summary>
        private static readonly XPdfFontOptions _opcoes = new XPdfFontOptions(PdfFontEncoding.WinAnsi);

        static MontaDocumentoService()
        {
            // The resolver is global to PdfSharpCore and must be set before the first XFont is
            // created. A static constructor guarantees that order.
            GlobalFontSettings.FontResolver = new FonteSistema();
        }

        public async Task<byte[]> MontaDocumento(Pedido pedido, IDataServiceFactory dsFactory)
        {
            var (empresa, pessoa, itens) = await Carrega(pedido, dsFactory);
            var documento = new PdfDocument();
            var pagina = documento.AddPage();
            var g = XGraphics.FromPdfPage(pagina);
            var titulo = new XFont("DejaVu Sans", 14, XFontStyle.Bold, _opcoes);
            var negrito = new XFont("DejaVu Sans", 9, XFontStyle.Bold, _opcoes);
            var normal = new XFont("DejaVu Sans", 9, XFontStyle.Regular, _opcoes);
            // y is the baseline of the next line in points. Each block adds its line height before
            // the next DrawString.
            double y = 40;

            g.DrawString(empresa?.Nome ?? "", titulo, XBrushes.Black, 40, y);
            y += 14;
            g.DrawString($"CNPJ: {empresa?.Cnpj}   Telefone: {empresa?.Telefone}", normal, XBrushes.Black, 40, y);
            y += 24;
            g.DrawString($"Pedido Nº {Numero(pedido)}   Data: {pedido.DtPedido:dd/MM/yyyy HH:mm}", negrito, XBrushes.Black, 40, y);
            y += 20;
            g.DrawString($"Cliente: {pessoa?.Nome ?? pedido.NomeCliente}", negrito, XBrushes.Black, 40, y);
            y += 12;
            g.DrawString($"CPF/CNPJ: {pessoa?.Cnpj ?? pessoa?.Cpf}   Telefone: {pessoa?.Telefone}", normal, XBrushes.Black, 40, y);
            y += 12;
            g.DrawString($"Endereço: {pessoa?.Logradouro} {pessoa?.Complemento} {pessoa?.Bairro}", normal, XBrushes.Black, 40, y);
            y += 24;

            // These are the x positions of the five columns. Each header and each item value is
            // drawn at the matching index.
            double[] colunas = { 40, 110, 380, 440, 510 };
            string[] cabecalho = { "Código", "Descrição", "Qtd", "Unitário", "Total" };
            for (int i = 0; i < colunas.Length; i++)
            {
                g.DrawString(cabecalho[i], negrito, XBrushes.Black, colunas[i], y);
            }
            y += 4;
            g.DrawLine(XPens.Black, 40, y, pagina.Width - 40, y);
            y += 12;

            foreach (var item in itens)
            {
                // An item that would fall within 100 points of the bottom goes to a new page at y
                // = 40. The column header is not repeated there.
                if (y > pagina.Height - 100)
                {
                    pagina = documento.AddPage();
                    g = XGraphics.FromPdfPage(pagina);
                    y = 40;
                }
                // Quantity shows up to three decimals, so 2.5 prints as "2.5" and 3 prints as "3".
                // Money uses the current culture's N2. Long product names are cut to 48
                // characters.
                string[] valores = { item.CodigoProduto, Corta(item.NomeProduto, 48), item.Quantidade.ToString("0.###"), item.PrUnitario.ToString("N2"), item.ValorTotal.ToString("N2") };
                for (int i = 0; i < colunas.Length; i++)
                {
                    g.DrawString(valores[i] ?? "", normal, XBrushes.Black, colunas[i], y);
                }
                y += 12;
            }

            g.DrawLine(XPens.Black, 40, y, pagina.Width - 40, y);
            y += 14;
            foreach (var total in Totais(pedido))
            {
                // Only the line starting with "Total do pedido" is bold, so renaming that text in
                // Totais would drop the bold.
                g.DrawString(total, total.StartsWith("Total do pedido") ? negrito : normal, XBrushes.Black, 380, y);
                y += 12;
            }
            if (!string.IsNullOrWhiteSpace(pedido.Observacao))
            {
                g.DrawString($"Observação: {pedido.Observacao}", normal, XBrushes.Black, 40, y + 12);
            }

            return Salva(documento);
        }

        public async Task<byte[]> MontaDocNaoFiscal(Pedido pedido, IDataServiceFactory dsFactory, int tamanhoImp = 0)
        {
            var (empresa, pessoa, itens) = await Carrega(pedido, dsFactory);
            // A tamanhoImp of 0 means a 58 mm roll with 32 characters per line. Any other value
            // means 80 mm with 48 characters.
            int colunas = tamanhoImp == 0 ? 32 : 48;
            var linhas = new List<string> { empresa?.Nome, $"CNPJ: {empresa?.Cnpj}", new string('-', colunas), "DOCUMENTO NÃO FISCAL", $"Pedido Nº {Numero(pedido)}", $"{pedido.DtPedido:dd/MM/yyyy HH:mm}", $"Cliente: {pessoa?.Nome ?? pedido.NomeCliente}", new string('-', colunas) };
            foreach (var item in itens)
            {
                linhas.Add(Corta($"{item.CodigoProduto} {item.NomeProduto}", colunas));
                string valores = $"{item.Quantidade:0.###} x {item.PrUnitario:N2} = {item.ValorTotal:N2}";
                // Value lines are right-aligned to the line width. A line already longer than the
                // width is left as it is, not cut.
                linhas.Add(valores.PadLeft(colunas));
            }
            linhas.Add(new string('-', colunas));
            linhas.AddRange(Totais(pedido).Select(t => t.PadLeft(colunas)));

            var documento = new PdfDocument();
            var pagina = documento.AddPage();
            pagina.Width = XUnit.FromMillimeter(tamanhoImp == 0 ? 58 : 80);
            // Each line takes 10 points plus a 20-point margin, so 25 lines give a page 270 points
            // tall, long enough for every line.
            pagina.Height = 20 + linhas.Count * 10;
            var g = XGraphics.FromPdfPage(pagina);
            var fonte = new XFont("DejaVu Sans Mono", 7.2, XFontStyle.Regular, _opcoes);
            double y = 14;
            foreach (var linha in linhas)
            {
                g.DrawString(linha ?? "", fonte, XBrushes.Black, 6, y);
                y += 10;
            }
            return Salva(documento);
        }

        /// <summary>
        /// The SMTP settings come from the synchronized Email records. The one for the order's
        /// company is used, otherwise the first one. Success returns an empty string.
        /// </summary>
        public async Task<string> EnviaEmail(byte[] bytes, IDataServiceFactory dsFactory, Pedido pedido, string destinatario, string assunto, string corpo, bool isPedido = true, bool isNfe = false)
        {
            try
            {
                var emails = await dsFactory.CreateFactory<Email>().Get();
                var email = emails.FirstOrDefault(e => e.CdEmpresa == pedido.CdEmpresa) ?? emails.FirstOrDefault();
                if (email == null)
                {
                    return "Nenhuma configuração de e-mail foi sincronizada.";
                }

                using (var mensagem = new MailMessage())
                using (var cliente = new SmtpClient(email.Smtp, email.Porta) { EnableSsl = email.Ssl })
                {
                    mensagem.From = new MailAddress(email.EmailVal);
                    // Several recipients can be separated by ';' or ','. Empty entries are
                    // skipped.
                    foreach (var para in destinatario.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        mensagem.To.Add(para.Trim());
                    }
                    mensagem.Subject = string.IsNullOrWhiteSpace(assunto) ? email.Assunto : assunto;
                    mensagem.Body = string.IsNullOrWhiteSpace(corpo) ? email.CorpoEmail : corpo;
                    // The base name is picked in this order: NF-e first, then web mode, then
                    // isPedido. An order numbered 57 in web mode without isNfe gets "NFCe_57".
                    string nome = isNfe ? $"NFe_{Numero(pedido)}" : Global.IsWeb ? $"NFCe_{Numero(pedido)}" : isPedido ? $"Pedido_{Numero(pedido)}" : $"Documento_{Numero(pedido)}";
                    // No modo Web o que não é NF-e é NFC-e. O arquivo é o PDF ou o texto da impressora que o servidor devolveu; o XML da emissão vai junto
                    if (Encoding.ASCII.GetString(bytes, 0, Math.Min(4, bytes.Length)) == "%PDF")
                    {
                        mensagem.Attachments.Add(new Attachment(new MemoryStream(bytes), nome + ".pdf", "application/pdf"));
                    }
                    else
                    {
                        mensagem.Attachments.Add(Attachment.CreateAttachmentFromString(Encoding.UTF8.GetString(bytes), nome + ".txt", Encoding.UTF8, "text/plain"));
                    }
                    if (!string.IsNullOrEmpty(pedido.XmlEmissao))
                    {
                        mensagem.Attachments.Add(Attachment.CreateAttachmentFromString(pedido.XmlEmissao, nome + ".xml", Encoding.UTF8, "application/xml"));
                    }
                    // Credentials are set only when a password exists. The login falls back to the
                    // sender address when no user is configured.
                    if (!string.IsNullOrEmpty(email.Senha))
                    {
                        cliente.Credentials = new NetworkCredential(string.IsNullOrEmpty(email.Usuario) ? email.EmailVal : email.Usuario, email.Senha);
                    }
                    await cliente.SendMailAsync(mensagem);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                // SmtpClient often wraps the real cause, so the inner message is preferred when
                // there is one.
                return ex.InnerException?.Message ?? ex.Message;
            }
        }

        private static async Task<(Empresa, Pessoa, List<ItemPedido>)> Carrega(Pedido pedido, IDataServiceFactory dsFactory)
        {
            // Falls back to the first stored company when none matches the order's CdEmpresa.
            var empresa = await dsFactory.CreateFactory<Empresa>().Get(pedido.CdEmpresa) ?? (await dsFactory.CreateFactory<Empresa>().Get()).FirstOrDefault();
            var pessoa = pedido.Pessoa ?? await dsFactory.CreateFactory<Pessoa>().Get(pedido.CdPessoa);
            // Items already loaded on the order are used when present. Otherwise they are queried
            // by CdPedidoInterno. ToList copies the list but not the items, so a Produto filled
            // below also appears on the order's own items.
            var itens = pedido.ItemPedidoList?.ToList() ?? await dsFactory.CreateFactory<ItemPedido>().Get<int>(i => i.CdPedido == pedido.CdPedidoInterno);
            foreach (var item in itens.Where(i => i.Produto == null))
            {
                item.Produto = await dsFactory.CreateFactory<Produto>().Get(item.CdProduto);
            }
            return (empresa, pessoa, itens);
        }

        /// <summary>
        /// Orders not yet numbered by the server (NumeroPedido 0) fall back to the internal code.
        /// </summary>
        private static int Numero(Pedido pedido) => pedido.NumeroPedido != 0 ? pedido.NumeroPedido : pedido.CdPedidoInterno;

        /// <summary>
        /// Discount, surcharge and freight lines appear only when they are nonzero. The products
        /// line and the order total are always present, with the total last.
        /// </summary>
        private static IEnumerable<string> Totais(Pedido pedido)
        {
            yield return $"Produtos: {pedido.ValorProdutos:N2}";
            if (pedido.ValorDesconto != 0)
            {
                yield return $"Desconto: {pedido.ValorDesconto:N2}";
            }
            if (pedido.ValorAcrescimo != 0)
            {
                yield return $"Acréscimo: {pedido.ValorAcrescimo:N2}";
            }
            if (pedido.ValorFrete != 0)
            {
                yield return $"Frete: {pedido.ValorFrete:N2}";
            }
            yield return $"Total do pedido: {pedido.ValorPedido:N2}";
        }

        /// <summary>
        /// Cuts text to at most tamanho characters, so Corta("abcdef", 4) gives "abcd". Null passes
        /// through unchanged.
        /// </summary>
        private static string Corta(string texto, int tamanho) => texto == null || texto.Length <= tamanho ? texto : texto.Substring(0, tamanho);

        private static byte[] Salva(PdfDocument documento)
        {
            using (var saida = new MemoryStream())
            {
                // false keeps the stream open so that ToArray can still read it.
                documento.Save(saida, false);
                return saida.ToArray();
            }
        }

        // As fontes DejaVu do sistema (pacote fonts-dejavu-core)
        private class FonteSistema : IFontResolver
        {
            public string DefaultFontName => "DejaVu Sans";

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                // Any family name containing "Mono" maps to the monospace face. Italic is ignored,
                // and bold adds "-Bold", as in "DejaVuSans-Bold.ttf".
                string nome = familyName.Contains("Mono") ? "DejaVuSansMono" : "DejaVuSans";
                return new FontResolverInfo(nome + (isBold ? "-Bold" : "") + ".ttf");
            }

            public byte[] GetFont(string faceName)
            {
                // Searches /usr/share/fonts recursively and reads the first match. First throws if
                // no file has that name.
                return File.ReadAllBytes(Directory.GetFiles("/usr/share/fonts", faceName, SearchOption.AllDirectories).First());
            }
        }
    }
}
