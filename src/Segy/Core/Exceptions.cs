namespace Ixritra.Segy.Core.Exceptions
{
    using System;

    /// <summary>
    /// The file is not a readable SEG-Y file, or ends inside a trace.
    /// </summary>
    public class InvalidFileException : Exception
    {
        public InvalidFileException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The user stopped the work. Its message is empty: the exports end silently on an empty
    /// message.
    /// </summary>
    public class UserRequestedCancelException : Exception
    {
        public UserRequestedCancelException()
            : base(string.Empty)
        {
        }
    }
}
