/*
 * Stores an image attached to a service order. The row has an auto-numbered local key, and the
 * external image and order codes are kept beside it. ImagePath resolves the stored file name
 * against the directory of Global.CaminhoBase. NomeArquivoFormatado strips underscore-separated
 * prefixes from the name for display. The service-order link is excluded from both the table and
 * JSON, which keeps the parent-child pair out of serialization.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GardaRen.Core.Helpers;
using SQLite;
using System;
using System.IO;

namespace GardaRen.Core.Models
{
    [Table("ImagemOrdemServico")]
    public class ImagemOrdemServico : MvxNotifyPropertyChanged
    {
        [PrimaryKey, AutoIncrement]
        public int CdImagemOrdemServicoInterno { get; set; }
        public int CdImagemOrdemServicoExterno { get; set; }
        public int CdOrdemServico { get; set; }
        public int CdOrdemServicoExterno { get; set; }
        public string NomeArquivo { get; set; }
        public string DescricaoImagem { get; set; }

        #region Propriedades não espelhadas

        /// <summary>
        /// Ignored by both SQLite and JSON, so saving or serializing an image never walks back into
        /// its order.
        /// </summary>
        [Ignore, JsonIgnore]
        public OrdemServico OrdemServico { get; set; }
        [Ignore]
        public string ImagePath
        {
            get
            {
                // Returns null when either the file name or the global base path is blank, so
                // callers must handle a missing path.
                if (string.IsNullOrWhiteSpace(this.NomeArquivo) || string.IsNullOrWhiteSpace(Global.CaminhoBase))
                    return null;

                // Uses only the directory part of CaminhoBase. For example, CaminhoBase
                // "/data/app/base.db" with NomeArquivo "foto.jpg" gives "/data/app/foto.jpg".
                return Path.Combine(Path.GetDirectoryName(Global.CaminhoBase ?? ""), this.NomeArquivo ?? "");
            }
        }

        [Ignore]
        public string NomeArquivoFormatado
        {
            get
            {
                // Splitting "12_foto.jpg" gives two parts and returns "foto.jpg", and
                // "12_34_foto.jpg" gives three parts and also returns "foto.jpg". Names with no
                // underscore or more than two underscores come back unchanged, and a null name
                // returns null.
                var split = (this.NomeArquivo ?? "").Split('_');
                if (split.Length == 2)
                    return split[1];
                else if (split.Length == 3)
                    return split[2];
                else
                    return this.NomeArquivo;
            }
        }

        #endregion
    }
}
