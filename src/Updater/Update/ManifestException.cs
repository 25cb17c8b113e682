/*
 * Defines the exception the updater throws when fetching or parsing its update manifest fails,
 * with the usual constructor set including the serialization one.
 */
using System;

namespace Maestro.CashRegister.App.Updater.Update
{
    [Serializable]
    public class ManifestException : Exception
    {
        public ManifestException() { }

        public ManifestException(string message)
            : base(message) { }

        public ManifestException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Rebuilds the exception when it is deserialized, so it can cross serialization boundaries
        /// as its base type does.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(
            System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        protected ManifestException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
