// Replacement for the Kernys.Bson library (real work, small): flat BSON documents of numbers and strings,
// written and read by Newtonsoft.Json.Bson. A number read as a string gives its invariant text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Kernys.Bson
{
	public class BSONValue
	{
		internal readonly object value;

		internal BSONValue(object _value)
		{
			value = _value;
		}

		/// <summary>
		/// Only double and string convert implicitly here; the Kernys.Bson BSONValue also converts
		/// other types, such as int, long and bool.
		/// </summary>
		public static implicit operator BSONValue(double _value) { return new BSONValue(_value); }
		public static implicit operator BSONValue(string _value) { return new BSONValue(_value); }
		public static explicit operator string(BSONValue _value) { return Convert.ToString(_value.value, CultureInfo.InvariantCulture); }
	}

	public class BSONObject : BSONValue
	{
		private readonly Dictionary<string, BSONValue> values = new Dictionary<string, BSONValue>();

		public BSONObject() : base(null)
		{
		}

		public BSONValue this[string _key] {
			get { return values[_key]; }
			set { values[_key] = value; }
		}

		public bool ContainsKey(string _key)
		{
			return values.ContainsKey(_key);
		}

		internal IEnumerable<KeyValuePair<string, BSONValue>> Entries { get { return values; } }
	}

	public static class SimpleBSON
	{
		public static BSONObject Load(byte[] _buffer)
		{
			BSONObject result = new BSONObject();
			using(BsonDataReader reader = new BsonDataReader(new MemoryStream(_buffer))) {
				reader.Read();
				// Only a flat document is read; the library's Load also reads nested documents and
				// arrays.
				while(reader.Read() && reader.TokenType == JsonToken.PropertyName) {
					string key = (string)reader.Value;
					reader.Read();
					result[key] = new BSONValue(reader.Value);
				}
			}
			return result;
		}

		public static byte[] Dump(BSONObject _object)
		{
			MemoryStream stream = new MemoryStream();
			using(BsonDataWriter writer = new BsonDataWriter(stream)) {
				writer.WriteStartObject();
				foreach(KeyValuePair<string, BSONValue> entry in _object.Entries) {
					writer.WritePropertyName(entry.Key);
					writer.WriteValue(entry.Value.value);
				}
				writer.WriteEndObject();
			}
			return stream.ToArray();
		}
	}
}
