/*
 * Exception carrying an ErrorType code alongside an optional message and inner exception. Its
 * Message prefixes the base text with the code, as in "Failed with error
 * 'DrawingInProgressWhileSavingMask'. Message: ...".
 */
using System;

namespace ALLATO.Core.LocalAdjustments.Persistency
{
    public class SideCarsPersistencyException : Exception
    {
        public SideCarsPersistencyException(ErrorType argErrorType,string argMessage = null, Exception argInnerException = null) : base(argMessage, argInnerException)
        {
            Error = argErrorType;
        }

        public ErrorType Error { get; }

        public override string Message => $"Failed with error '{Error}'. Message: {base.Message}";

        public enum ErrorType
        {
            DrawingInProgressWhileSavingMask
        }
    }
}
