namespace Infra {
/// <summary>
/// The session opened at login, handed to every server call.
/// </summary>
public static class Login {
    public static string SessionId { get; set; }
}
}
