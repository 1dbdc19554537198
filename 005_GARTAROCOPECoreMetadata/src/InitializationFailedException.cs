using System;

namespace GARTARO.COPE.Core
{
    /// <summary>
    /// Thrown when the processing engine refuses to start in this process.
    /// </summary>
    public class InitializationFailedException : Exception
    {
        public InitializationFailedException(string argMessage) : base(argMessage)
        {
        }
    }
}
