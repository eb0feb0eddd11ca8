/*
 * Runs a two-page login by email code. The email page checks the address, switches to the code
 * page, asks for a code and disables the send button for five seconds. The code page accepts
 * exactly six digits, verifies them and tries to log in, moving to the desk on success. In both
 * cases it clears both fields and returns to the email page. The back button returns to the email
 * page without clearing anything.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class LoginController : MonoBehaviour
{
    public VisualElement emailPage;
    public Button sendEmail;
    public TextField emailField;
    public VisualElement codePage;
    public Button sendCode;
    public TextField codeField;
    public Button backButton;

    private VisualElement root;

    /// <summary>
    /// Coroutine that disables the button, waits the given number of seconds in scaled time, then
    /// re-enables it.
    /// </summary>
    IEnumerator EnableButtonAfterSeconds(Button button, float seconds)
    {
        button.SetEnabled(false);
        yield return new WaitForSeconds(seconds);
        button.SetEnabled(true);
    }

    void Start()
    {
        root = GetComponent<UIDocument>().rootVisualElement;

        emailPage = root.Q<VisualElement>("login-email-page");
        emailField = root.Q<TextField>("email-field");
        sendEmail = root.Q<Button>("send-email");

        codePage = root.Q<VisualElement>("login-code-page");
        codeField = root.Q<TextField>("code-field");
        sendCode = root.Q<Button>("send-code");

        backButton = root.Q<Button>("back-to-email-page");

        emailField.RegisterCallback<KeyDownEvent>(evt =>
        {
            // Return sends only while send-email is enabled, so it keeps the same cooldown.
            if (evt.keyCode == KeyCode.Return && sendEmail.enabledInHierarchy)
            {
                HandleEmail();
            }
        });

        codeField.RegisterCallback<KeyDownEvent>(evt =>
        {
            // The code field has no cooldown; HandleCode's own check filters the input.
            if (evt.keyCode == KeyCode.Return)
            {
                HandleCode();
            }
        });

        sendEmail.clicked += () => { HandleEmail(); };
        sendCode.clicked += () => { HandleCode(); };
        backButton.clicked += () =>
        {
            emailPage.style.display = DisplayStyle.Flex;
            codePage.style.display = DisplayStyle.None;
        };
    }

    void HandleEmail()
    {
        // An invalid address is ignored, with no message and no page change.
        if (GameModeManager.IsEmail(emailField.value))
        {
            emailPage.style.display = DisplayStyle.None;
            codePage.style.display = DisplayStyle.Flex;

            AuthorizationManager.Instance.SendCode(emailField.value);
            StartCoroutine(EnableButtonAfterSeconds(sendEmail, 5f));
        }
    }

    void HandleCode()
    {
        // For example, "123456" passes, while "12345" or "12a456" is ignored.
        if (codeField.value.Length == 6 && codeField.value.All(char.IsDigit))
        {
            AuthorizationManager.Instance.VerifyCodeAndSetLoginPasswordInPrefs(emailField.value, codeField.value);
            if (GameModeManager.Instance.TryLogin())
                GameModeManager.Instance.TransitionToDeskView();

            emailPage.style.display = DisplayStyle.Flex;
            codePage.style.display = DisplayStyle.None;
            emailField.value = "";
            codeField.value = "";
        }
    }
}
