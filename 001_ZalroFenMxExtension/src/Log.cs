/*
 * Routes log messages: the object overload skips null and passes the value's text to the string
 * overload.
 */
namespace ZalroFen.MxExtension
{
  abstract class Log
  {
    private static string _filename;

    public static void WriteLine(object obj)
    {
      if (obj != null)
      {
        WriteLine(obj.ToString());
      }
    }

    public static void WriteLine(string text)
    {
    }
  }
}
