/*
 * Defines the exception hierarchy rooted at ZendaLixException, so callers can catch the base type
 * or a specific subtype. Every subtype has the same four constructors: empty, message, message
 * with inner exception, and a protected serialization constructor that forwards to its base.
 */
using System;
using System.Runtime.Serialization;

/// <summary>
/// Runtime serialization needs the Serializable attribute together with the protected
/// SerializationInfo constructor to rebuild the exception.
/// </summary>
[Serializable]
public class ZendaLixException : Exception
{
    public ZendaLixException() { }

    public ZendaLixException(string message)
        : base(message) { }

    public ZendaLixException(string message, Exception inner)
        : base(message, inner) { }

    protected ZendaLixException(SerializationInfo info, StreamingContext context)
     : base(info, context) { }
}

/// <summary>
/// Thrown when the server is used in the wrong state, and when the stream reader's Current fails.
/// </summary>
[Serializable]
public class ZendaLixInvalidOperationException : ZendaLixException
{
    public ZendaLixInvalidOperationException() { }

    public ZendaLixInvalidOperationException(string message)
        : base(message) { }

    public ZendaLixInvalidOperationException(string message, Exception inner)
        : base(message, inner) { }

    protected ZendaLixInvalidOperationException(SerializationInfo info, StreamingContext context)
     : base(info, context) { }
}

/// <summary>
/// Client throws this when the resolver returns null for a service name.
/// </summary>
[Serializable]
public class ZendaLixServiceResolutionException : ZendaLixException
{
    public ZendaLixServiceResolutionException() { }

    public ZendaLixServiceResolutionException(string message)
        : base(message) { }

    public ZendaLixServiceResolutionException(string message, Exception inner)
        : base(message, inner) { }

    protected ZendaLixServiceResolutionException(SerializationInfo info, StreamingContext context)
     : base(info, context) { }
}

/// <summary>
/// Wraps RpcException from Client calls and from the reader's MoveNext, keeping it as
/// InnerException.
/// </summary>
[Serializable]
public class ZendaLixServiceCallException : ZendaLixException
{
    public ZendaLixServiceCallException() { }

    public ZendaLixServiceCallException(string message)
        : base(message) { }

    public ZendaLixServiceCallException(string message, Exception inner)
        : base(message, inner) { }

    protected ZendaLixServiceCallException(SerializationInfo info, StreamingContext context)
     : base(info, context) { }
}

/// <summary>
/// ServerStreamWriter.WriteAsync throws this with only the failed write's message and no inner
/// exception.
/// </summary>
[Serializable]
public class ZendaLixServerSideWriteException : ZendaLixException
{
    public ZendaLixServerSideWriteException() { }

    public ZendaLixServerSideWriteException(string message)
        : base(message) { }

    public ZendaLixServerSideWriteException(string message, Exception inner)
        : base(message, inner) { }

    protected ZendaLixServerSideWriteException(SerializationInfo info, StreamingContext context)
     : base(info, context) { }
}
