// Stand-in for the maker's log4net.l: the one logger that the Noah components share.
// A real log4net logger from the start; the Noah program may set its own.
namespace log4net
{
	public static class l
	{
		public static ILog log = LogManager.GetLogger(typeof(l));
	}
}
