// Stand-in (in-process replacement) for the generated IO.Swagger client and the notes service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using IO.Swagger.Client;
using IO.Swagger.Model;
using static IO.Swagger.Client.NotesServer;

namespace IO.Swagger.Api;

public class AuthenticationApi : IApiAccessor
{
    public AuthenticationApi(string basePath) => Configuration = new Configuration { BasePath = basePath };
    public Configuration Configuration { get; set; }

    public StringResponse AuthenticationLoginPost(string email, string secret, string deviceId) => Run(true, s =>
    {
        if (s.Users.GetValueOrDefault(Need(email))?.Secret != Need(secret)) throw new ApiException(401, "Wrong e-mail or secret");
        string token = NewSecret();
        s.Tokens[token] = email;
        return new StringResponse { Value = token };
    });

    public ApiResponse<object> AuthenticationProtectedEndpointTestGetWithHttpInfo() => Read(this, s => new ApiResponse<object>(200, null));
}

public class VerifyEmailApi : IApiAccessor
{
    public VerifyEmailApi(string basePath) => Configuration = new Configuration { BasePath = basePath };
    public Configuration Configuration { get; set; }

    public Task VerifyEmailSendCodePostAsync(string email, string deviceId)
    {
        if (email == null) return Task.FromException(new ApiException(400, "Missing parameter"));
        string code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
        Run(true, s => s.Codes[email] = code);
        Console.WriteLine("[mail stand-in] code for " + email + ": " + code);
        return Task.CompletedTask;
    }

    public StringResponse VerifyEmailVerifyCodePost(string email, string deviceId, string code) => Run(true, s =>
    {
        if (code == null || s.Codes.GetValueOrDefault(Need(email)) != code) throw new ApiException(400, "Wrong code");
        s.Codes.Remove(email);
        if (!s.Users.ContainsKey(email))
        {
            var desk = new DeskData { Id = NewId(), CameraPositionX = 0, CameraPositionY = 0, CameraOrthograpgicSize = 10 };
            s.Desks.Add(desk);
            s.Users[email] = new User { Email = email, Secret = NewSecret(), DeskId = desk.Id };
        }
        return new StringResponse { Value = s.Users[email].Secret };
    });
}

public class DesksApi : IApiAccessor
{
    public DesksApi(string basePath) => Configuration = new Configuration { BasePath = basePath };
    public Configuration Configuration { get; set; }

    public Desk DesksByEmailGet(string email) => Read(this, s =>
        Copy<Desk>(FindDesk(s, s.Users.GetValueOrDefault(Need(email))?.DeskId)));

    public Desk DesksDeskIdGet(string deskId) => Read(this, s => Copy<Desk>(FindDesk(s, deskId)));

    public void DesksDeskIdPut(string deskId, DeskDTO body) => Write(this, deskId, (s, d) =>
    {
        d.CameraPositionX = Need(body).CameraPositionX;
        d.CameraPositionY = body.CameraPositionY;
        return d.CameraOrthograpgicSize = body.CameraOrthograpgicSize;
    });

    public Desk DesksRandomDeskGet() => Read(this, s =>
        Copy<Desk>(s.Desks.Count > 0 ? s.Desks[Random.Shared.Next(s.Desks.Count)] : FindDesk(s, null)));

    public List<Node> DesksDeskIdNodesGet(string deskId) => Read(this, s => FindDesk(s, deskId).Nodes.Select(n => Out(s, n)).ToList());

    public List<Folder> DesksDeskIdFoldersGet(string deskId) => Read(this, s => Copy(FindDesk(s, deskId).Folders));

