namespace GardaRen.Core.Models.Enums
{
    public enum PessoaTipoVenda
    {
        PermiteMasMostraMensagem = 1,
        Bloqueada = 2,
        PrecoEspecial = 3,
        ParticipaTablePromocao = 4
    }
}
