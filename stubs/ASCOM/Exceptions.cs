// Stand-in for the ASCOM Platform's exceptions: only those that Camera.cs throws.
using System;

namespace ASCOM
{
    public class ASCOM_Exception : Exception
    {
        public ASCOM_Exception(string message)
            : base(message)
        {
        }
    }

    public class NotConnectedException : ASCOM_Exception
    {
        public NotConnectedException(string message)
            : base(message)
        {
        }
    }

    public class InvalidOperationException : ASCOM_Exception
    {
        public InvalidOperationException(string message)
            : base(message)
        {
        }
    }

    public class InvalidValueException : ASCOM_Exception
    {
        public InvalidValueException(string message)
            : base(message)
        {
        }
    }
}
