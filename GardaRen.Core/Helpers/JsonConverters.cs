/*
 * Json.NET converters for sync data. They turn null, undefined or blank-string tokens into a
 * default value instead of failing, and convert any other token with the invariant culture. The
 * base class does the null check and hands the raw token value to each subclass's Converter.
 * Subclasses fix the target type and may change the default, as the DateTime one does.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace GardaRen.Core.Helpers
{
    // Conversores dos dados de sincronização: null ou texto vazio viram o valor padrão do tipo.
    public abstract class NullValueConverter<T> : JsonConverter
    {
        /// <summary>
        /// Matches the exact type only, so nullable forms such as int? are not handled by these
        /// converters.
        /// </summary>
        public override bool CanConvert(Type objectType) => objectType == typeof(T);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.Undefined
                || (reader.Value is string texto && string.IsNullOrWhiteSpace(texto)))
            {
                return Padrao;
            }
            // Gets the raw token value: a string "12" or an integer 12 both become 12 for the int
            // converter, and "1.5" becomes 1.5m for decimal.
            return Converter(reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }

        protected virtual T Padrao => default(T);

        protected abstract T Converter(object valor);
    }

    public class NullIntConverter : NullValueConverter<int>
    {
        protected override int Converter(object valor) => Convert.ToInt32(valor, CultureInfo.InvariantCulture);
    }

    public class NullDecimalConverter : NullValueConverter<decimal>
    {
        protected override decimal Converter(object valor) => Convert.ToDecimal(valor, CultureInfo.InvariantCulture);
    }

    public class NullBoolConverter : NullValueConverter<bool>
    {
        /// <summary>
        /// Strings "1" and "0" give true and false; other strings go to bool.Parse, so "True" works
        /// and "sim" throws FormatException; non-strings use Convert.ToBoolean, where any nonzero
        /// number is true.
        /// </summary>
        protected override bool Converter(object valor) =>
            valor is string texto ? texto == "1" || (texto != "0" && bool.Parse(texto)) : Convert.ToBoolean(valor, CultureInfo.InvariantCulture);
    }

    // DateTime.MinValue vai como null e volta de null.
    public class MinDateTimeConverter : NullValueConverter<DateTime>
    {
        protected override DateTime Padrao => DateTime.MinValue;

        protected override DateTime Converter(object valor) =>
            valor is DateTime data ? data : Convert.ToDateTime(valor, CultureInfo.InvariantCulture);

        /// <summary>
        /// Writing MinValue as null pairs with Padrao, so the null comes back as MinValue when
        /// read.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is DateTime data && data == DateTime.MinValue)
            {
                writer.WriteNull();
            }
            else
            {
                writer.WriteValue(value);
            }
        }
    }
}
