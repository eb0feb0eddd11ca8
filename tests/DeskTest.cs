using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using UnityEngine;
using Xunit;

// The scripts keep singletons: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test launches the scene that the example host builds, with a user of its own, and drives it with the
/// host's commands; it asserts on what the program shows and what the server stand-in stores.
/// </summary>
public abstract class DeskTest
{
    protected static readonly List<string> Logs = new();
    readonly StringWriter output = new();
    protected readonly string Email = Guid.NewGuid().ToString("N")[..10] + "@test.example";
    protected Host Host;

    static DeskTest()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        var folder = Path.Combine(Path.GetTempPath(), "desk-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Directory.SetCurrentDirectory(folder);
        Application.logMessageReceived += (message, stackTrace, type) => Logs.Add(type + ": " + message);
    }

    protected DeskTest()
    {
        Logs.Clear();
        PlayerPrefs.DeleteAll();
        Launch();
    }

    protected void Launch() => Host = new Host(output);

    /// <summary>Runs the commands, one a line, and returns what the host printed.</summary>
    protected string Run(string commands)
    {
        output.GetStringBuilder().Clear();
        foreach (var line in commands.Split('\n'))
            Host.Execute(line.Trim());
        return output.ToString();
    }

    protected string Show() => Run("show");

    protected void Login()
    {
        Run($"click email-field\ntype {Email}\nkey Return");
        Run($"click code-field\ntype {Store.Codes[Email]}\nkey Return");
    }

    protected static Store Store => NotesServer.Store;
    protected static DeskData DeskOf(string email) => Store.Desks.Single(d => d.Id == Store.Users[email].DeskId);
    protected DeskData Desk => DeskOf(Email);
    protected IO.Swagger.Model.Node NodeAt(int x, int y) => Desk.Nodes.Single(n => n.X == x && n.Y == y);

    /// <summary>A right-click on the empty cell makes a note; the cards are typed into the note view, then it closes.</summary>
    protected void Note(int x, int y, string title, params string[] questions) =>
        Run($"move {x}.5 {y}.5\ndown 1\nup 1\ntype {title}\n" +
            string.Concat(questions.Select((q, i) => $"click edit-question#{i + 1}\ntype {q}\n")) + "click close");

    protected void RightDrag(string from, string to) => Run($"move {from}\ndown 1\nmove {to}\nup 1");
    protected void Drag(string from, string to) => Run($"move {from}\ndown 0\nwait 0.3\nmove {to}\nup 0\nwait 0.3");
    protected void Click(string at) => Run($"move {at}\ndown 0\nup 0\nwait 0.4");
    protected void DoubleClick(string at) => Run($"move {at}\ndown 0\nup 0\ndown 0\nup 0\nwait 0.4");
    protected void Search(string text) => Run($"click SearchField\ntype {text}\nkey Return\nwait 1.2");

    /// <summary>Another user, made through the client, with one note "Theirs" at (3, 3) holding one card.</summary>
    protected static string OtherUser()
    {
        var email = Guid.NewGuid().ToString("N")[..10] + "@other.example";
        var verify = new VerifyEmailApi(GameModeManager.ApiPath);
        verify.VerifyEmailSendCodePostAsync(email, "device");
        var secret = verify.VerifyEmailVerifyCodePost(email, "device", Store.Codes[email]).Value;
        var desks = Client(new AuthenticationApi(GameModeManager.ApiPath).AuthenticationLoginPost(email, secret, "device").Value);
        var deskId = desks.DesksByEmailGet(email).Id;
        var node = desks.DesksDeskIdNodesPost(deskId, new NodeDTO(3, 3, "Theirs"));
        desks.DesksDeskIdNotesIdPut(deskId, node.NoteId, new NoteDTO(new List<Card> { new("c", "Q", "A"), new(null, "", "") }, new List<Review>()));
        return email;
    }

    protected static DesksApi Client(string token)
    {
        var desks = new DesksApi(GameModeManager.ApiPath);
        desks.Configuration.DefaultHeader["Authorization"] = "Bearer " + token;
        return desks;
    }
}
