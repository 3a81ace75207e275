/*
 * Handles files in the app's data folder, which is the directory containing Global.CaminhoBase. It
 * moves, copies and saves files there, and checks that the folder can be created. Print and open
 * requests first save the bytes under a timestamped name through SalvaArquivo, then pass the saved
 * path to the print service or to a viewer intent. Relative destinations are resolved against the
 * data folder and absolute ones are used as given.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Print;
using GardaRen.Core.Helpers;
using GardaRen.Core.Services;

namespace GardaRen.Droid.Services
{
    public class FileService : IFileService
    {
        public bool MoveArquivo(string origem, string destino)
        {
            try
            {
                // Overwrites an existing destination. Any failure, such as a missing source, turns
                // into false.
                File.Move(origem, Caminho(destino), true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool CopiaArquivo(string origem, string destino)
        {
            try
            {
                File.Copy(origem, Caminho(destino), true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike move and copy, failures here propagate to the caller. The directory is created
        /// first, and an existing file is overwritten. The full resolved path is returned.
        /// </summary>
        public string SalvaArquivo(byte[] conteudo, string destino)
        {
            string caminho = Caminho(destino);
            Directory.CreateDirectory(Path.GetDirectoryName(caminho));
            File.WriteAllBytes(caminho, conteudo);
            return caminho;
        }

        // Verdadeiro quando falta acesso à pasta dos arquivos
        public bool PermissoesArquivos(bool isSettings = false)
        {
            try
            {
                Directory.CreateDirectory(Pasta);
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }

        public void FinalizaAplicacao()
        {
            // Kills the app's own process at once. No lifecycle callbacks run.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public string ImprimeArquivo(byte[] conteudo)
        {
            // The name has second precision, so two prints within the same second overwrite the
            // same file.
            return Imprime(conteudo, $"Impressao_{DateTime.Now:yyyyMMddHHmmss}.txt");
        }

        public string ImprimePdf(byte[] conteudo)
        {
            return Imprime(conteudo, $"Impressao_{DateTime.Now:yyyyMMddHHmmss}.pdf");
        }

        public void AbrePdf(byte[] bytes)
        {
            Abre(bytes, $"Documento_{DateTime.Now:yyyyMMddHHmmss}.pdf", "application/pdf");
        }

        public void AbreImagem(byte[] bytes)
        {
            Abre(bytes, $"Imagem_{DateTime.Now:yyyyMMddHHmmss}.jpg", "image/*");
        }

        private static string Pasta => Path.GetDirectoryName(Global.CaminhoBase);

        /// <summary>
        /// For example, "x/a.pdf" becomes x/a.pdf under the data folder, while "/sdcard/a.pdf" is
        /// left as it is.
        /// </summary>
        private static string Caminho(string destino) => Path.IsPathRooted(destino) ? destino : Path.Combine(Pasta, destino);

        private string Imprime(byte[] conteudo, string nome)
        {
            string caminho = SalvaArquivo(conteudo, nome);
            var impressora = (PrintManager)Application.Context.GetSystemService(Context.PrintService);
            impressora.Print(nome, new DocumentoImpressao(caminho), null);
            return caminho;
        }

        private void Abre(byte[] bytes, string nome, string tipo)
        {
            string caminho = SalvaArquivo(bytes, nome);
            var intent = new Intent(Intent.ActionView).SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(caminho)), tipo);
            // NewTask is required when starting from the application context.
            // GrantReadUriPermission lets the viewer read the file URI.
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
            Application.Context.StartActivity(intent);
        }

        // O documento gravado, entregue ao serviço de impressão
        public class DocumentoImpressao : PrintDocumentAdapter
        {
            public DocumentoImpressao(string caminho)
            {
                Caminho = caminho;
            }

            public string Caminho { get; }
        }
    }
}
