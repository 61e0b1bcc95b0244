// Stand-in for the program's hidden-string table, whose decoder and data are not in this source.
// Each lookup hands back its id as text and decodes nothing, so keys, paths and addresses taken
// from it are not the real ones.
namespace App.Browser
{
	internal static class StringTable
	{
		public static string Lookup(int id)
		{
			return id.ToString();
		}
	}

	internal static class StringResolver
	{
		public static string Resolve(int id)
		{
			return id.ToString();
		}
	}

	internal static class ResourceStrings
	{
		public static string Get(int id)
		{
			return id.ToString();
		}
	}
}
