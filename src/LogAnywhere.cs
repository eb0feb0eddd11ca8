/*
 * Appends each Unity log message, prefixed with a timestamp, to a file in a Logs folder under the
 * current working directory. The file is named after a launch counter that Awake increments in
 * PlayerPrefs; for example, the third launch writes log_3.txt.
 */
using UnityEngine;
using System.IO;

public class LogAnywhere : MonoBehaviour
{
    string filename = "";
    private int launchCount;

    private void OnEnable()
    {
        Application.logMessageReceived += Log;
    }

    private void OnDisable()
    {
        Application.logMessageReceived -= Log;
    }

    private void Awake()
    {
        launchCount = PlayerPrefs.GetInt("launchCount", 0);
        launchCount++;
        PlayerPrefs.SetInt("launchCount", launchCount);
    }

    public void Log(string logString, string stackTrace, LogType type)
    {
        // The path is built on the first message only. Any error while writing is ignored.
        if (filename == "")
        {
            string d = Directory.GetCurrentDirectory() + "/Logs";
            Directory.CreateDirectory(d);
            filename = d + string.Format("/log_{0}.txt", launchCount);
        }
        try
        {
            string curTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            System.IO.File.AppendAllText(filename, "[" + curTime + "] " + logString + "\n");
        }
        catch
        {
        }
    }
}
