// Stand-in for the programmer host's SDK (ViperExceptions): the error an algo reports to the host.
using System;
using AlgoFoundation;

namespace ViperExceptions
{
   public class ViperException : Exception
   {
      public ViperException(ErrorCodes errorCode, string message) : base(message)
      {
         ErrorCode = errorCode;
      }

      public ErrorCodes ErrorCode { get; }
   }
}
