/*
 * Runs a helper executable beside the current program with administrator rights to change
 * settings, register a URL protocol and set up start at boot. Each method starts it hidden with
 * the runas verb, blocks until it exits, turns its exit code into a string and catches start
 * failures instead of throwing, so callers check for "ok".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace ZalleRix.Common
{
    public static class UserAuth
    {
        /// <summary>
        /// Directory of the running executable, computed once on first use; the helper is looked up
        /// here, not in the working directory.
        /// </summary>
        public static string path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

        /// <summary>
        /// Passes key and val as two quoted arguments after the config command; nothing is awaited,
        /// so the returned task is already complete.
        /// </summary>
        public static async Task<string> setConfig(string key, string val)
        {
            try
            {
                // With UseShellExecute true and the runas verb, Windows shows the elevation
                // prompt; if the user refuses, Process.Start throws and the catch returns a
                // message.
                using (var process = Process.Start(new ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = path + "/PrintAppAuth.exe",
                    Arguments = "config \"" + key + "\" \"" + val + "\"",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Verb = "runas",
                }))
                {
                    // Starting at 0 makes a null process from Process.Start report the same
                    // failure as a helper that exited with 0.
                    var eCode = 0;
                    if (process != null)
                    {
                        process.WaitForExit(); // 关键：等待进程退出
                        eCode = process.ExitCode;
                    }
                    // Here any nonzero exit code counts as success, e.g. 1 gives "ok" and 0 gives
                    // the failure message.
                    if (eCode == 0)
                    {
                        return "启动失败，请同意以管理员身份运行";
                    }
                    return "ok";
                }
            }
            catch (Exception ex)
            {
                return "无法以管理员权限运行程序: " + ex.Message;
            }
        }
        #region 给URL协议写入权限
        /// <summary>
        /// Runs the helper with no arguments; only exit code 1 means success, and any other code or
        /// a null process yields "no".
        /// </summary>
        public static string souciQidong()
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = path + "/PrintAppAuth.exe";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = true; // 必须为true才能提升权限
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.Verb = "runas"; // 请求管理员权限  
                using (var process = Process.Start(startInfo))
                {
                    if (process != null)
                    {
                        process.WaitForExit(); // 关键：等待进程退出
                        if (process.ExitCode == 1)
                        {
                            return "ok";
                        }
                    }
                    return "no";
                }
            }
            catch (Exception ex)
            {
                return "启动失败" + ex.Message;
            }
        }
        /// <summary>
        /// Uses the seturl argument with the same exit-code rule; the exception branch appends the
        /// exception message to the same failure hint.
        /// </summary>
        public static string setUri()
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.UseShellExecute = true; // 必须为true才能提升权限
                startInfo.FileName = path + "/PrintAppAuth.exe";
                startInfo.Arguments = "seturl";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.Verb = "runas"; // 请求管理员权限  
                using (var process = Process.Start(startInfo))
                {
                    if (process != null)
                    {
                        process.WaitForExit(); // 关键：等待进程退出
                        if (process.ExitCode == 1)
                        {
                            return "ok";
                        }
                    }
                    return "设置URL协议失败，请查看是否有安全工具拦截，如有请先退出安全工具，或设置白名单";
                }
            }
            catch (Exception ex)
            {
                return "设置URL协议失败，请查看是否有安全工具拦截，如有请先退出安全工具，或设置白名单: " + ex.Message;
            }
        }

        #endregion

        #region 设置开机启动权限
        /// <summary>
        /// Sends code, quoted, after the PowerBoot command.
        /// </summary>
        public static string setQidong(string code)
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo
                {
                    FileName = path + "/PrintAppAuth.exe",
                    Arguments = "PowerBoot \"" + code + "\"",
                    CreateNoWindow = true,
                    UseShellExecute = true, // 必须为true才能提升权限
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Verb = "runas", // 请求管理员权限  
                }))
                {
                    if (process != null)
                    {
                        process.WaitForExit(); // 关键：等待进程退出
                        // As in the other launchers, exit code 1 is the only success value.
                        if (process.ExitCode == 1)
                        {
                            return "ok";
                        }
                    }
                    return "no";
                }
            }
            catch (Exception ex)
            {
                return "无法以管理员权限运行程序: " + ex.Message;
            }
        }
        #endregion
    }
}
