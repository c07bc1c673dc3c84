using System;
using System.Runtime.InteropServices;


namespace ZalroFen.HelpServer
{
	
	/// <summary>
	/// Static wrappers over the HTML Help API. Each parameterless overload uses HTML_HELP_FILE; the
	/// others take the help file path. Every call but the search (given its owner) passes 0 as the
	/// caller window.
	/// </summary>
	public class HelpServer
	{
		public HelpServer()
		{
		}

		const string HTML_HELP_FILE = "ZalroFen.chm";
		const int HH_DISPLAY_TOPIC = 0x0;
		const int HH_DISPLAY_INDEX = 0x2;
		const int HH_DISPLAY_TOC = 0x1;
		const int HH_DISPLAY_SEARCH = 0x3;
		const int HH_HELP_CONTEXT = 0x0F;
		const int HH_CLOSE_ALL = 0x12;

		/// <summary>
		/// The handle and dwData are 32-bit ints in this signature.
		/// </summary>
		[DllImport("hhctrl.ocx", EntryPoint = "HtmlHelp")]
		public static extern Int32 HtmlHelp(Int32 hwndCaller, string filename, int uCommand, int dwData);

        /// <summary>
        /// Sequential with Pack = 1 so the fields go to native code in declared order with no
        /// padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TagHH_FTS_QUERY
        {
            public Int32 cbStruct;                                   // sizeof this structure
            public Int32 fUniCodeStrings;               // TRUE if all strings are unicode
            [MarshalAs(UnmanagedType.LPTStr)]
            public string searchQuery;              // search query
            public Int32 proximity;                              // proximity to use
            public Int32 fStemmedSearch;                // TRUE for StemmedSearch only
            public Int32 fTitleOnly;                    // TRUE for Title search only
            public Int32 fExecute;                      // TRUE to initiate the search
            [MarshalAs(UnmanagedType.LPTStr)]
            public string window;                   // Window to display in
        };
       
        [DllImport("hhctrl.ocx", EntryPoint = "HtmlHelp")]
        public static extern int HtmlHelpQuery(int hwndCaller, string fileName, int command, ref TagHH_FTS_QUERY query);

		static void Main(string[] args)
		{

		}

		public static int DisplayTopic(int iTopic)
		{
			return DisplayTopic(iTopic, HTML_HELP_FILE);
		}

		public static int DisplayTopic(int iTopic, string helpFile)
		{
			// The number is a context id, which the help file's own map must resolve to a page.
			return HtmlHelp(0, helpFile, HH_HELP_CONTEXT, iTopic);
		}

		public static int DisplayTopic(string sPage)
		{
			return DisplayTopic(sPage, HTML_HELP_FILE);
		}

		public static int DisplayTopic(string sPage, string helpFile)
		{
			// Builds the compiled-help URL form, e.g. "ZalroFen.chm" and "intro.htm" give
			// "ZalroFen.chm::/intro.htm".
			string link_to_page = helpFile + "::/" + sPage;
			return HtmlHelp(0, link_to_page, HH_DISPLAY_TOPIC, 0);
		}

		public static int DisplaySearch()
		{
			return DisplaySearch(0);
		}
		
		public static int DisplaySearch(string helpFile)
		{
			return DisplaySearch(0, helpFile);
		}
		
		public static int DisplaySearch(int hwndOwner)
		{
			return DisplaySearch(hwndOwner, HTML_HELP_FILE);
		}

		public static int DisplaySearch(int hwndOwner, string helpFile)
		{
            TagHH_FTS_QUERY config = new TagHH_FTS_QUERY();
            // 32 is the byte size only in a 32-bit process: six 4-byte ints plus two 4-byte string
            // pointers.
            config.cbStruct = 32;
            config.fExecute = 1;
            config.fStemmedSearch = 0;
            config.fTitleOnly = 0;
            config.fUniCodeStrings = 0;
            config.proximity = 0;
            // fExecute is set with an empty query, so no search terms are supplied.
            config.searchQuery = "";
            config.window = "";
			return HtmlHelpQuery(hwndOwner, helpFile, HH_DISPLAY_SEARCH, ref config);
		}

		public static int DisplayIndex()
		{
			return DisplayIndex(HTML_HELP_FILE);
		}

		public static int DisplayIndex(string helpFile)
		{
			return HtmlHelp(0, helpFile, HH_DISPLAY_INDEX, 0);
		}

		public static int DisplayTOC()
		{
			return DisplayTOC(HTML_HELP_FILE);
		}

		public static int DisplayTOC(string helpFile)
		{
			return HtmlHelp(0, helpFile, HH_DISPLAY_TOC, 0);
		}

		public static void CloseHtmlHelp()
		{
			// Any exception from the native call is swallowed, so closing never throws.
			try
			{
				HtmlHelp(0, "", HH_CLOSE_ALL, 0);
			}
			catch
			{
			}
		}
	}	
}
