/*
 * Declares file operations on paths and byte arrays: move and copy report success as bool, saving
 * and printing return a string, and opening PDFs or images returns nothing.
 */
namespace GardaRen.Core.Services
{
    public interface IFileService
    {
        bool MoveArquivo(string origem, string destino);
        bool CopiaArquivo(string origem, string destino);
        string SalvaArquivo(byte[] conteudo, string destino);
        bool PermissoesArquivos(bool isSettings = false);
        void FinalizaAplicacao();
        string ImprimeArquivo(byte[] conteudo);
        string ImprimePdf(byte[] conteudo);
        void AbrePdf(byte[] bytes);
        void AbreImagem(byte[] bytes);
    }
}
