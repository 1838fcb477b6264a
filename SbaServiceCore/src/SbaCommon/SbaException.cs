/*
 * Exception that carries only a message, thrown for example for an unmapped event type.
 */
using System;

namespace SbaCommon
{
    public class SbaException : Exception
    {
        public SbaException(string message) : base(message)
        {
        }
    }
}
