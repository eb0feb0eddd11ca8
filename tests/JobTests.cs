/*
 * Drives the program end to end through commands that Run takes as newline-separated lines (click,
 * type, key, move, down, up, scroll, wait, show, quit); a script ending in show returns the screen
 * as text, which the tests search. Besides the screen, the tests check the saved desk (Desk.Nodes,
 * Desk.Folders), the Store of notes, codes and users behind the API, PlayerPrefs and the collected
 * Logs. A position such as "2.5 2.5" is the centre of cell (2, 2). Mouse button 1 acts as the
 * right button and button 2 pans, and Launch starts the program again on the same stored state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using IO.Swagger.Model;
using UnityEngine;
using Xunit;

/// <summary>One test a job of the program, in the order of the jobs list, then the rules they rest on.</summary>
public class JobTests : DeskTest
{
    [Fact]
    public void StoredLoginShowsTheSavedDeskAndARefusedOneTheLoginPanel()
    {
        Login();
        Note(2, 2, "Alpha");
        // The drag from the note at (2, 2) to the empty cell (5, 2) makes a shortcut there, so
        // after the relaunch both the source and the copy must be drawn.
        RightDrag("2.5 2.5", "5.5 2.5");
        Run("quit");
        Launch();
        var screen = Show();
        Assert.Contains("Node \"Alpha\" (2, 2)", screen);
        Assert.Contains("Node \"Alpha\" (5, 2)", screen);
        // With no email field shown, the stored login was accepted without asking for a code.
        Assert.DoesNotContain("email-field", screen);
        // The write test's node was created and deleted again.
        Assert.Equal(2, Desk.Nodes.Count);
        Assert.False(Engine.QuitRequested);

        // When the stored secret is refused, the next launch shows the login panel instead of the
        // desk.
        PlayerPrefs.SetString("secret", "wrong");
        Launch();
        Assert.Contains("TextField email-field", Show());
    }

    [Fact]
    public void LoginWithAnEmailCode()
    {
        var screen = Run($"click email-field\ntype {Email}\nkey Return\nshow");
        Assert.Contains("TextField code-field", screen);
        Assert.DoesNotContain("email-field", screen);
        // Right after a code is sent, send-email stays disabled for a cooldown; the wait of 5 ends
        // it, and the newline in the next check rules out a trailing "(disabled)".
        Assert.Contains("Button send-email: Send code (disabled)", Run("click back-to-email-page\nshow"));
        Assert.Contains("Button send-email: Send code\n", Run("wait 5\nshow"));
        Run("click send-email");
        // Store.Codes holds the code sent to that address, so the test types the right one;
        // success saves the email and shows the desk's SettingsButton.
        Run($"click code-field\ntype {Store.Codes[Email]}\nclick send-code");
        Assert.Equal(Email, PlayerPrefs.GetString("email"));
        Assert.Contains("Button SettingsButton", Show());
    }

    [Fact]
    public void InvalidEmailShortCodeAndWrongCodeAreRefused()
    {
        Assert.DoesNotContain("code-field", Run("click email-field\ntype not an e-mail\nkey Return\nshow"));
        Run($"click email-field\ntype {Email}\nkey Return");
        // A five-digit code is turned away before any API call: the page stays and no ApiException
        // is logged.
        Assert.Contains("code-field", Run("click code-field\ntype 12345\nkey Return\nshow"));
        Assert.DoesNotContain(Logs, log => log.Contains("ApiException"));
        // Picks whichever of the two six-digit codes differs from the real one, so this attempt is
        // always wrong.
        var wrong = Store.Codes[Email] == "000000" ? "111111" : "000000";
        Assert.Contains("code-field", Run($"click code-field\ntype {wrong}\nkey Return\nshow"));
        Assert.Contains(Logs, log => log.StartsWith("Exception: ApiException"));
        Assert.Equal("", PlayerPrefs.GetString("email"));
        Assert.False(Store.Users.ContainsKey(Email));
    }

    [Fact]
    public void LookAroundPansZoomsOpensFoldersAndMovesTheCursor()
    {
        Login();
        Note(4, 4, "In");
        // Cells 2 to 7 give a 6x6 folder around the note at (4, 4); while the folder is closed it
        // hides the note, and the cursor frame covers the whole folder.
        RightDrag("2.5 2.5", "7.5 7.5");
        var screen = Run("key Return\nshow");
        Assert.Contains("Folder \"\" (2, 2) 6x6 closed", screen);
        Assert.DoesNotContain("\"In\"", screen);
        Assert.Contains("cursor (2, 2) 6x6", screen);
        Assert.Contains("dots on", screen);

        // From the start view, camera (0, 0) at size 10 (see ClosingANote), zooming to size 5 at
        // (5, 5) keeps that point under the pointer: 5 - 5 x 5/10 = 2.5 on each axis.
        screen = Run("move 5 5\nscroll 5\nshow");
        Assert.Contains("camera (2.5, 2.5) size 5", screen);
        Assert.Contains("Folder \"\" (2, 2) 6x6 open", screen);
        Assert.Contains("Node \"In\" (4, 4)", screen);
        Assert.Contains("cursor (5, 5) 1x1", screen);

        // A pan of +2 cells in x moves the camera the other way, from 2.5 to 0.5.
        Assert.Contains("camera (0.5, 2.5) size 5", Run("move 3 3\ndown 2\nmove 5 3\nup 2\nshow"));

        // Zooming far out stops at size 50, closes the folder's view and turns the dots off;
        // zooming far in stops at size 2.
        screen = Run("scroll -100\nshow");
        Assert.Contains("size 50", screen);
        Assert.Contains("6x6 closed", screen);
        Assert.Contains("dots off", screen);
        Assert.Contains("size 2\n", Run("scroll 100\nshow"));
    }

    [Fact]
    public void RightClickOnAnEmptyCellCreatesANoteAndOpensIt()
    {
        Login();
        var screen = Run("move 3.5 4.5\ndown 1\nup 1\nshow");
        // Cell (3, 4) was empty, so the right click made a node there, with no cards, and gave the
        // keyboard to its empty title.
        Assert.Contains("TextField title:  (keyboard)", screen);
        var node = Assert.Single(Desk.Nodes);
        Assert.Equal((3, 4), (node.X, node.Y));
        Assert.Empty(Store.Notes[node.NoteId].Cards);
    }

    [Fact]
    public void RightDragCreatesAFolderAroundItemsAndInsideAnother()
    {
        Login();
        Note(4, 4, "Inside");
        RightDrag("0.5 0.5", "11.5 11.5");
        // The new folder spans cells 0 to 11, starts closed and takes the keyboard for its title.
        Assert.Contains("Folder \"\" (0, 0) 12x12 closed #f0f0f1 (keyboard)", Show());
        Run("type Outer\nkey Return");
        var outer = Assert.Single(Desk.Folders);
        Assert.Equal(("Outer", 12, 12), (outer.Title, outer.SizeX, outer.SizeY));

        RightDrag("3.5 3.5", "5.5 5.5");
        var inner = Desk.Folders.Single(f => f.Id != outer.Id);
        Assert.Equal((3, 3, 3, 3), (inner.X, inner.Y, inner.SizeX, inner.SizeY));
        // Cells 3 to 5 give a 3x3 folder inside Outer; the note at (4, 4) moves into it, and the
        // new folder becomes Outer's only child.
        Assert.Equal(outer.Id, inner.Parent);
        Assert.Equal(new[] { inner.Id }, Desk.Folders.Single(f => f.Id == outer.Id).Children);
        Assert.Equal(new[] { NodeAt(4, 4).Id }, inner.Children);
        Assert.Equal(inner.Id, NodeAt(4, 4).Parent);

        // Too small, or crossing the outer folder's edge: no folder, and no note either.
        RightDrag("20.5 2.5", "21.5 3.5");
        RightDrag("9.5 9.5", "14.5 14.5");
        Assert.Equal(2, Desk.Folders.Count);
        Assert.Single(Desk.Nodes);
    }

    [Fact]
    public void RightClickOnAClosedFolderRenamesIt()
    {
        Login();
        RightDrag("2.5 2.5", "6.5 6.5");
        Run("key Return");
        var screen = Run("move 4.5 4.5\ndown 1\nup 1\ntype Renamed\nkey Return\nshow");
        Assert.Contains("Folder \"Renamed\" (2, 2) 5x5 closed", screen);
        Assert.Equal("Renamed", Assert.Single(Desk.Folders).Title);
    }

    [Fact]
    public void RightDragOnAFolderEdgeResizesItWithinItsChildrenAndLimits()
    {
        Login();
        Note(3, 3, "Child");
        RightDrag("2.5 2.5", "6.5 6.5");
        Run("key Return");
        // The right edge is at cell 6 of a folder on cells 2 to 6; dragging it to cell 9 gives
        // cells 2 to 9, size 8, and x stays 2.
        RightDrag("6.5 4.5", "9.5 4.5");
        Assert.Contains("Folder \"\" (2, 2) 8x5", Show());
        Assert.Equal((2, 8), (Desk.Folders[0].X, Desk.Folders[0].SizeX));

        // The left edge cannot pass the child's margin; the folder keeps its shape.
        RightDrag("2.5 4.5", "5.5 4.5");
        Assert.Contains("Folder \"\" (2, 2) 8x5", Show());
        // Past the size limit the shape is invalid and goes back.
        RightDrag("9.5 4.5", "60.5 4.5");
        Assert.Contains("Folder \"\" (2, 2) 8x5", Show());
        // The stored size stays 8 as well, not only the drawn one.
        Assert.Equal(8, Desk.Folders[0].SizeX);
    }

    [Fact]
    public void ClickSelectsAndDeleteRemovesInOrder()
    {
        Login();
        Note(2, 2, "Source");
        RightDrag("2.5 2.5", "4.5 2.5");
        RightDrag("2.5 2.5", "2.5 4.5");
        Note(6, 8, "Kept");
        RightDrag("5.5 7.5", "7.5 9.5");
        Run("key Return");

        Click("4.5 2.5");
        // (4, 2) holds the shortcut made by the first right drag, drawn #ecf6fb; a second click
        // deselects it, and a click on an empty cell clears the selection.
        Assert.Contains("Node \"Source\" (4, 2) #ecf6fb selected", Show());
        Click("4.5 2.5");
        Assert.DoesNotContain("selected", Show());
        Click("4.5 2.5");
        Click("10.5 10.5");
        Assert.DoesNotContain("selected", Show());

        // A shortcut alone: only it and its link go.
        Click("4.5 2.5");
        Run("key Delete");
        Assert.Equal(new[] { "Source", "Source", "Kept" }, Desk.Nodes.Select(n => n.Title));

        // Folder, source and its remaining shortcut together: the shortcut goes before its source, and the
        // folder's child moves up to the desk.
        Click("2.5 2.5");
        Click("2.5 4.5");
        // (6, 8) lies in the closed 3x3 folder around Kept, so this click selects the folder and
        // not the note.
        Click("6.5 8.5");
        var screen = Run("key Delete\nshow");
        var kept = Assert.Single(Desk.Nodes);
        Assert.Equal(("Kept", null), (kept.Title, kept.Parent));
        Assert.Empty(Desk.Folders);
        Assert.Contains("Node \"Kept\" (6, 8)", screen);
        Assert.DoesNotContain("Source", screen);
        Assert.DoesNotContain(Logs, log => log.StartsWith("Exception"));
    }

    [Fact]
    public void DragMovesItemsIntoFoldersAndAnInvalidDropGoesBack()
    {
        Login();
        Note(2, 2, "A");
        Note(4, 2, "B");
        Note(9, 2, "C");
        RightDrag("8.5 1.5", "11.5 4.5");
        Run("key Return");

        Drag("2.5 2.5", "6.5 6.5");
        Assert.Equal((6, 6), (NodeAt(6, 6).X, NodeAt(6, 6).Y));
        // Cell (4, 2) holds B, so the drop is refused and A goes back to (6, 6), still selected.
        Drag("6.5 6.5", "4.5 2.5");
        Assert.Contains("Node \"A\" (6, 6) #f0f0f1 selected", Show());
        Assert.Equal("A", NodeAt(6, 6).Title);

        // The folder carries its child.
        Drag("10.5 3.5", "16.5 3.5");
        var folder = Assert.Single(Desk.Folders);
        // Moved 6 cells right, the folder goes from (8, 1) to (14, 1) and C from (9, 2) to (15,
        // 2).
        Assert.Equal((14, 1), (folder.X, folder.Y));
        Assert.Equal(folder.Id, NodeAt(15, 2).Parent);

        // Across the folder's edge the drop goes back; inside it, the folder becomes the parent.
        Drag("6.5 6.5", "14.5 3.5");
        // (14, 3) is on the folder's border column, x 14, so the drop is refused; (16, 3) lies
        // inside the folder.
        Assert.Equal("A", NodeAt(6, 6).Title);
        Drag("6.5 6.5", "16.5 3.5");
        Assert.Equal(folder.Id, NodeAt(16, 3).Parent);
        // The folder is closed, so its new child A is not drawn.
        Assert.DoesNotContain("\"A\"", Show());
    }

    [Fact]
    public void RightDragFromANoteMakesAShortcutThatFollowsItsSource()
    {
        Login();
        Note(2, 2, "Source");
        RightDrag("2.5 2.5", "5.5 2.5");
        var source = NodeAt(2, 2);
        var shortcut = NodeAt(5, 2);
        // The shortcut points to its source's node and shares the source's note and title.
        Assert.Equal((source.Id, "Source", source.NoteId), (shortcut.LinkedFrom, shortcut.Title, shortcut.NoteId));

        // The link is drawn only while the pointer rests on one of its two ends.
        Assert.Contains("Link \"Source\" (2, 2) -> \"Source\" (5, 2)", Run("move 5.5 2.5\nshow"));
        Assert.DoesNotContain("Link", Run("move 10.5 10.5\nshow"));
        Assert.Contains("Link", Run("move 2.5 2.5\nshow"));

        DoubleClick("2.5 2.5");
        // Renaming the source also renames the shortcut, both on screen and in the saved desk.
        var screen = Run("click title\ntype Renamed\nclick close\nshow");
        Assert.Contains("Node \"Renamed\" (2, 2)", screen);
        Assert.Contains("Node \"Renamed\" (5, 2)", screen);
        Assert.Equal(("Renamed", "Renamed"), (NodeAt(2, 2).Title, NodeAt(5, 2).Title));
    }

    [Fact]
    public void ARefusedShortcutLeavesNoLinkForTheNextUnload()
    {
        Login();
        Note(2, 2, "A");
        Note(4, 2, "B");
        // Cell (4, 2) already holds B, so no shortcut is made and the count stays 2; the logout
        // that follows must unload the desk with no exception logged.
        RightDrag("2.5 2.5", "4.5 2.5");
        Assert.Equal(2, Desk.Nodes.Count);
        Assert.Contains("TextField email-field", Run("click SettingsButton\nclick logout\nshow"));
        Assert.DoesNotContain(Logs, log => log.StartsWith("Exception"));
    }

    [Fact]
    public void DoubleClickOpensANoteOrFitsTheCameraToAClosedFolder()
    {
        Login();
        Note(2, 2, "Open me");
        RightDrag("10.5 10.5", "13.5 13.5");
        Run("key Return");
        DoubleClick("11.5 11.5");
        var screen = Show();
        // The folder on cells 10 to 13 is fitted, with the camera at its centre (12, 12) and size
        // 2, and is shown open.
        Assert.Contains("camera (12, 12) size 2", screen);
        Assert.Contains("4x4 open", screen);
        Run("scroll -10");
        DoubleClick("2.5 2.5");
        Assert.Contains("TextField title: Open me", Show());
    }

    [Fact]
    public void EditANoteShowsItsPathAndDateAndSavesCardsAndTitle()
    {
        Login();
        Note(4, 4, "Card note");
        RightDrag("2.5 2.5", "6.5 6.5");
        Run("type Math\nkey Return");
        // The first double click fits and opens the closed Math folder, as in the test above; the
        // second opens the note inside it.
        DoubleClick("4.5 4.5");
        DoubleClick("4.5 4.5");
        var screen = Show();
        Assert.Contains("Label path:  / Math", screen);
        // The date is today's UTC date in US English long form, since the note was just made.
        Assert.Contains("Label date: " + DateTime.UtcNow.ToString("MMMM d, yyyy", new CultureInfo("en-US")), screen);
        Assert.Contains("TextField title: Card note", screen);

        // Filling a row adds a blank row after it, so two filled rows give three question fields.
        screen = Run("click edit-question\ntype Q1\nclick edit-question#2\ntype Q2\nclick edit-answer#2\ntype A2\nshow");
        Assert.Equal(3, screen.Split("TextField edit-question").Length - 1);
        screen = Run("click edit-delete#1\nclick edit-delete#2\nshow");
        Assert.Contains("TextField edit-question: Q2", screen);
        Assert.DoesNotContain("Q1", screen);
        Assert.Equal(2, screen.Split("TextField edit-question").Length - 1);

        Run("click title\ntype Renamed\nclick close");
        var node = NodeAt(4, 4);
        Assert.Equal("Renamed", node.Title);
        // The blank last row is saved as an empty card.
        Assert.Equal(new[] { ("Q2", "A2"), ("", "") }, Store.Notes[node.NoteId].Cards.Select(c => (c.Question, c.Answer)));
    }

    [Fact]
    public void ReviewShowsCardsOneByOneAndSavesRatedReviews()
    {
        Login();
        Note(2, 2, "Quiz", "Q1", "Q2", "Q3");
        DoubleClick("2.5 2.5");
        var screen = Show();
        Assert.Contains("Label review-question: Q1", screen);
        Assert.DoesNotContain("review-answer", screen);
        // The answer appears only while the pointer is over answer-container.
        Assert.Contains("Label review-answer", Run("hover answer-container\nshow"));

        // After previous goes back to Q1, the dislike only steps forward again: Q1 keeps its Good,
        // no box falls, and the saved ratings end up Good, Bad, Good.
        Run("click like\nclick previous\nclick dislike");
        Assert.Contains("Label review-question: Q2", Show());
        Run("click dislike");
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<Rigidbody2D>().Count(box => box.simulated));
        screen = Run("click like\nshow");
        Assert.DoesNotContain("review-question", screen);
        Assert.Contains("Button like", screen);

        // The last box dropped bursts the pile when the engine reports its collision with another box.
        var grenade = Assert.Single(UnityEngine.Object.FindObjectsOfType<ReviewGrenade>());
        var other = UnityEngine.Object.FindObjectsOfType<BoxCollider2D>().First(box => box.gameObject != grenade.gameObject);
        // The test calls the private collision handler itself, through reflection, with a
        // Collision2D that names another box's collider.
        typeof(ReviewGrenade).GetMethod("OnCollisionEnter2D", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(grenade, new object[] { new Collision2D { collider = other } });
        Run("wait 0.1");
        // 0.1 seconds later the pile's edge collider is off and the grenade box is gone.
        Assert.False(UnityEngine.Object.FindObjectsOfType<EdgeCollider2D>().Single().enabled);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<ReviewGrenade>());

        Run("click close");
        var note = Store.Notes[NodeAt(2, 2).NoteId];
        Assert.Equal(new[] { AnswerRating.Good, AnswerRating.Bad, AnswerRating.Good }, note.Reviews.Select(r => r.Rating));
        Assert.Equal(note.Cards.Take(3).Select(c => c.Id), note.Reviews.Select(r => r.CardId));
    }

    [Fact]
    public void PreviousOnTheFirstCardDoesNotSkipTheNextRating()
    {
        Login();
        Note(2, 2, "Quiz", "Q1", "Q2");
        DoubleClick("2.5 2.5");
        Run("click previous\nclick like");
        Run("click close");
        // A previous on the first card must not swallow the next rating: the like still records
        // one review.
        Assert.Single(Store.Notes[NodeAt(2, 2).NoteId].Reviews);
    }

    [Fact]
    public void ClosingANoteReturnsToTheDeskWhereTheCameraWas()
    {
        Login();
        Note(2, 2, "N");
        Run("move 0 0\ndown 2\nmove 4 0\nup 2");
        DoubleClick("-1.5 2.5");
        // The note is opened while the camera is panned to (-4, 0) at size 10, and close must
        // bring back exactly that view.
        Assert.Contains("camera (-4, 0) size 10", Run("click close\nshow"));
    }

    [Fact]
    public void SearchMovesTheCameraAndVisitsOtherDesks()
    {
        var other = OtherUser();
        Login();
        Note(20, 5, "Pythagoras");
        Search("pythag");
        // The lower-case "pythag" still finds "Pythagoras", and the camera centres on its cell
        // (20, 5) at size 2.
        Assert.Contains("camera (20.5, 5.5) size 2", Show());
        Search("i'm lost");
        Assert.Contains("camera (10.5, 3) size 7.09", Show());
        Search("no such thing");
        Assert.Contains(Logs, log => log.StartsWith("Exception: ApiException"));
        Search(Email);
        // Searching for one's own email switches no desk.
        Assert.DoesNotContain(Logs, log => log.StartsWith("Log: Switching"));

        Search(other);
        var screen = Show();
        Assert.Contains("Node \"Theirs\" (3, 3)", screen);
        Assert.Contains("Button BackToUserDeskButton", screen);
        // On another user's desk a right click on an empty cell makes nothing, and an edit to
        // their note is not saved.
        Run("move 8.5 8.5\ndown 1\nup 1");
        Assert.Single(DeskOf(other).Nodes);
        DoubleClick("3.5 3.5");
        Assert.Contains("TextField edit-question: Q", Show());
        Run("click edit-question\ntype changed\nclick close");
        Assert.Equal("Q", Store.Notes[DeskOf(other).Nodes[0].NoteId].Cards[0].Question);

        screen = Run("click BackToUserDeskButton\nshow");
        Assert.Contains("Pythagoras", screen);
        Assert.DoesNotContain("BackToUserDeskButton", screen);
        Search("I'M FEELING LUCKY");
        // The command is logged in lower case, whatever case was typed, and this one switches away
        // from the user's own desk.
        Assert.Contains(Logs, log => log.StartsWith("Log: Search command: i'm feeling lucky"));
        Assert.Contains(Logs, log => log.StartsWith("Log: Switching from desk " + Desk.Id));
    }

    [Fact]
    public void SettingsShowTheLoginAndLogOutOrExit()
    {
        Login();
        var screen = Run("click SettingsButton\nshow");
        Assert.Contains("Label LoggedInAs: " + Email, screen);
        Assert.DoesNotContain("SearchField", screen);
        Assert.Contains("SearchField", Run("click close-settings\nshow"));
        Assert.Contains("TextField email-field", Run("click SettingsButton\nclick logout\nshow"));
        Assert.Equal("", PlayerPrefs.GetString("email"));

        // Another code can be asked for once send-email's cooldown is over.
        Run("wait 5");
        Login();
        Run("move 0 0\ndown 2\nmove 3 0\nup 2\nclick SettingsButton\nclick exit");
        Assert.True(Engine.QuitRequested);
        // Exit asks the program to quit and saves the camera at x -3, from the 3-cell pan.
        Assert.Equal(-3, Desk.CameraPositionX);
    }

    [Fact]
    public void TheCameraIsSavedOnQuitAndRestoredOnTheNextLoad()
    {
        Login();
        // Zooming by 2 with the pointer at the camera's centre (0, 0) takes size 10 to 8 without
        // moving the camera; the pan by (2, -1) then puts it at (-2, 1).
        Run("move 0 0\nscroll 2\ndown 2\nmove 2 -1\nup 2\nquit");
        Assert.Equal((-2f, 1f, 8f), (Desk.CameraPositionX, Desk.CameraPositionY, Desk.CameraOrthograpgicSize));
        Launch();
        Assert.Contains("camera (-2, 1) size 8", Show());
    }

    [Fact]
    public void EachLaunchLogsToAFileOfItsOwn()
    {
        var launch = PlayerPrefs.GetInt("launchCount");
        Login();
        Run("quit");
        Launch();
        Assert.Equal(launch + 1, PlayerPrefs.GetInt("launchCount"));
        // Each launch writes its own numbered log file, and the relaunch logs in again from the
        // stored login.
        Assert.Contains("Logging in with " + Email, File.ReadAllText($"Logs/log_{launch}.txt"));
        Assert.Contains("Logging in with " + Email, File.ReadAllText($"Logs/log_{launch + 1}.txt"));
    }

    [Fact]
    public void NotesThatNeedReviewShowTheReviewColour()
    {
        Login();
        Note(2, 2, "Hard", "Q");
        Note(4, 2, "Easy", "Q");
        RightDrag("2.5 2.5", "6.5 2.5");
        DoubleClick("2.5 2.5");
        Run("click dislike\nclick close");
        DoubleClick("4.5 2.5");
        Run("click like\nclick close\nquit");
        Launch();
        var screen = Show();
        // After the relaunch the disliked note shows the review colour and the liked one plain,
        // while Hard's shortcut at (6, 2) keeps the shortcut colour.
        Assert.Contains("Node \"Hard\" (2, 2) #ffd8d2", screen);
        Assert.Contains("Node \"Easy\" (4, 2) #f0f0f1", screen);
        Assert.Contains("Node \"Hard\" (6, 2) #ecf6fb", screen);
    }

    [Fact]
    public void PublicCallsReviewNextOrthographicSizeAndLinkEquality()
    {
        Login();
        Note(2, 2, "One", "Q");
        Note(4, 2, "Two", "Q");
        Note(6, 2, "Three", "Q");
        var desks = Client(PlayerPrefs.GetString("token"));
        foreach (var x in new[] { 2, 6 })
        {
            var note = Store.Notes[NodeAt(x, 2).NoteId];
            // Through the API client, the notes at x 2 and x 6 each get one Bad rating, and the
            // note at x 4 gets none.
            desks.DesksDeskIdNotesIdPut(Desk.Id, note.Id, new NoteDTO(note.Cards, new() { new Review(note.Cards[0].Id, AnswerRating.Bad, 1) }));
        }
        // The next note to review after One is Three, and after Three it is One, so Two, which has
        // no ratings, is skipped.
        Assert.Equal(NodeAt(6, 2).Id, SaveManager.Instance.GetReviewNextNode(Player.Instance.nodesDict[NodeAt(2, 2).Id]).Id);
        Assert.Equal(NodeAt(2, 2).Id, SaveManager.Instance.GetReviewNextNode(Player.Instance.nodesDict[NodeAt(6, 2).Id]).Id);

        Assert.Equal(2.5f, ZoomController.FindOrthographicSize(10, 2, 2));
        Assert.Equal(3f, ZoomController.FindOrthographicSize(2, 6, 2));
        // The last two cases reach the same floor of 2 and cap of 50 that scrolling reaches in
        // LookAround.
        Assert.Equal(2f, ZoomController.FindOrthographicSize(1, 1, 2));
        Assert.Equal(50f, ZoomController.FindOrthographicSize(1000, 10, 2));

        // Right-dragging from One to the empty cell (8, 2) makes a shortcut, and with it the only
        // link.
        Run("move 2.5 2.5\ndown 1\nmove 8.5 2.5\nup 1");
        var link = Player.Instance.linksList.Single();
        var same = new GameObject("Link").AddComponent<Link>();
        same.From = link.From;
        same.To = link.To;
        // Links compare by From and To: the same pair is equal, and a changed To is not.
        Assert.True(link.Equals(same));
        same.To = link.From;
        Assert.False(link.Equals(same));
    }
}
