/*
 * Drives sign-in against the generated REST client: an emailed code is verified into a stored
 * email and secret, those are exchanged for a token, and the token is attached as a Bearer header
 * to API clients. All state lives in PlayerPrefs under the keys "email", "secret" and "token", so
 * each step reads what the one before wrote, and it survives restarts. The expected order is
 * SendCode, VerifyCodeAndSetLoginPasswordInPrefs, SetTokenInPrefsWithLoginPasswordFromPrefs, then
 * one of the Authorize methods, with Test checking the result.
 */
using System;
using IO.Swagger.Api;
using UnityEngine;

public class AuthorizationManager
{
    // Singleton
    private AuthorizationManager()
    {
        authApi = new AuthenticationApi(GameModeManager.ApiPath);
        desksApi = new DesksApi(GameModeManager.ApiPath);
        verifyEmailApi = new VerifyEmailApi(GameModeManager.ApiPath);
    }

    /// <summary>
    /// Created when the type is first used; with the constructor private this is the single
    /// instance, so the three clients and their default headers are shared by every caller.
    /// </summary>
    public static readonly AuthorizationManager Instance = new AuthorizationManager();
    // END Singleton

    // Decided to store secret on device since it's login (email) and secret (user-created password)
    public bool SetTokenInPrefsWithLoginPasswordFromPrefs()
    {
        var email = PlayerPrefs.GetString("email");
        var secret = PlayerPrefs.GetString("secret");
        // Short-circuits: if either stored value is missing or empty, no login request is made and
        // false is returned; otherwise the result is whether the login call succeeded.
        return !string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(secret) && SetTokenInPrefs(email, secret);
    }

    private bool SetTokenInPrefs(string email, string password)
    {
        Debug.Log("Logging in with " + email);
        try
        {
            // Only ApiException is caught here, and the token is written to prefs only after the
            // call returns, so a failed login leaves any earlier stored token in place.
            token = authApi.AuthenticationLoginPost(email, password, GameModeManager.DeviceId).Value;
        }
        catch (IO.Swagger.Client.ApiException e)
        {
            Debug.Log("An error occurred: " + e.Message);
            return false;
        }

        PlayerPrefs.SetString("token", token);
        Debug.Log("Logged in. Set token in PlayerPrefs");
        return true;
    }
    
    public void AuthorizeThisWithTokenFromPrefs()
    {
        AuthorizeWithTokenFromPrefs(authApi);
    }

    /// <summary>
    /// Does nothing when no token is stored, leaving any existing Authorization header as it was;
    /// the replace-or-add branch lets a client be authorized again after a fresh login without
    /// adding the key twice.
    /// </summary>
    public void AuthorizeWithTokenFromPrefs(IO.Swagger.Client.IApiAccessor api)
    {
        var token = PlayerPrefs.GetString("token");
        if (!string.IsNullOrEmpty(token))
        {
            if (api.Configuration.DefaultHeader.ContainsKey("Authorization"))
            {
                api.Configuration.DefaultHeader["Authorization"] = "Bearer " + token;
                Debug.Log("Replaced Authorization Bearer in " + api);
            }
            else
            {
                api.Configuration.DefaultHeader.Add("Authorization", "Bearer " + token);
                Debug.Log("Added Authorization Bearer to " + api);
            }
        }
    }

    // Tests signing in along with your typical CRUD operation
    private bool TestIdentity()
    {
        try
        {
            // This uses authApi's current default headers, so it only carries a Bearer token if
            // AuthorizeThisWithTokenFromPrefs ran after a token was stored.
            var response = authApi.AuthenticationProtectedEndpointTestGetWithHttpInfo();
            // Successful login must return 200, NOT logged in MUST return 401
            return response.StatusCode == 200;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private bool TestEmailDeskExistence()
    {
        try
        {
            AuthorizeWithTokenFromPrefs(desksApi);
            return desksApi.DesksByEmailGet(PlayerPrefs.GetString("email")) != null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public bool Test()
    {
        // Both checks are evaluated into separate variables before being combined, so both always
        // run and both results reach the log.
        var res1 = TestIdentity();
        var res2 = TestEmailDeskExistence();
        Debug.Log("Test identity: " + res1 + ", test email desk existence: " + res2);
        return res1 && res2;
    }

    public void SendCode(string email)
    {
        // The request is started without waiting for it to finish.
        verifyEmailApi.VerifyEmailSendCodePostAsync(email, GameModeManager.DeviceId);
    }

    public void VerifyCodeAndSetLoginPasswordInPrefs(string email, string code)
    {
        // If the verify call throws, the exception reaches the caller and nothing is written to
        // prefs.
        secret = verifyEmailApi.VerifyEmailVerifyCodePost(email, GameModeManager.DeviceId, code).Value;
        PlayerPrefs.SetString("email", email);
        PlayerPrefs.SetString("secret", secret);

        Debug.Log("Email " + email + " verified and saved. Set secret in PlayerPrefs");
    }

    private AuthenticationApi authApi;
    private DesksApi desksApi;
    private VerifyEmailApi verifyEmailApi;

    private string token;
    private string secret;
}
