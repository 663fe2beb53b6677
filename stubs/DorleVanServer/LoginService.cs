// Stand-in for the login service of DorleVan's MetaTrader panel (the WCF IService its login window
// calls over BasicHttpBinding): not the real service. It answers the SOAP 1.1 envelopes of the
// operations the window calls, at /Service.svc. DoLogin signs in the one account of the settings
// file and refuses any other; DoAuthOpen, the account's one-computer seat, is a licence check and
// is always refused; DoUpdate offers no update and DoPostMethod no message.
using System.Xml.Linq;

namespace DorleVan.ServerStandIn;

internal static class LoginService
{
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Contract = "http://tempuri.org/";
    private const string ActionPrefix = "http://tempuri.org/IService/";

    public static void Map(WebApplication app, StandInAccount account) => app.MapPost("/Service.svc", async (HttpRequest request) =>
    {
        var action = request.Headers["SOAPAction"].ToString().Trim('"');
        var operation = action.StartsWith(ActionPrefix, StringComparison.Ordinal) ? action[ActionPrefix.Length..] : "";
        var call = (await XDocument.LoadAsync(request.Body, LoadOptions.None, request.HttpContext.RequestAborted))
            .Root?.Element(Soap + "Body")?.Element(Contract + operation);
        string Arg(string name) => (string?)call?.Element(Contract + name) ?? "";

        // (known, result): a null result is a void operation's empty answer.
        (bool known, object? result) answer = operation switch
        {
            "DoWork" => (true, true),
            "DoLogin" => (true, string.Equals(Arg("Login").Trim(), account.Email.Trim(), StringComparison.OrdinalIgnoreCase)
                && Arg("pasword") == account.Password),
            "DoAuthOpen" => (true, false),
            "DoUpdate" or "DoUrlLink" or "DoMsgBox" => (true, ""),
            "DoPostMethod" or "DoMsgBoxLength" => (true, 0),
            "DoAuthPing" => (true, null),
            _ => (false, null),
        };
        if (call is null || !answer.known)
            return Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"),
                new XElement("faultstring", "The login service stand-in does not serve the action '" + action + "'.")), 500);

        var response = new XElement(Contract + (operation + "Response"));
        if (answer.result is not null) response.Add(new XElement(Contract + (operation + "Result"), answer.result));
        return Envelope(response, 200);
    });

    private static IResult Envelope(XElement content, int status) => Results.Text(
        new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", content))
            .ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8", statusCode: status);
}
