/*
 * Runs the app's screens as four State objects (login, desk, note, settings), switching between
 * them with FSM.TransitionFromTo, which is always given the shared currentState field by ref.
 * Awake hides every UI panel, attaches show and hide handlers to each state's OnStart and OnEnd,
 * and wires the search bar and settings buttons. It then enters the login state and, if the
 * credentials stored in PlayerPrefs pass TryLogin, moves on to the desk. Search sends the typed
 * text to one of four handlers: a random desk, zooming out, another user's desk found by email, or
 * a server-side search.
 */
using System;
using System.Linq;
using System.Net.Mail;
using UnityEngine;
using UnityEngine.UIElements;

public class GameModeManager : MonoBehaviour
{
    /// <summary>
    /// Single instance: when another instance already exists, this one destroys its own GameObject.
    /// </summary>
    private static GameModeManager _instance;
    public static GameModeManager Instance => _instance;

    /// <summary>
    /// When ticked in the inspector, every PlayerPref, including the stored login, is wiped before
    /// startup, so TryLogin fails and the app stays on the login page.
    /// </summary>
    [SerializeField] private bool deletePrefs;
    private Button backToUserDeskButton;

    public static string ApiPath { get; private set; } = "https://notes-service.example/";
    private static string deviceId;
    public static string DeviceId => SystemInfo.deviceUniqueIdentifier;

    [SerializeField] Node nodePrefab;
    public State deskState { get; private set; } = new State("desk state");
    public State noteState { get; private set; } = new State("note state");
    public State loginState { get; private set; } = new State("login state");
    public State settingsState { get; private set; } = new State("settings state");

    private State currentState;
    [SerializeField] private NoteView noteView;
    [SerializeField] private Player deskView;
    [SerializeField] DottedBackground dottedBackground;
    UIDocument uiDocument;
    /// <summary>
    /// Non-null only while TransitionToNoteView runs, so that noteState.OnStart knows which node to
    /// open.
    /// </summary>
    Node transitionToNoteViewNode = null;

    private void Awake()
    {
        if (deletePrefs) PlayerPrefs.DeleteAll();

        if (_instance != null && _instance != this)
            Destroy(gameObject);
        else
            _instance = this;

        uiDocument = GetComponent<UIDocument>();
        VisualElement root = uiDocument.rootVisualElement;
        VisualElement searchRoot = root.Q<VisualElement>("search");
        // Every panel starts hidden; each state's OnStart shows only its own panel.
        searchRoot.style.display = DisplayStyle.None;
        TextField searchField = searchRoot.Q<TextField>("SearchField");
        // Pressing Return in the search field does the same as the search button: it runs the
        // search, then clears the field.
        searchField.RegisterCallback<KeyDownEvent>(evt =>
        {
            if (evt.keyCode == KeyCode.Return)
            {
                Search(searchField.value);
                searchField.value = "";
            }
        });
        Button searchButton = searchRoot.Q<Button>("SearchButton");
        Button settingsButton = searchRoot.Q<Button>("SettingsButton");
        backToUserDeskButton = searchRoot.Q<Button>("BackToUserDeskButton");
        VisualElement noteRoot = root.Q<VisualElement>("note");
        noteRoot.style.display = DisplayStyle.None;
        VisualElement settingsRoot = root.Q<VisualElement>("settings");
        settingsRoot.style.display = DisplayStyle.None;
        VisualElement loginRoot = root.Q<VisualElement>("login");
        loginRoot.style.display = DisplayStyle.None;
        Label loggedInAsLabel = settingsRoot.Q<Label>("LoggedInAs");

        // The desk state owns the desk view, the dotted background and the search bar; leaving it
        // also clears any half-typed search.
        deskState.OnStart += () =>
        {
            deskView.gameObject.SetActive(true);
            dottedBackground.enabled = true;
            searchRoot.style.display = DisplayStyle.Flex;
        };
        deskState.OnEnd += () =>
        {
            deskView.gameObject.SetActive(false);
            dottedBackground.enabled = false;
            searchRoot.style.display = DisplayStyle.None;
            searchField.value = "";
        };

        noteState.OnStart += () =>
        {
            // Reads the node stored by TransitionToNoteView, before the field is reset to null.
            noteView.Load(transitionToNoteViewNode);
            noteRoot.style.display = DisplayStyle.Flex;
        };
        noteState.OnEnd += () =>
        {
            noteRoot.style.display = DisplayStyle.None;
            noteView.Unload();
        };

        settingsState.OnStart += () =>
        {
            settingsRoot.style.display = DisplayStyle.Flex;
            // Shows the email that the login flow saved in PlayerPrefs.
            loggedInAsLabel.text = PlayerPrefs.GetString("email");
        };
        settingsState.OnEnd += () =>
        {
            settingsRoot.style.display = DisplayStyle.None;
        };

        loginState.OnStart += () =>
        {
            loginRoot.style.display = DisplayStyle.Flex;
        };
        // Leaving the login state finishes the login: AfterLogin runs before userDesk is read, and
        // only then is the desk loaded into the view.
        loginState.OnEnd += () =>
        {
            loginRoot.style.display = DisplayStyle.None;
            SaveManager.Instance.AfterLogin();
            deskView.Load(SaveManager.Instance.userDesk);
        };

        // Both views start inactive; deskState.OnStart turns the desk view back on.
        deskView.gameObject.SetActive(false);
        noteView.gameObject.SetActive(false);


        // SwitchDesks shows this button only for another user's desk, so it hides itself after
        // returning to the user's own desk.
        backToUserDeskButton.clicked += () =>
        {
            SwitchDesks(SaveManager.Instance.userDesk);
            backToUserDeskButton.style.display = DisplayStyle.None;
        };
        searchButton.clicked += () =>
        {
            Search(searchField.value);
            searchField.value = "";
        };
        settingsButton.clicked += () => FSM.TransitionFromTo(ref currentState, settingsState);
        Button logoutButton = settingsRoot.Q<Button>("logout");
        Button closeSettingsButton = settingsRoot.Q<Button>("close-settings");
        Button exitButton = settingsRoot.Q<Button>("exit");
        exitButton.clicked += () =>
        {
            var cam = Camera.main;
            // Saves the camera position and orthographic size before quitting.
            SaveManager.Instance.UpdateCamera(cam.transform.position.x, cam.transform.position.y, cam.orthographicSize);
            Debug.Log("Quit");
            Application.Quit();
        };

        closeSettingsButton.clicked += () => FSM.TransitionFromTo(ref currentState, deskState);
        // Logout unloads the desk and clears the stored credentials and email, so the next login
        // starts fresh.
        logoutButton.clicked += () =>
        {
            deskView.Unload();
            PlayerPrefs.DeleteAll();
            FSM.TransitionFromTo(ref currentState, loginState);
        };

        // The login state is always entered first, so a successful TryLogin moves out of login and
        // its OnEnd handler loads the user's desk.
        FSM.TransitionFromTo(ref currentState, loginState);
        if (TryLogin())
        {
            FSM.TransitionFromTo(ref currentState, deskState);
            // The write test runs only once the desk is reached.
            QuitOnWriteTestFail();
        }
    }

