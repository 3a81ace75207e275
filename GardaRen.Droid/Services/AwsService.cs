/*
 * Sends files to an Amazon S3 bucket and fetches them back, or copies a file into the public
 * Downloads folder instead of uploading it. Failures do not throw. Upload returns the error
 * message, or an empty string on success, and download returns false. The endpoint, bucket and
 * keys are public static fields, and each call builds a new client from whatever values they hold
 * at that moment.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using GardaRen.Core.Helpers;
using GardaRen.Core.Services;

namespace GardaRen.Droid.Services
{
    public class AwsService : IAwsService
    {
        public static string UrlServico = "https://s3.sa-east-1.amazonaws.com";
        public static string Bucket = "gardaren";
        public static string ChaveAcesso = "";
        public static string ChaveSecreta = "";

        /// <summary>
        /// When conteudo is null, the file nomeArquivo is opened from the folder that holds
        /// Global.CaminhoBase. A stream passed in is also disposed here, because the using block
        /// covers it.
        /// </summary>
        public async Task<string> UploadS3(string nomeArquivo, string chave, string contentType, Stream conteudo, bool apenasLocal)
        {
            try
            {
                string pasta = Path.GetDirectoryName(Global.CaminhoBase);
                using (var arquivo = conteudo ?? new FileStream(Path.Combine(pasta, nomeArquivo), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if (apenasLocal)
                    {
                        // Only the last segment of the key is used as the local name, so a key
                        // "a/b/c.pdf" is saved as Downloads/c.pdf.
                        string destino = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, Path.GetFileName(chave));
                        Directory.CreateDirectory(Path.GetDirectoryName(destino));
                        using (var saida = File.Create(destino))
                        {
                            await arquivo.CopyToAsync(saida);
                        }
                        return string.Empty;
                    }
                    using (var cliente = Cliente())
                    {
                        // AutoCloseStream is false because the surrounding using already disposes
                        // the stream.
                        await cliente.PutObjectAsync(new PutObjectRequest { BucketName = Bucket, Key = chave, ContentType = contentType, InputStream = arquivo, AutoCloseStream = false });
                    }
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// The whole object is buffered in memory before being written to disk. Any failure,
        /// including a missing key, returns false and the cause is lost.
        /// </summary>
        public async Task<bool> DownloadS3(string caminhoLocal, string chave)
        {
            try
            {
                using (var cliente = Cliente())
                using (var resposta = await cliente.GetObjectAsync(Bucket, chave))
                using (var memoria = new MemoryStream())
                {
                    await resposta.ResponseStream.CopyToAsync(memoria);
                    File.WriteAllBytes(caminhoLocal, memoria.ToArray());
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static AmazonS3Client Cliente()
        {
            // When ChaveAcesso is null or empty, requests are sent unsigned with anonymous
            // credentials. Otherwise both keys sign them.
            AWSCredentials credenciais = string.IsNullOrEmpty(ChaveAcesso) ? new AnonymousAWSCredentials() : new BasicAWSCredentials(ChaveAcesso, ChaveSecreta);
            // ForcePathStyle puts the bucket in the URL path of ServiceURL instead of in the host
            // name.
            return new AmazonS3Client(credenciais, new AmazonS3Config { ServiceURL = UrlServico, ForcePathStyle = true });
        }
    }
}
