/*
 * Converts dates to and from day/month/year text for the properties that name this converter in
 * their JsonConverter attribute, with blank text standing for no date.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace SignInvoice.Common
{
    public class JsonDateConverterString : DateTimeConverterBase
    {
        public override bool CanConvert(Type objectType)
        {
            return ((objectType == typeof(DateTime)) || (objectType == typeof(string)));
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Null or blank text yields null, which only a nullable DateTime target can hold.
            if (reader.Value == null || string.IsNullOrWhiteSpace(reader.Value.ToString()))
            {
                return null;
            }
           // Parsing is exact and culture-invariant, so any other layout, or a time part, throws a
           // FormatException.
           return  DateTime.ParseExact(reader.Value.ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            DateTime date = Convert.ToDateTime(value);
            // The default DateTime, which is also what a null value converts to, is written as an
            // empty string and so reads back as null.
            if (date != default(DateTime))
            {
                writer.WriteValue(date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                writer.WriteValue("");
            }
            writer.Flush();
        }
    }
}
