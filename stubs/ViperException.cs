// Stand-in for the Viper platform SDK: the exception a driver fails a job with.
using System;
using AlgoFoundation;

namespace ViperExceptions
{
    public class ViperException : Exception
    {
        public ViperException(ErrorCodes code, string message)
            : base(message)
        {
            Code = code;
        }

        public ErrorCodes Code { get; }
    }
}
