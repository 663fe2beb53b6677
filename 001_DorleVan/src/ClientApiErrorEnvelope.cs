/*
 * Describes the JSON body the client API returns for a failed call: a reason code, a message, a
 * retry hint and ids that tie the failure to an operation.
 */
using System.Security.Cryptography;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorleVan
{
    // =============================================================
    //  ClientApiErrorEnvelope
    //
    //  Error body returned by the client API for failed calls.
    // =============================================================
    public sealed class ClientApiErrorEnvelope
    {
        public bool Success { get; set; }
        public string ReasonCode { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// Nullable, so a body that leaves the hint out reads as null rather than false.
        /// </summary>
        public bool? Retryable { get; set; }
        public string OperationId { get; set; }
        public string CorrelationId { get; set; }
    }
}
