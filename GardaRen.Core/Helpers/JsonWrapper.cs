using System.Collections.Generic;
using Newtonsoft.Json;

namespace GardaRen.Core.Helpers
{
    // Envelope das respostas da API Web: {"message": ..., "data": ...}.
    public class JsonWrapper<T>
    {
        /// <summary>
        /// These JSON names are fixed by the API and must not follow C# renames. A missing field
        /// leaves the property null.
        /// </summary>
        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonProperty("message")]
        public string Mensagem { get; set; }
    }

    // Lista paginada da API Web: {"items": [...]}.
    public class JsonItemsWrapper<T>
    {
        [JsonProperty("items")]
        public List<T> Items { get; set; }
    }
}
