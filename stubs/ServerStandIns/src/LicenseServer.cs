// Stand-in for the BanknoteDesk licence server (what HttpLicenseServerClient calls). It knows no key
// and issues no token: every activation, trial, validation and deactivation is refused with an error
// code and message, as the real server refuses an unknown key or token.
//   POST /license/activate {email, key, deviceFingerprint}, /license/trial {email},
//        /license/validate {token}, /license/deactivate {token}
namespace ServerStandIns;

public static class LicenseServer
{
    public record LicenseRequest(string? Email, string? Key, string? DeviceFingerprint, string? Token);

    public static void Map(WebApplication app)
    {
        var license = app.MapGroup("/license");
        license.MapPost("/activate", (LicenseRequest r) =>
            Refuse("INVALID_KEY", $"The licence key '{r.Key}' is not known for {r.Email}."));
        license.MapPost("/trial", (LicenseRequest r) =>
            Refuse("TRIAL_UNAVAILABLE", $"No trial can be granted to {r.Email}."));
        license.MapPost("/validate", (LicenseRequest r) => Refuse("INVALID_TOKEN", "This licence token is not known."));
        license.MapPost("/deactivate", (LicenseRequest r) => Refuse("INVALID_TOKEN", "This licence token is not known."));
    }

    private static IResult Refuse(string code, string message) =>
        Results.Json(new { error = code, message }, statusCode: StatusCodes.Status403Forbidden);
}
