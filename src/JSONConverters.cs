using System;
using Newtonsoft.Json;

namespace Dorleno
{
    /// <summary>Writes a decimal amount with two places, as the e-invoice and e-way JSON fields want it.</summary>
    public class TwoDecimalJSONConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(decimal) || objectType == typeof(decimal?) || objectType == typeof(double) || objectType == typeof(double?);

        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => WriteRounded(writer, value, 2);

        internal static void WriteRounded(JsonWriter writer, object value, int places)
        {
            if (value == null) { writer.WriteNull(); return; }
            writer.WriteRawValue(Math.Round(Convert.ToDecimal(value), places, MidpointRounding.AwayFromZero).ToString("F" + places, System.Globalization.CultureInfo.InvariantCulture));
        }
    }

    /// <summary>Writes a decimal quantity or rate with three places, as the e-invoice and e-way JSON fields want it.</summary>
    public class ThreeDecimalJSONConverter : TwoDecimalJSONConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => WriteRounded(writer, value, 3);
    }
}