    /// <summary>
    /// Checks that the server accepts writes by creating a throwaway node at the origin and
    /// deleting it again. Any exception clears PlayerPrefs and quits, so the next launch asks for a
    /// fresh login.
    /// </summary>
    private void QuitOnWriteTestFail()
    {
        Node testNode = GameObject.Instantiate<Node>(nodePrefab, Vector3.zero, Quaternion.identity);
        try
        {
            SaveManager.Instance.Create(testNode);
            SaveManager.Instance.DeleteNode(testNode.id);
            GameObject.Destroy(testNode.gameObject);
        }
        catch (Exception e)
        {
            Debug.Log("Deleting prefs and quitting due to write test fail: " + e.Message);
            PlayerPrefs.DeleteAll();
            Application.Quit();
        }
    }

    public void TransitionToDeskView() => FSM.TransitionFromTo(ref currentState, deskState);
    /// <summary>
    /// The node is kept in a field only for the length of the transition, then reset to null.
    /// </summary>
    public void TransitionToNoteView(Node node)
    {
        transitionToNoteViewNode = node;
        FSM.TransitionFromTo(ref currentState, noteState);
        transitionToNoteViewNode = null;
    }

    /// <summary>
    /// Returns false at the first step that fails: first the stored email, login and password are
    /// turned into a token, then that token is applied and checked with Test.
    /// </summary>
    public bool TryLogin()
    {
        // Check that the email-login-password json has valid structure and password is valid JWT token
        if (!AuthorizationManager.Instance.SetTokenInPrefsWithLoginPasswordFromPrefs())
            return false;

        AuthorizationManager.Instance.AuthorizeThisWithTokenFromPrefs();
        if (AuthorizationManager.Instance.Test())
        {
            Debug.Log("Valid JWT token");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Null or empty input returns false without parsing. Otherwise the text counts as an email
    /// when the MailAddress constructor parses it without throwing a FormatException.
    /// </summary>
    public static bool IsEmail(string value)
    {
        if (string.IsNullOrEmpty(value))
            return false;
        try
        {
            new MailAddress(value);
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>
    /// A null desk is ignored. Otherwise the current desk is unloaded before the new one is loaded,
    /// and the back button appears when the target's Id differs from the user's own desk.
    /// </summary>
    private void SwitchDesks(IO.Swagger.Model.Desk desk)
    {
        if (desk != null)
        {
            Debug.Log("Switching from desk " + SaveManager.Instance.loadedDesk.Id + " to desk " + desk.Id);
            deskView.Unload();
            deskView.Load(desk);
            if (SaveManager.Instance.userDesk.Id != desk.Id)
            {
                backToUserDeskButton.style.display = DisplayStyle.Flex;
            }
        }
    }

    public void Search(string searchTerm)
    {
        if (string.Equals(searchTerm, "i'm feeling lucky", StringComparison.OrdinalIgnoreCase))
        {
            IO.Swagger.Model.Desk luckyDesk = SaveManager.Instance.GetRandomDesk();
            Debug.Log("Search command: i'm feeling lucky, lucky desk is " + luckyDesk.Id);
            SwitchDesks(luckyDesk);
        }
        else if (string.Equals(searchTerm, "i'm lost", StringComparison.OrdinalIgnoreCase))
        {
            Debug.Log("Search command: i'm lost");
            ZoomController.Instance.ZoomOut();
        }
        else if (IsEmail(searchTerm))
        {
            Debug.Log("Search email: " + searchTerm);
            // Searching for the logged-in user's own email does nothing. The comparison is
            // case-sensitive.
            if (searchTerm != PlayerPrefs.GetString("email"))
            {
                IO.Swagger.Model.Desk desk = SaveManager.Instance.GetByEmail(searchTerm);
                Debug.Log("Found desk " + desk.Id);
                SwitchDesks(desk);
            }
        }
        else
        {
            Debug.Log("Search term: " + searchTerm);
            var result = SaveManager.Instance.Search(searchTerm);
            Debug.Log("Found: " + result);
            // X, Y, SizeX and SizeY are nullable, and their values become the rectangle that the
            // camera animates to.
            ZoomController.Instance.AnimateSearch(result.X.Value, result.Y.Value, result.SizeX.Value, result.SizeY.Value);
        }
    }
}
