/*
 * Defines exception types for a module loader: a general ModuleLoading.Exception,
 * ModuleLoadException for load failures, a subclass that carries both the primary failure and a
 * second exception thrown while handling it, and an exception for loading an OpenMP module into an
 * AppDomain that already has another C++/CLI module loaded. Each type keeps a protected
 * serialization constructor, so instances can be rebuilt from SerializationInfo. Only the
 * handler-exception type adds a field of its own, which it writes and reads under the
 * "NestedException" key.
 */
using System;
using System.Security;

namespace ModuleLoading
{
    /// <summary>
    /// This type is named Exception inside ModuleLoading, so code in this namespace that writes
    /// Exception means this type unless it qualifies System.Exception.
    /// </summary>
    [Serializable]
    class Exception : System.Exception
    {
        protected Exception(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }

        public Exception(string message, System.Exception inner)
            : base(message, inner)
        { }

        public Exception(string message)
            : base(message)
        { }
    }

    [Serializable]
    internal class ModuleLoadException : System.Exception
    {
        /// <summary>
        /// Ends with a newline, so any text appended to it starts on a new line.
        /// </summary>
        public const string Nested =
            "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        //
        // Important for serialization of the exception.
        //
        protected ModuleLoadException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public ModuleLoadException(string message, System.Exception inner)
            : base(message, inner)
        {
        }

        public ModuleLoadException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// This exception is thrown if the C++ module fails to load due to one exception
    /// being thrown, and a second exception is thrown in the catch handler, causing
    /// the catch handler to propagate two exceptions out of the module.
    /// </summary>
    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Holds the second exception, raised while the primary one (kept as InnerException) was
        /// being handled; it may be null.
        /// </summary>
        private System.Exception nestedException;
        /// <summary>
        /// {0} is the type, {1} the message, {2} the primary exception text and {3} the nested
        /// exception text, and each section is framed by start and end marker lines.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        //
        // Important for serialization of the exception.
        //
        protected ModuleLoadExceptionHandlerException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // Restores the value that GetObjectData stored, so the key must match the one used
            // there.
            NestedException = (System.Exception)info.GetValue(
                "NestedException", typeof(System.Exception));
        }

        public ModuleLoadExceptionHandlerException(
            string message,
            System.Exception exception,
            System.Exception nestedException)
            : base(message, exception)
        {
            NestedException = nestedException;
        }

        public System.Exception NestedException
        {
            get { return nestedException; }
            set { nestedException = value; }
        }

        /// <summary>
        /// A null message, inner exception or nested exception becomes an empty string, so both
        /// marker sections are always printed; with no nested exception, the text still ends with
        /// the nested start and end markers around an empty line.
        /// </summary>
        public override string ToString()
        {
            string exceptionString;
            string nestedExceptionString;

            if (InnerException != null)
            {
                exceptionString = InnerException.ToString();
            }
            else
            {
                exceptionString = string.Empty;
            }

            if (NestedException != null)
            {
                nestedExceptionString = NestedException.ToString();
            }
            else
            {
                nestedExceptionString = string.Empty;
            }

            return string.Format(formatString, GetType(), (!(Message == null)) ? Message : string.Empty, (!(exceptionString == null)) ? exceptionString : string.Empty, (!(nestedExceptionString == null)) ? nestedExceptionString : string.Empty);
        }


        [SecurityCritical]
        public override void GetObjectData(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context
            )
        {
            base.GetObjectData(info, context);
            // Stored with the declared type System.Exception, which matches the cast in the
            // deserialization constructor.
            info.AddValue(
                "NestedException", nestedException, typeof(System.Exception));
        }
    }

    /// <summary>
    ///Thrown when one tries to load the C++/CLI DLL with OpenMP in an AppDomain
    ///that already has another C++/CLI module loaded.
    ///</summary>
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : System.Exception
    {
        //
        // Important for serialization of the exception.
        //
        protected OpenMPWithMultipleAppdomainsException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// There is no constructor that takes a message, so the base default message is used.
        /// </summary>
        public OpenMPWithMultipleAppdomainsException()
            : base()
        {
        }
    }
}
