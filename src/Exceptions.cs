using System;

namespace util.Exceptions
{
    /// <summary>
    /// A query that was expected to return data returned none.
    /// </summary>
    class EmptyResultException : Exception
    {
        public EmptyResultException()
        {
        }

        public EmptyResultException(string message) : base(message)
        {
        }
    }
}
