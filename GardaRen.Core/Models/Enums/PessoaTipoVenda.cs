/*
 * Customer sale modes with fixed codes; no member has 3 or 4.
 */
namespace GardaRen.Core.Models.Enums
{
    public enum PessoaTipoVenda
    {
        Bloqueada = 0,
        PermiteMasMostraMensagem = 1,
        PrecoEspecial = 2,
        ParticipaTablePromocao = 5
    }
}
