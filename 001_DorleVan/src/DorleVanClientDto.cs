/*
 * Defines the JSON request and reply shapes the client exchanges with the server for reserving,
 * running, finalizing and releasing usage sessions and for reading balances, and for starting,
 * heartbeating, validating and ending protected sessions. The reserve and finalize status fields
 * decode through two converters that turn any value they cannot map into the Error member. On
 * output, those converters write known members by name and unknown ones as their integer. The
 * allow-or-refuse protected-session replies share a base class and expose Allowed and ReasonCode
 * through IBusinessResult.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace DorleVan
{
    // Granular-usage wire DTOs.
    public class ReserveUsageSessionRequest
    {
        public string ProjectId { get; set; }

        public string AttemptKey { get; set; }
    }

    public class RunUsageSessionRequest
    {
        public string RunId { get; set; }

        public string ProjectId { get; set; }
    }

    // Failure-tolerant enum converters: an unknown or garbage enum value falls back to the
    // default status instead of throwing. Applied as per-property [JsonConverter] attributes so
    // other fields of the wire contract are untouched.
    public class ReserveUsageSessionResponse
    {
        [JsonConverter(typeof(TolerantReserveStatusConverter))]
        public UsageSessionReserveStatus Status { get; set; }

        public bool Allowed { get; set; }

        public long Balance { get; set; }

        public string Message { get; set; }

        public string AccountKey { get; set; }

        public string RunId { get; set; }
    }

    public class FinalizeUsageSessionResponse
    {
        public bool Success { get; set; }

        [JsonConverter(typeof(TolerantFinalizeStatusConverter))]
        public UsageSessionFinalizeStatus Status { get; set; }

        public long Balance { get; set; }

        public string Message { get; set; }

        public string AccountKey { get; set; }

        public string RunId { get; set; }
    }

    public class ReleaseUsageSessionResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }

    public class UsageSessionBalancesResponse
    {
        public long EtabsSessions { get; set; }

        public long RevitSessions { get; set; }

        public string AccountKey { get; set; }
    }

    public sealed class TolerantReserveStatusConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(UsageSessionReserveStatus);
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                case JsonToken.StartArray:
                    // Skip consumes the whole nested value and leaves the reader on its closing
                    // token, so the rest of the enclosing object still parses.
                    reader.Skip();
                    return UsageSessionReserveStatus.Error;
                case JsonToken.Integer:
                    long intValue;
                    try
                    {
                        // Convert.ToInt64 throws for an integer too large for a long, and such a
                        // value ends up as Error.
                        intValue = Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        return UsageSessionReserveStatus.Error;
                    }
                    // An in-range number is cast even when no member has that value: an undefined
                    // 7 stays (status)7, and WriteJson later writes it back as 7. A number outside
                    // the int range becomes Error.
                    return intValue >= int.MinValue && intValue <= int.MaxValue
                        ? (UsageSessionReserveStatus)intValue
                        : UsageSessionReserveStatus.Error;
                case JsonToken.String:
                    var text = reader.Value as string;
                    foreach (var name in Enum.GetNames(typeof(UsageSessionReserveStatus)))
                    {
                        // The match is ordinal and case-sensitive, so "error" or a numeric string
                        // such as "1" matches no name and falls back to Error.
                        if (string.Equals(name, text, StringComparison.Ordinal))
                        {
                            return Enum.Parse(typeof(UsageSessionReserveStatus), name);
                        }
                    }
                    return UsageSessionReserveStatus.Error;
                default:
                    // Null, boolean, float and any other token type also map to Error.
                    return UsageSessionReserveStatus.Error;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var status = (UsageSessionReserveStatus)value;
            // Known values are written as their member name, the same form ReadJson accepts back.
            if (UsageSessionReserveStatusExtensions.IsKnown(status))
            {
                writer.WriteValue(status.ToString());
                return;
            }

            // Unknown value: preserve its raw alien token, never a fabricated/wrong name.
            writer.WriteValue((int)status);
        }
    }

    public sealed class TolerantFinalizeStatusConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(UsageSessionFinalizeStatus);
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            // Same mapping as TolerantReserveStatusConverter.ReadJson, with
            // UsageSessionFinalizeStatus.Error as the fallback.
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                case JsonToken.StartArray:
                    reader.Skip();
                    return UsageSessionFinalizeStatus.Error;
                case JsonToken.Integer:
                    long intValue;
                    try
                    {
                        intValue = Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        return UsageSessionFinalizeStatus.Error;
                    }
                    return intValue >= int.MinValue && intValue <= int.MaxValue
                        ? (UsageSessionFinalizeStatus)intValue
                        : UsageSessionFinalizeStatus.Error;
                case JsonToken.String:
                    var text = reader.Value as string;
                    foreach (var name in Enum.GetNames(typeof(UsageSessionFinalizeStatus)))
                    {
                        if (string.Equals(name, text, StringComparison.Ordinal))
                        {
                            return Enum.Parse(typeof(UsageSessionFinalizeStatus), name);
                        }
                    }
                    return UsageSessionFinalizeStatus.Error;
                default:
                    return UsageSessionFinalizeStatus.Error;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var status = (UsageSessionFinalizeStatus)value;
            // Same output rule as the reserve converter: names for known values, raw integers
            // otherwise.
            if (status.IsKnown())
            {
                writer.WriteValue(status.ToString());
                return;
            }

            // Unknown value: preserve its raw alien token, never a fabricated/wrong name.
            writer.WriteValue((int)status);
        }
    }

    /// <summary>
    /// A reply that allows or refuses with a reason code. The clients read a success body through
    /// it; a body without it counts as not allowed.
    /// </summary>
    public interface IBusinessResult
    {
        bool Allowed { get; }
        ProtectedActionReasonCode ReasonCode { get; }
    }

    /// <summary>
    /// Base of the protected-session replies (start, heartbeat, validate).
    /// </summary>
    public abstract class ProtectedActionClientCapture
    {
    }

    public class StartSessionRequest
    {
        public int DeviceId { get; set; }
        public LorriVioduct Product { get; set; }

        /// <summary>
        /// A request that does not set FeatureKey sends this default key.
        /// </summary>
        public string FeatureKey { get; set; } = "core.export-modified-etabs";
        public string ClientRequestId { get; set; }
    }

    public class StartSessionResponse : ProtectedActionClientCapture, IBusinessResult
    {
        public bool Allowed { get; set; }
        /// <summary>
        /// The nullable fields read as null when the reply omits them, rather than as 0 or a
        /// default date.
        /// </summary>
        public int? SessionId { get; set; }
        public string ServerNonce { get; set; }
        public ProtectedActionReasonCode ReasonCode { get; set; }
        public string Message { get; set; } = string.Empty;
        public DateTime? ExpiresAtUtc { get; set; }
        public string FeatureKey { get; set; }
        public string LicensePlanName { get; set; }
        public LicenseSessionType? SessionType { get; set; }
        public int? RemainingQuota { get; set; }
        public int MaxActiveSessions { get; set; }
        public int CurrentActiveSessionCount { get; set; }
    }

    public class HeartbeatRequest
    {
        public string ServerNonce { get; set; } = string.Empty;
    }

    public class HeartbeatResponse : ProtectedActionClientCapture, IBusinessResult
    {
        public bool Allowed { get; set; }
        public ProtectedActionReasonCode ReasonCode { get; set; }
        public string Message { get; set; } = string.Empty;
        public DateTime? ExpiresAtUtc { get; set; }
        public ProtectedSessionStatus Status { get; set; }
    }

    public class ValidateSessionRequest
    {
        public string ServerNonce { get; set; } = string.Empty;
        public string FeatureKey { get; set; } = "core.export-modified-etabs";
    }

    public class ValidateSessionResponse : ProtectedActionClientCapture, IBusinessResult
    {
        public bool Allowed { get; set; }
        public ProtectedActionReasonCode ReasonCode { get; set; }
        public int SessionId { get; set; }
        public string Message { get; set; } = string.Empty;
        /// <summary>
        /// A reply that omits FeatureKey keeps this default, because the deserializer leaves
        /// properties absent from the JSON untouched.
        /// </summary>
        public string FeatureKey { get; set; } = "core.export-modified-etabs";
        public string LicensePlanName { get; set; }
        public LicenseSessionType? SessionType { get; set; }
        public int? RemainingQuota { get; set; }
        public ProtectedSessionStatus Status { get; set; }
    }

    public class EndSessionRequest
    {
        public string ServerNonce { get; set; } = string.Empty;
        public string Reason { get; set; }
    }

    /// <summary>
    /// Does not implement IBusinessResult: it reports Success and a session status rather than
    /// Allowed and a reason code.
    /// </summary>
    public class EndSessionResponse
    {
        public bool Success { get; set; }
        public ProtectedSessionStatus Status { get; set; }
        public DateTime? EndedAtUtc { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
