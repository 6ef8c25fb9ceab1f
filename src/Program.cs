/*
 * Starts the vision application as a single instance. A named mutex turns away a second copy, and
 * the HALCONROOT environment variable must name an existing folder. A failed dongle check falls
 * back to a login that registers a soft dongle before the main VisionForm runs. UI-thread and
 * other unhandled exceptions are logged through Tool.AddLog and shown in a message box. A
 * temporary batch file is written at startup and started from a finally block one second after the
 * rest of Main, so early returns and the already-running case reach it too.
 */
using System.Diagnostics;
using System.Text;
using MyControls.Forms;
using MyTool;
using MyVision.Forms;

#pragma warning disable CA1416

namespace MyVision
{
    internal static class Program
    {
        /// <summary>
        /// Created unowned, so the WaitOne below takes it once and the single release frees it; a
        /// second copy gets false.
        /// </summary>
        private static readonly Mutex mutex = new(false, "VisionSystemMutex");
        /// <summary>
        /// A random name in the temp folder; no file is created until the bat is written, and the
        /// bat deletes itself when it has run.
        /// </summary>
        private static string batFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bat");

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread for COM-based features
        /// such as the clipboard and common dialogs.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // Written before the mutex check, so a second instance also creates and later
                // launches its own file.
                CreateSimpleBat();

                // A zero timeout returns at once. True means this process now owns the mutex and
                // must release it on each exit path below; false means another instance holds it.
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    // CatchException sends UI-thread exceptions to ThreadException instead of
                    // ending the process. These settings must come before any window is created.
                    Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

                    // 注册第一层异常处理（UI线程异常）
                    Application.ThreadException += Application_ThreadException;

                    // 注册第二层异常处理（非UI线程异常）
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    try
                    {
                        // Checked before the dongle and the main form; a missing or non-existent
                        // folder ends startup with a message.
                        string? path = Environment.GetEnvironmentVariable("HALCONROOT");
                        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                        {
                            MessageBox.Show("环境变量缺少HALCONROOT,请确认是否安装正确!");
                            mutex.ReleaseMutex();
                            return;
                        }

                        //加密狗安全验证
                        if (!Tool.CheckDog())
                        {
                            using LoginForm login = new();
                            // The dialog blocks, and IsLogin then decides whether registration is
                            // tried or the program exits.
                            login.ShowDialog();
                            if (login.IsLogin)
                            {
                                // Registration must succeed and a second CheckDog must then pass;
                                // either failing closes the program.
                                if (Tool.RegistrationDog() && Tool.CheckDog())
                                    MessageBox.Show("注册软加密狗成功,准备启动软件!");
                                else
                                {
                                    // ReSharper disable once LocalizableElement
                                    MessageBox.Show("注册软加密狗失败,准备关闭软件!", "异常", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                                    mutex.ReleaseMutex();
                                    return;
                                }
                            }
                            else
                            {
                                mutex.ReleaseMutex();
                                return;
                            }
                        }

                        VisionForm form = new();
                        // Blocks until the main window closes. Exceptions escaping the message
                        // loop are logged and shown by the catch below, so the mutex release after
                        // it still runs.
                        Application.Run(form);
                    }
                    catch (Exception ex)
                    {
                        HandleException(ex);
                    }

                    mutex.ReleaseMutex();
                }
                else
                {
                    MessageBox.Show("视觉软件已运行...");
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the inner try, such as the mutex calls, and shows the
                // stack trace along with the message.
                MessageBox.Show($"视觉软件启动时发生错误,原因是:{ex.Message}【{ex.StackTrace}】", "异常");
            }
            finally
            {
                // 1秒后启动 bat 文件
                Thread.Sleep(1000);
                // Runs on every exit from Main. In the batch file, pause reads from nul so it
                // returns at once, and del "%~f0" then removes the batch file itself.
                Process.Start(new ProcessStartInfo
                {
                    FileName = batFile,
                    WindowStyle = ProcessWindowStyle.Hidden, // 隐藏命令行窗口
                    CreateNoWindow = false
                });
            }
        }

        public static void CreateSimpleBat()
        {
            try
            {
                // Passing false overwrites any existing file. Encoding.Default is the ANSI code
                // page on .NET Framework but UTF-8 on .NET Core and later.
                using (StreamWriter sw = new StreamWriter(batFile, false, Encoding.Default))
                {
                    sw.WriteLine("@echo off");
                    sw.WriteLine("pause <nul");
                    sw.WriteLine("del \"%~f0\"");
                }

                Console.WriteLine("BAT 文件已创建: " + batFile);
            }
            catch (Exception ex)
            {
                // 如果出现问题，可以输出信息以帮助调试
                Console.WriteLine("创建 BAT 文件失败: " + ex.Message);
            }
        }

        private static void Application_ThreadException(object? sender, ThreadExceptionEventArgs e) =>
            HandleException(e.Exception);

        /// <summary>
        /// ExceptionObject need not be an Exception; the as cast then yields null, and
        /// HandleException shows an empty message and trace.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object? sender, UnhandledExceptionEventArgs e) =>
            HandleException(e.ExceptionObject as Exception);

        private static void HandleException(Exception? ex)
        {
            // Null-conditional access keeps a null exception from throwing here, and the message
            // is logged before the blocking message box appears.
            string msg = $"应用程序发生异常:{ex?.Message}【{ex?.StackTrace}】";
            Tool.AddLog(msg);
            MessageBox.Show(msg, "异常");
        }
    }
}
