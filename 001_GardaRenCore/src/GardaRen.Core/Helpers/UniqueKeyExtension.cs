using System;
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;

namespace GardaRen.Core.Helpers
{
    public static class UniqueKeyExtension
    {
        // Chave numérica (até 18 dígitos) do serial do tablet: os 8 primeiros bytes do SHA-256 do serial (UTF-8),
        // lidos em big-endian, módulo 10^18. O servidor guarda a mesma chave em tablet_autorizado.sn_tablet.
        public static string GenerateKey(string serial)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(serial ?? string.Empty));
            var numero = BinaryPrimitives.ReadUInt64BigEndian(hash) % 1_000_000_000_000_000_000UL;
            return numero.ToString();
        }
    }
}
