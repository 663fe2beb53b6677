using System;
using System.IO;
using Newtonsoft.Json;

namespace DorleVan;

/// <summary>
/// The sign-in token of this computer's DorleVan session, kept in session.json under the user's
/// application data folder, with the name and email it was issued to.
/// </summary>
public sealed class TokenManager
{
    public static TokenManager Instance { get; } = new TokenManager();

    private Stored _stored;

    private TokenManager()
    {
    }

    private static string FilePath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorleVan", "session.json");

    private Stored Current
    {
        get
        {
            if (_stored != null) return _stored;
            try
            {
                _stored = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Stored>(File.ReadAllText(FilePath)) : null;
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
            {
                _stored = null;
            }
            return _stored ??= new Stored();
        }
    }

    public bool HasToken => !string.IsNullOrEmpty(Current.Token);
    public string Token => Current.Token;
    public string LastFour => Current.LastFour;
    public string FullName => Current.FullName;
    public string Email => Current.Email;

    /// <summary>True after the server ended a session, until the next sign-in.</summary>
    public bool HasPreviousSession() => !HasToken && !string.IsNullOrEmpty(Current.PreviousEmail);

    public void Store(string token, string lastFour, string fullName, string email)
    {
        _stored = new Stored { Token = token, LastFour = lastFour, FullName = fullName, Email = email };
        Write();
    }

    /// <summary>Forgets the token; a session the server ended is remembered as a previous one.</summary>
    public void Clear(bool endedByServer)
    {
        _stored = new Stored { PreviousEmail = endedByServer ? Current.Email : null };
        Write();
    }

    private void Write()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(_stored, Formatting.Indented));
    }

    private sealed class Stored
    {
        public string Token { get; set; }
        public string LastFour { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string PreviousEmail { get; set; }
    }
}
