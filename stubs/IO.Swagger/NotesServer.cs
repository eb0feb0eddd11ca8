// Stand-in (in-process replacement) for the generated IO.Swagger client and the notes service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using IO.Swagger.Model;

namespace IO.Swagger.Client;

public class User
{
    public string Email { get; set; }
    public string Secret { get; set; }
    public string DeskId { get; set; }
}

// A stored desk: the desk with its items in creation order.
public class DeskData : Desk
{
    public List<Node> Nodes { get; set; } = new();
    public List<Folder> Folders { get; set; } = new();
}

public class Store
{
    public Dictionary<string, User> Users { get; set; } = new();
    public Dictionary<string, string> Tokens { get; set; } = new();
    public Dictionary<string, string> Codes { get; set; } = new();
    public List<DeskData> Desks { get; set; } = new();
    public Dictionary<string, Note> Notes { get; set; } = new();
}

// The service: one store for all clients, kept in notes-service.json in the working directory.
public static class NotesServer
{
    private static readonly object Gate = new();
    private static Store store;
    private static string path;

    public static Store Store => Run(false, s => s);

    internal static T Run<T>(bool write, Func<Store, T> action)
    {
        lock (Gate)
        {
            if (store == null)
            {
                path = Path.Combine(Directory.GetCurrentDirectory(), "notes-service.json");
                store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
            }
            T result = action(store);
            if (write) File.WriteAllText(path, JsonSerializer.Serialize(store));
            return result;
        }
    }

    internal static T Read<T>(IApiAccessor api, Func<Store, T> action) => Run(false, s => { Auth(s, api); return action(s); });

    internal static T Write<T>(IApiAccessor api, string deskId, Func<Store, DeskData, T> action) => Run(true, s =>
    {
        User user = Auth(s, api);
        DeskData desk = FindDesk(s, deskId);
        return user.DeskId == deskId ? action(s, desk) : throw new ApiException(403, "Not your desk");
    });

    internal static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value));

    internal static string NewId() => Guid.NewGuid().ToString("N");

    internal static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

    internal static T Need<T>(T value) => value ?? throw new ApiException(400, "Missing parameter");

    internal static User Auth(Store s, IApiAccessor api)
    {
        string header = null, email = null;
        api.Configuration?.DefaultHeader?.TryGetValue("Authorization", out header);
        if (header?.StartsWith("Bearer ") == true) s.Tokens.TryGetValue(header.Substring(7), out email);
        return email != null ? s.Users[email] : throw new ApiException(401, "Unauthorized");
    }

    internal static DeskData FindDesk(Store s, string id) => s.Desks.Find(d => d.Id == id) ?? throw new ApiException(404, "No desk");

    internal static Node FindNode(DeskData d, string id) => d.Nodes.Find(n => n.Id == id) ?? throw new ApiException(404, "No node");

    internal static Folder FindFolder(DeskData d, string id) => d.Folders.Find(f => f.Id == id) ?? throw new ApiException(404, "No folder");

    internal static Note FindNote(Store s, string id) => s.Notes.GetValueOrDefault(id ?? "") ?? throw new ApiException(404, "No note");

    // High when the latest review of one of the note's cards is Bad.
    internal static ReviewPriority Priority(Store s, Node n)
    {
        Note note = s.Notes[n.NoteId];
        bool bad = note.Cards.Any(c => note.Reviews.LastOrDefault(r => r.CardId == c.Id)?.Rating == AnswerRating.Bad);
        return bad ? ReviewPriority.High : ReviewPriority.Normal;
    }

    // A copy of the node as the service reports it.
    internal static Node Out(Store s, Node n)
    {
        Node copy = Copy(n);
        copy.ReviewPriority = Priority(s, n);
        return copy;
    }
}
