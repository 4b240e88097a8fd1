/*
 * Round-trips exceptions through JSON text: Serialize nests each inner exception as an object, and
 * Deserialize rebuilds the chain, choosing a factory by the stored full type name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApplicationFramework.Services.BackgroundTransfer.PersistentService
{
    /// <summary>
    /// Stores an exception as text: its type name, message, stack trace and inner exception.
    /// Reading it back recreates the known types through their factories; any other type becomes a
    /// plain Exception with the stored message.
    /// </summary>
    internal static class SerializedException
    {
        public static string Serialize(Exception exception)
        {
            // Formatting.None writes the whole chain on one unindented line.
            return ToJson(exception).ToString(Formatting.None);
        }

        public static Exception Deserialize(string value, IDictionary<string, Func<string, string, Exception, Exception>> knownExceptions)
        {
            // A null string yields null rather than a parse error; any other text must be a JSON
            // object.
            return value == null ? null : FromJson(JObject.Parse(value), knownExceptions);
        }

        private static JObject ToJson(Exception exception)
        {
            // Inner becomes JSON null when there is no inner exception, which FromJson reads back
            // as none.
            return new JObject
                   {
                       { "Type", exception.GetType().FullName },
                       { "Message", exception.Message },
                       { "StackTrace", exception.StackTrace },
                       { "Inner", exception.InnerException != null ? ToJson(exception.InnerException) : null }
                   };
        }

        private static Exception FromJson(JObject json, IDictionary<string, Func<string, string, Exception, Exception>> knownExceptions)
        {
            var inner = json["Inner"] as JObject;
            // Recursion rebuilds the innermost exception first, so each factory receives its
            // finished inner exception.
            var innerException = inner != null ? FromJson(inner, knownExceptions) : null;
            var type = json.Value<string>("Type");
            var message = json.Value<string>("Message");

            Func<string, string, Exception, Exception> factory;
            // A missing type name, or one absent from knownExceptions, gives a plain Exception and
            // drops the stored stack trace.
            return type != null && knownExceptions.TryGetValue(type, out factory)
                       ? factory(message, json.Value<string>("StackTrace"), innerException)
                       : new Exception(message, innerException);
        }
    }
}
