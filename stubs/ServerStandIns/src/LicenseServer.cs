// Stand-in for the licence server. (To be written.)
namespace ServerStandIns;

public static class LicenseServer
{
    public static void Map(WebApplication app) { }
}
