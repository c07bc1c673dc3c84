/* Stands in for the HTML Help viewer (hhctrl.ocx, entry point HtmlHelp) as HelpServer.cs calls it.
   Instead of opening a help window it writes the help file, command and data it was asked for to
   standard error, and appends the same line to the file named by HHCTRL_LOG when that is set. */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>

#define HH_DISPLAY_SEARCH 0x3
#define HH_CLOSE_ALL 0x12

#pragma pack(push, 1)
typedef struct
{
  int cbStruct;
  int fUniCodeStrings;
  const char *searchQuery;
  int proximity;
  int fStemmedSearch;
  int fTitleOnly;
  int fExecute;
  const char *window;
} HH_FTS_QUERY;
#pragma pack(pop)

static int help_window;

int HtmlHelp(int hwndCaller, const char *file, int command, intptr_t data)
{
  char line[4096];
  const char *query;
  const char *log = getenv("HHCTRL_LOG");
  FILE *f;

  if (command == HH_DISPLAY_SEARCH)
  {
    query = data ? ((const HH_FTS_QUERY *)data)->searchQuery : NULL;
    snprintf(line, sizeof line, "hhctrl: command=0x%x file=%s query=\"%s\"\n", command, file ? file : "",
      query ? query : "");
  }
  else
    snprintf(line, sizeof line, "hhctrl: command=0x%x file=%s data=%d\n", command, file ? file : "", (int)data);
  fputs(line, stderr);
  if (log && (f = fopen(log, "a")))
  {
    fputs(line, f);
    fclose(f);
  }
  if (command == HH_CLOSE_ALL)
    return help_window = 0;
  if (!help_window)
    help_window = 0x10010;
  return help_window;
}
