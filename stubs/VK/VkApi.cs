// Stand-in for the VK SDK's wrapper (VkApi): sign-in answered on this machine, no VK.
using System.Collections.Generic;

public static class VkApi
{
    static bool loggedIn;

    /// <summary>The VK user that Login signs in (a setting).</summary>
    public static string UserId { get; set; } = "1001";

    /// <summary>"vk-" and the user id once logged in; the backend stand-in accepts this form.</summary>
    public static string AccessToken { get; private set; }

    /// <summary>The groups the game asked VK to open.</summary>
    public static readonly List<int> OpenedGroups = new List<int>();

    public static bool IsLoggedIn()
    {
        return loggedIn;
    }

    public static void Login()
    {
        loggedIn = true;
        AccessToken = "vk-" + UserId;
    }

    public static void Logout()
    {
        loggedIn = false;
        AccessToken = null;
    }

    public static void OpenGroup(int id)
    {
        OpenedGroups.Add(id);
    }
}
