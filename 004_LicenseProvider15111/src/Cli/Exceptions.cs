/*
 * Exception types for module loading, all marked serializable. A class named Exception here hides
 * System.Exception inside this namespace, which is why the other types name their base as
 * System.Exception. ModuleLoadExceptionHandlerException carries a second, nested exception beside
 * the inner one. It writes that exception to serialization data and reads it back, and ToString
 * prints it in its own section.
 */
using System;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;

namespace ModuleLoading
{
    [global::System.Serializable()]
    internal class Exception : System.Exception
    {
        public Exception(string message)
            : base(message)
        {
        }

        public Exception(string a, System.Exception b)
            : base(a, b)
        {
        }

        protected Exception(SerializationInfo a, StreamingContext b)
            : base(a, b)
        {
        }
    }
}


namespace ModuleLoading
{
    [Serializable()]
    class ModuleLoadException : System.Exception
    {
        public ModuleLoadException(string message)
            : base(message)
        {
        }

        public ModuleLoadException(string a, System.Exception b)
            : base(a, b)
        {
        }

        protected ModuleLoadException(SerializationInfo a, StreamingContext b)
            : base(a, b)
        {
        }

        /// <summary>
        /// Fixed message text that callers can use for a failure raised after the primary one.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
    }
}


namespace ModuleLoading
{
    [Serializable()]
    class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string a, System.Exception b, System.Exception c)
            : base(a, b)
        {
            // b becomes the standard InnerException (the primary failure); c is kept separately as
            // the nested one.
            this.NestedException = c;
        }

        protected ModuleLoadExceptionHandlerException(SerializationInfo a, StreamingContext b)
            : base(a, b)
        {
            // The key must match the name written in GetObjectData, or deserialization cannot find
            // the value.
            this.NestedException = (System.Exception)a.GetValue("NestedException", typeof(System.Exception));
        }

        public System.Exception NestedException
        {
            get
            {
                return this.innerThrowingException;
            }
            set
            {
                this.innerThrowingException = value;
            }
        }

        public override string ToString()
        {
#pragma warning disable CA1305
            // Fills formatString's four slots with the type, message, inner and nested exceptions,
            // using empty text for each null part.
            return string.Format(formatString, this.GetType(), (this.Message != null) ? (this.Message) : (string.Empty), (this.InnerException != null) ? (this.InnerException.ToString()) : (string.Empty), (this.NestedException != null) ? (this.NestedException.ToString()) : (string.Empty));
#pragma warning restore CA1305
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The base data is written first, then the nested exception, under the key the
            // serialization constructor reads.
            info.AddValue("NestedException", NestedException, typeof(System.Exception));
        }

        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        private System.Exception innerThrowingException;
    }
}


namespace ModuleLoading
{
    /// <summary>
    /// Has only a parameterless constructor and the serialization constructor, so it carries the
    /// default message.
    /// </summary>
    [Serializable()]
    class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        public OpenMPWithMultipleAppdomainsException()
        {
        }

        protected OpenMPWithMultipleAppdomainsException(SerializationInfo a, StreamingContext b)
            : base(a, b)
        {
        }
    }
}
