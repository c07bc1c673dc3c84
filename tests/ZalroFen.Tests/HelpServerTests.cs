/*
 * Calls the HelpServer wrapper directly and compares what the help viewer logs to HHCTRL_LOG.
 * Calls without a file go to ZalroFen.chm, and a topic is appended after '::/'. Calls that take a
 * file pass it on together with their context id.
 */
using System;
using System.IO;
using Xunit;
using Help = ZalroFen.HelpServer.HelpServer;

namespace ZalroFen.Tests
{
  public class HelpServerTests
  {
    // Runs the calls and returns the lines the help viewer stand-in logged for them.
    static string[] ViewerLog(Action calls)
    {
      // Each call gets a fresh temporary file. The finally block clears the variable and deletes
      // the file even when a call throws.
      string log = Path.GetTempFileName();
      Environment.SetEnvironmentVariable("HHCTRL_LOG", log);
      try
      {
        calls();
        return File.ReadAllLines(log);
      }
      finally
      {
        Environment.SetEnvironmentVariable("HHCTRL_LOG", null);
        File.Delete(log);
      }
    }

    [Fact]
    public void AddInHelpCallsOpenTheDefaultHelpFile()
    {
      string[] lines = ViewerLog(() =>
      {
        Help.DisplayTOC();
        // The number passed here does not appear in the logged line, which shows an empty query.
        Help.DisplaySearch(1234);
        Help.DisplayTopic(@"Exporter\Scene\Settings.htm");
      });
      Assert.Equal(new[]
      {
        "hhctrl: command=0x1 file=ZalroFen.chm data=0",
        "hhctrl: command=0x3 file=ZalroFen.chm query=\"\"",
        @"hhctrl: command=0x0 file=ZalroFen.chm::/Exporter\Scene\Settings.htm data=0"
      }, lines);
    }

    [Fact]
    public void OtherHelpCallsPassTheirFileCommandAndContextId()
    {
      string[] lines = ViewerLog(() =>
      {
        // Context id 42 is logged as the data value.
        Help.DisplayTopic(42, "other.chm");
        Help.DisplayIndex("other.chm");
        Help.DisplaySearch("other.chm");
        // Close logs an empty file name with data 0.
        Help.CloseHtmlHelp();
      });
      Assert.Equal(new[]
      {
        "hhctrl: command=0xf file=other.chm data=42",
        "hhctrl: command=0x2 file=other.chm data=0",
        "hhctrl: command=0x3 file=other.chm query=\"\"",
        "hhctrl: command=0x12 file= data=0"
      }, lines);
    }
  }
}
