/*
 * Registers a custom URL protocol in the Windows registry when the component starts, so links with
 * that scheme launch the given executable with the full link as its argument. Any failure is
 * logged instead of thrown.
 */
using System;
using Microsoft.Win32;
using UnityEngine;

public class CreateProtocol : MonoBehaviour
{
    // 开始时
    void Start()
    {
        // 创建自定义协议
        CreateCustomProtocol("ISVR", "C:\\Path\\To\\YourApplication.exe");
    }

    // 创建自定义协议的方法
    void CreateCustomProtocol(string protocol, string applicationPath)
    {
        try
        {
            // 定义协议处理程序的键名
            RegistryKey key = Registry.ClassesRoot.CreateSubKey(protocol);
            if (key != null)
            {
                // 设置协议的默认值
                key.SetValue("", "URL:" + protocol + " Protocol");
                // The empty-valued "URL Protocol" entry marks this key as a URL scheme handler
                // rather than a plain file class.
                key.SetValue("URL Protocol", "");

                // 定义协议的命令
                RegistryKey commandKey = key.CreateSubKey(@"shell\open\command");
                if (commandKey != null)
                {
                    // 设置命令行为
                    commandKey.SetValue("", "\"" + applicationPath + "\" \"%1\"");
                    commandKey.Close();
                }
                key.Close();

                Debug.Log(protocol + " protocol handler created successfully.");
            }
            else
            {
                Debug.LogError("Failed to create protocol handler.");
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error: " + e.Message);
        }
    }
}
