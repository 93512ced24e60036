using System;

namespace BelteLin.Core
{
    /// <summary>
    /// An error that carries a code beside its message.
    /// </summary>
    public class JyException : Exception
    {
        public JyException(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
