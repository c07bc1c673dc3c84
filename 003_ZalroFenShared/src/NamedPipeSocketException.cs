/*
 * Exceptions that carry a numeric pipe error code. NamedPipeListener throws the read variant when
 * the pipe reports a nonzero LastError.
 */
using System;
using System.Diagnostics;

namespace ZalroFen.Shared
{
  public class NamedPipeSocketException : Exception
  {
    public NamedPipeSocketException (uint error)
    {
      _error = error;
    }

    public uint Error
    {
      [DebuggerStepThrough]
      get { return _error; }
    }

    uint _error;
  }

  public class NamedPipeReadException : NamedPipeSocketException
  {
    public NamedPipeReadException (uint error) : base (error)
    {
    
    }
  }
}
