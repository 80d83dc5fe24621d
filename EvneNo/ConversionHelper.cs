/*
 * Converts between text, byte and numeric forms of network addresses, hex strings, timestamps,
 * arbitrary values and XML-serialized objects. Each method is a standalone static conversion with
 * no shared state. ParseIPAddress, ParseMacAddress and TryParseHexString report bad input by
 * returning null or false, while HexStringToBytes, IPAddressToLong, BytesToHexString, ParseGuid
 * and GetValueAsType can throw. The object round-trip pair hands data to XmlDataContractSerializer
 * and turns any exception into null or, on reading, a new default instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using EvneNo.Serialization;

namespace EvneNo {
    public static class ConversionHelper {
        /// <summary>
        /// Number of bytes in a MAC address; formatting and parsing both reject any other count.
        /// </summary>
        const int MacPartsCount = 6;

        public static string IPAddressToString(byte octet1, byte octet2, byte octet3, byte octet4) {
            return string.Format("{0}.{1}.{2}.{3}", octet1, octet2, octet3, octet4);
        }

        /// <summary>
        /// Returns null unless exactly four octets are given, so a 16-byte IPv6 array also gives
        /// null.
        /// </summary>
        public static string IPAddressToString(byte[] octets) {
            return octets == null || octets.Length != 4
                ? null
                : IPAddressToString(octets[0], octets[1], octets[2], octets[3]);
        }
        
        public static long IPAddressToLong(byte[] octets) {
            if(octets == null) {
                throw new ArgumentNullException(nameof(octets));
            }
            return ((long)octets[0] << 24) | ((long)octets[1] << 16) | ((long)octets[2] << 8) | octets[3];
        }

        /// <summary>
        /// Inverse of IPAddressToLong, taking the low 32 bits most significant first; the masks
        /// drop any higher bits of the long.
        /// </summary>
        public static byte[] LongToIPAddress(long address) {
            return new[] {
                (byte)(address >> 24 & 0xFF),
                (byte)(address >> 16 & 0xFF),
                (byte)(address >> 8 & 0xFF),
                (byte)(address & 0xFF)
            };
        }

        /// <summary>
        /// Formats six bytes as uppercase two-digit hex joined by colons, e.g. 00:1A:2B:3C:4D:5E;
        /// any other length gives null.
        /// </summary>
        public static string MacAddressToString(byte[] address) {
            return address == null || address.Length != MacPartsCount
                ? null
                : address.Join(":", part => part.ToString("X2"));
        }

        /// <summary>
        /// Returns 4 bytes for IPv4 text or 16 for IPv6, and null for empty or unparsable input.
        /// </summary>
        public static byte[] ParseIPAddress(string address) {
            if(string.IsNullOrEmpty(address)) {
                return null;
            }
            IPAddress ip;
            return IPAddress.TryParse(address, out ip) ? ip.GetAddressBytes() : null;
        }

        public static byte[] ParseMacAddress(string address) {
            if(string.IsNullOrEmpty(address)) {
                return null;
            }
            // Accepts '-' or ':' separators, even mixed within one address. Each part is parsed as
            // hex, so a single-digit part like '1' is allowed, while an empty part or one above FF
            // fails.
            var parts = address.Split(new[] { '-', ':' });
            if(parts.Length != MacPartsCount) {
                return null;
            }
            var bytes = new byte[MacPartsCount];
            for(var i = 0; i < MacPartsCount; i++) {
                byte b;
                if(byte.TryParse(parts[i], NumberStyles.HexNumber, null, out b)) {
                    bytes[i] = b;
                } else {
                    return null;
                }
            }
            return bytes;
        }

        /// <summary>
        /// Only UTC values are converted; Local and Unspecified kinds come back unchanged.
        /// </summary>
        public static DateTime? ToLocalTime(DateTime? time) {
            return time == null ? null : (time.Value.Kind == DateTimeKind.Utc ? time.Value.ToLocalTime() : time);
        }

        /// <summary>
        /// Treats Unspecified as well as Local as local time when converting; values already in UTC
        /// are returned as is.
        /// </summary>
        public static DateTime? ToUniversalTime(DateTime? time) {
            return time == null ? null : (time.Value.Kind != DateTimeKind.Utc ? time.Value.ToUniversalTime() : time);
        }

        /// <summary>
        /// Unlike ToLocalTime above, this converts without checking Kind whenever toLocal is set,
        /// and DateTime.ToLocalTime treats an Unspecified value as UTC.
        /// </summary>
        public static DateTime? UpdateTime(bool toLocal, DateTime? time) {
            return toLocal && time != null ? time.Value.ToLocalTime() : time;
        }

        public static DateTime UpdateTime(bool toLocal, DateTime time) {
            return toLocal ? time.ToLocalTime() : time;
        }

        /// <summary>
        /// Trims surrounding whitespace first, and null, empty or blank input succeeds with an
        /// empty array. Each pair of characters becomes one byte, e.g. '0aFF' gives {0x0A, 0xFF}.
        /// An odd length or a non-hex pair fails with bytes set to null.
        /// </summary>
        public static bool TryParseHexString(string input, out byte[] bytes) {
            input = input?.Trim();
            if(string.IsNullOrEmpty(input)) {
                bytes = new byte[0];
                return true;
            }
            if(input.Length%2 != 0) {
                bytes = null;
                return false;
            }
            var arrayLength = input.Length / 2;
            var byteArray = new byte[arrayLength];
            for(var i = 0; i < arrayLength; i++) {
                byte b;
                if(!byte.TryParse(input.Substring(i * 2, 2), NumberStyles.HexNumber,
                    CultureInfo.CurrentCulture, out b)) {
                    bytes = null;
                    return false;
                }
                byteArray[i] = b;
            }
            bytes = byteArray;
            return true;
        }

        /// <summary>
        /// Throwing form of TryParseHexString; blank input still gives an empty array rather than
        /// an error.
        /// </summary>
        public static byte[] HexStringToBytes(string input) {
            byte[] result;
            if(TryParseHexString(input, out result)) {
                return result;
            }
            throw new ArgumentException("The input string format is invalid.");
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte with no separator, so an empty array gives an
        /// empty string and the output parses back with HexStringToBytes.
        /// </summary>
        public static string BytesToHexString(byte[] input) {
            if(input == null) {
                throw new ArgumentNullException(nameof(input));
            }
            var builder = new StringBuilder();
            foreach(var b in input) {
                builder.AppendFormat("{0:X2}", b);
            }
            return builder.ToString();
        }

        public static T GetValueAsType<T>(object value) {
            return (T)GetValueAsType(typeof(T), value);
        }

        /// <summary>
        /// A null value passes through as null, and a value already of the exact target type is
        /// returned as is. Enum targets are parsed case-insensitively from the value's text, so
        /// both a member name and its number work. Everything else goes through Convert.ChangeType,
        /// which throws when no conversion exists.
        /// </summary>
        public static object GetValueAsType(Type type, object value) {
            if(type == null) {
                throw new ArgumentNullException(nameof(type));
            }
            if(value == null) {
                return null;
            }
            if(type == value.GetType()) {
                return value;
            }
            if(type.BaseType == typeof(Enum)) {
                return Enum.Parse(type, value.ToString(), true);
            }
            return Convert.ChangeType(value, type, null);
        }

        /// <summary>
        /// Blank text gives null; any other text must be a valid Guid or the constructor throws.
        /// </summary>
        public static Guid? ParseGuid(string guid) {
            return guid.IsNullOrWhiteSpace() ? (Guid?)null : new Guid(guid);
        }
        
        /// <summary>
        /// Keeps the tick count and only relabels Kind, so the clock reading is not shifted; e.g.
        /// 10:00 Local becomes 10:00 Utc.
        /// </summary>
        public static DateTime? GetConvertedTime(DateTime? value, bool utc) {
            return value == null ? (DateTime?)null : new DateTime(value.Value.Ticks, utc ? DateTimeKind.Utc : DateTimeKind.Local);
        }

        /// <summary>
        /// Null becomes an empty string, byte arrays become Base64, and a DateTime uses a fixed
        /// year-first 24-hour pattern. Anything else uses its own ToString.
        /// </summary>
        public static string ValueToString(object value) {
            if(value == null) {
                return string.Empty;
            }
            var bytes = value as byte[];
            return bytes != null
                ? Convert.ToBase64String(bytes)
                : (value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : value.ToString());
        }

        /// <summary>
        /// Any serialization failure is swallowed and reported as null, the same result as a null
        /// input.
        /// </summary>
        public static string GetStringFromObject<T>(T data) where T : class {
            if(data == null) {
                return null;
            }
            try {
                return new XmlDataContractSerializer<T>().Write(data);
            } catch(Exception) {
                return null;
            }
        }

        /// <summary>
        /// Null or empty text gives null. Text that fails to deserialize, or deserializes to null,
        /// gives a new default instance instead.
        /// </summary>
        public static T GetObjectFromString<T>(string query) where T : class, new() {
            if(query.IsNullOrEmpty()) {
                return null;
            }
            T data;
            try {
                data = new XmlDataContractSerializer<T>().Read(query);
            } catch(Exception) {
                data = null;
            }
            return data ?? new T();
        }
    }
}