    public Node DesksDeskIdNodesPost(string deskId, NodeDTO body) => Write(this, deskId, (s, d) =>
    {
        var node = Fill(new Node { Id = NewId(), NoteId = NewId() }, Need(body));
        if (!string.IsNullOrEmpty(body.LinkedFrom)) node.NoteId = FindNode(d, body.LinkedFrom).NoteId;
        else s.Notes[node.NoteId] = new Note { Id = node.NoteId, Cards = new(), Reviews = new(), CreatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
        d.Nodes.Add(node);
        return Out(s, node);
    });

    // A shortcut keeps its source's title.
    public void DesksDeskIdNodesIdPut(string deskId, string id, NodeDTO body) => Write(this, deskId, (s, d) =>
    {
        Node node = Fill(FindNode(d, id), Need(body));
        d.Nodes.FindAll(n => n.LinkedFrom == id).ForEach(n => n.Title = node.Title);
        return node;
    });

    public void DesksDeskIdNodesIdDelete(string deskId, string id) => Write(this, deskId, (s, d) =>
    {
        Node node = FindNode(d, id);
        d.Nodes.Remove(node);
        return s.Desks.Any(x => x.Nodes.Any(n => n.NoteId == node.NoteId)) || s.Notes.Remove(node.NoteId);
    });

    public Folder DesksDeskIdFoldersPost(string deskId, FolderDTO body) => Write(this, deskId, (s, d) =>
    {
        Folder folder = Fill(new Folder { Id = NewId() }, Need(body));
        d.Folders.Add(folder);
        return Copy(folder);
    });

    public void DesksDeskIdFoldersIdPut(string deskId, string id, FolderDTO body) => Write(this, deskId, (s, d) => Fill(FindFolder(d, id), Need(body)));

    public void DesksDeskIdFoldersIdDelete(string deskId, string id) => Write(this, deskId, (s, d) => d.Folders.Remove(FindFolder(d, id)));

    public void DesksDeskIdNotesIdPut(string deskId, string id, NoteDTO body) => Write(this, deskId, (s, d) =>
    {
        Note note = FindNote(s, d.Nodes.Any(n => n.NoteId == id) ? id : null);
        note.Cards = Copy(Need(body).Cards) ?? new();
        note.Reviews = Copy(body.Reviews) ?? new();
        note.Cards.ForEach(c => c.Id = string.IsNullOrEmpty(c.Id) ? NewId() : c.Id);
        return note;
    });

    // The first High node after the given one, wrapping round to it.
    public Node DesksDeskIdNodesNodeIdReviewNextGet(string deskId, string nodeId) => Read(this, s =>
    {
        DeskData d = FindDesk(s, deskId);
        int start = d.Nodes.IndexOf(FindNode(d, nodeId)) + 1;
        Node next = d.Nodes.Skip(start).Concat(d.Nodes.Take(start)).FirstOrDefault(n => Priority(s, n) == ReviewPriority.High);
        return Out(s, next ?? throw new ApiException(404, "Nothing to review"));
    });

    public SearchResult DesksDeskIdSearchGet(string deskId, string term) => Read(this, s =>
    {
        DeskData d = FindDesk(s, deskId);
        bool Holds(string text) => text?.Contains(Need(term), StringComparison.OrdinalIgnoreCase) == true;
        Node n = d.Nodes.Find(n => Holds(n.Title) || s.Notes[n.NoteId].Cards.Any(c => Holds(c.Question) || Holds(c.Answer)));
        if (n != null) return new SearchResult { X = n.X, Y = n.Y, SizeX = 1, SizeY = 1 };
        Folder f = d.Folders.Find(f => Holds(f.Title)) ?? throw new ApiException(404, "Nothing found");
        return new SearchResult { X = f.X, Y = f.Y, SizeX = f.SizeX, SizeY = f.SizeY };
    });

    private static Node Fill(Node n, NodeDTO b)
    {
        (n.X, n.Y, n.Title, n.LinkedFrom, n.Parent) = (b.X, b.Y, b.Title, b.LinkedFrom, b.Parent);
        return n;
    }

    private static Folder Fill(Folder f, FolderDTO b)
    {
        (f.X, f.Y, f.SizeX, f.SizeY, f.Title, f.Parent) = (b.X, b.Y, b.SizeX, b.SizeY, b.Title, b.Parent);
        f.Children = new List<string>(b.Children ?? new());
        return f;
    }
}

public class NotesApi : IApiAccessor
{
    public NotesApi(string basePath) => Configuration = new Configuration { BasePath = basePath };
    public Configuration Configuration { get; set; }

    public Note NotesIdGet(string id) => Read(this, s => Copy(FindNote(s, id)));
}
