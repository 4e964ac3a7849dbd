/*
 * Declares a serializable ApplicationException subclass whose constructors pass an optional
 * message and inner exception to the base class.
 */
using System;

namespace FenriLor
{
    [Serializable]
    public class SharedMemoryException : System.ApplicationException
    { 
        public SharedMemoryException() { }

        public SharedMemoryException(string message) : base(message) { }
        public SharedMemoryException(string message, System.Exception inner) : base(message, inner) { }
    }
}
