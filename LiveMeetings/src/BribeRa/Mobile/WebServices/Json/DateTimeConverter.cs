using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BribeRa.Mobile.WebServices.Json
{
	public class DateTimeConverter : DateTimeConverterBase
	{
		/// <summary>
		/// Writes month first with a 12-hour clock, e.g. 4/12/2016 3:05:00 PM, whatever the device
		/// culture.
		/// </summary>
		private const string Format = "M/d/yyyy h:mm:ss tt";

		public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
		{
			writer.WriteValue(((DateTime)value).ToString(Format, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Reads values with DateTime.TryParse under the current culture.
		/// </summary>
		public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
		{
			// Try null value.
			if (reader.Value == null)
			{
				// Object can be null.
				return null;
			}


			// Try and convert from known C#-based formats.
			if (DateTime.TryParse(reader.Value.ToString(), out DateTime result))
			{
				return result;
			}

			// Unparseable text becomes the current local time rather than an error.
			return DateTime.Now;
		}
	}
}
