// Stand-in for Plugin.FilePicker: the user picks the file a run or test named beforehand (CrossFilePicker.ArquivoEscolhido);
// none named means the user cancelled (null).
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public FileData(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public string FileName => Path.GetFileName(FilePath);
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static string ArquivoEscolhido { get; set; }

        public static int VezesAberto { get; internal set; }

        public static IFilePicker Current { get; } = new FilePickerImplementation();
    }

    public class FilePickerImplementation : IFilePicker
    {
        /// <summary>
        /// Shows no dialog and ignores allowedTypes, unlike the plugin's filtered system file
        /// picker; it returns the preset path instead.
        /// </summary>
        public Task<FileData> PickFile(string[] allowedTypes = null)
        {
            CrossFilePicker.VezesAberto++;
            var caminho = CrossFilePicker.ArquivoEscolhido;
            return Task.FromResult(string.IsNullOrEmpty(caminho) ? null : new FileData(caminho));
        }
    }
}
