// Stand-in for the Wikimedia Commons API. (To be written.)
namespace ServerStandIns;

public static class WikimediaApi
{
    public static void Map(WebApplication app) { }
}
