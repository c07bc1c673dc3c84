/*
 * Exception that wraps an underlying error raised while writing to a messenger client, with a
 * fixed message text.
 */
using System;

namespace ZalroFen.Shared
{
  public class MessengerClientWriteException : Exception
  {
    public MessengerClientWriteException (Exception innerException) 
      : base ("Error writing to the messenger client", innerException)
    {
    
    }
  }
}
