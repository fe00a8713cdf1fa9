/*
 * Runs one pass of the background updater. It keeps a single instance running, applies an enable
 * or disable argument, and reads its settings from the registry. After waiting the start delay, it
 * loads the installed products and asks the server for news when the stored check date has come.
 * It then shows a tray notification for updates, upgrades or reminders and books the next start in
 * Task Scheduler. All state is static and must be filled in order: Main creates the logger,
 * ParseIntervals sets the intervals, and ExecProgram creates _lists, which ManageNotifications and
 * ScheduleTask then read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Auto_Updater.AutoUpdateChecker;
using Auto_Updater.Texts.OtherTexts;
using Logger;
using MainData.Classes;
using MainData.Enums;
using MainData.Helpers;
using Microsoft.Win32;

namespace Auto_Updater
{
    public class MainApplication
    {
        /// <summary>
        /// Assigned at the very start of ExecProgram, so the crash handler in Main can still reach
        /// ProductList when it calls ScheduleTask.
        /// </summary>
        private static Lists _lists;
        /// <summary>
        /// Created in Main only after the enabled check. Every other method logs through it, so
        /// none may run earlier.
        /// </summary>
        private static FTLogger _logger;

        /// <summary>
        /// Counted in months. It sets the next server check date through AddMonths and is passed to
        /// TaskHelper.ScheduleNextStart.
        /// </summary>
        private static int _checkInterval;
        /// <summary>
        /// Counted in minutes. Main sleeps this long before doing any work.
        /// </summary>
        private static int _startDelay;

        /// <summary>
        /// Filled by GetInstalledProducts and then handed by ref to UpdateProductInfo, which may
        /// change it.
        /// </summary>
        private static List<string> _reinstalledProducts;

        /// <summary>
        /// Counted in days. Used for reminder scheduling and passed to UpdateProductInfo. The
        /// default is 90 when the registry value is missing.
        /// </summary>
        public static int ReminderInterval { get; set; }

        /// <summary>
        /// The product data lives in Products.xml, two folders below the user's roaming application
        /// data folder. It is the same place as the log file.
        /// </summary>
        public static string ProductXmlPath
        {
            get
            {
                return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.
                                                                   ApplicationData), "braveBex"), "braveBex-Updater"), "Products.xml");
            }
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that runs the tray form.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            bool isFirstInstance;
            var name = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            // The mutex is named after the executable file, and isFirstInstance is false when
            // another process already owns it. In that case one other process with the same name
            // is killed, and this run goes on either way.
            using (new Mutex(true, name, out isFirstInstance))
            {
                if (!isFirstInstance)
                {
                    Process currentProcess = Process.GetCurrentProcess();
                    foreach (Process process in Process.GetProcessesByName(currentProcess.ProcessName))
                    {
                        if (process.Id != currentProcess.Id)
                        {
                            process.Kill();
                            break;
                        }
                    }
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // args[0] is the program path, so the option is args[1]. It is compared with the
                // enum names: the True value enables and continues this run, the False value
                // disables and exits, and any other text is ignored.
                string[] args = Environment.GetCommandLineArgs();
                if (args.Length > 1)
                {
                    if (TaskEnablerValues.True.ToString() == args[1])
                    {
                        EnableDisableUpdater(true);
                    }
                    else if (TaskEnablerValues.False.ToString() == args[1])
                    {
                        EnableDisableUpdater(false);
                        return;
                    }
                }
                // This check comes after the argument handling, so passing the True value both
                // enables the updater and lets this run proceed.
                if (!IsEnabled()) return;
                _logger = new FTLogger(Application.ProductName,
                                       Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(
                                           Environment.SpecialFolder.ApplicationData), "braveBex"), "braveBex-Updater"),
                                                    "Logs\\braveBex-Updater.log"));
                _logger.Log("Application started.", LogErrorTypes.Blank);
                ParseIntervals();

                // A blocking sleep before any window exists. For example, StartDelay 5 waits five
                // minutes.
                Thread.Sleep(new TimeSpan(0, _startDelay, 0));
                try
                {
                    ExecProgram();
                }
                catch (Exception exception)
                {
                    _logger.Log(exception, LogErrorTypes.Crash);
                    ScheduleTask();
                }

                _logger.Log("Application closed.", LogErrorTypes.Blank);
            }
        }

        /// <summary>
        /// The date is stored as a string in the current culture's short date pattern, the same
        /// pattern and culture ExecProgram uses to parse it. Write failures are only logged, never
        /// thrown.
        /// </summary>
        public static void ScheduleCheck(DateTime date)
        {
            try
            {
                _logger.Log(
                    "Writing new date to registry - " + date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern),
                            LogErrorTypes.Blank);
                if (
                    !RegistryHelper.WriteRegistry(Registry.CurrentUser,
                                                  Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"),
                                                  RegistryKeys.CheckDate.ToString(),
                                                  date.Date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern),
                                                  RegistryValueKind.String))
                {
                    _logger.Log("Could not write new checkDate to registry.", LogErrorTypes.Warning);
                }
            }
            catch (Exception ex)
            {
                _logger.Log(new Exception("Could not write new checkDate to registry.", ex), LogErrorTypes.Error);
            }
        }

        public static void ScheduleTask()
        {
            // The next start time is worked out from the product list and the check interval. The
            // task is edited if it exists and created otherwise. Any scheduler error is logged and
            // rethrown to the caller.
            DateTime scheduleToDate = TaskHelper.ScheduleNextStart(_lists.ProductList, _checkInterval);
            _logger.Log(string.Format("Next task start - {0}", scheduleToDate), LogErrorTypes.Blank);
            try
            {
                if (TaskHelper.TaskExists("braveBex updater"))
                    TaskHelper.EditTask("braveBex updater", scheduleToDate);
                else
                    TaskHelper.AddTask("braveBex updater", OtherTexts.TaskDescription, scheduleToDate);
            }
            catch (Exception ex)
            {
                _logger.Log("Failed to schedule next application start in Task Scheduler.", LogErrorTypes.Error);
                _logger.Log(ex, LogErrorTypes.Error);
                throw;
            }
        }

        private static void ExecProgram()
        {
            _lists = new Lists();
            _lists.ProductList = new Products();
            // Loads the installed products, seeded from the XML path, and reports the reinstalled
            // ones through the out list.
            ProductManagement.GetInstalledProducts(ref _lists.ProductList, ProductXmlPath, _logger, out _reinstalledProducts);

            // With no installed products, the method returns before writing a check date or
            // booking a new task start.
            if (_lists.ProductList.InstalledProductsCount == 0)
            {
                _logger.Log("Did not find any installed products. Quiting...", LogErrorTypes.Blank);
                return;
            }
            DateTime checkDate;
            try
            {
                // A missing value or one written in another culture's pattern fails to parse. The
                // catch then treats the check as due today and stores today.
                checkDate =
                    DateTime.ParseExact(
                                        RegistryHelper.ReadRegistry(Registry.CurrentUser,
                                                                    Path.Combine("SOFTWARE\\braveBex",
                                                                                 "braveBex-Updater"),
                                                                    RegistryKeys.CheckDate.ToString()),
                                        CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern,
                                        CultureInfo.CurrentCulture);
                _logger.Log("Parsed checkDate from registry, next check should occur on " +
                            checkDate.Date.ToString(CultureInfo.InvariantCulture), LogErrorTypes.Blank);
            }
            catch (Exception)
            {
                _logger.Log("Could not parse the checkDate from the registry.. Assuming it is today.",
                            LogErrorTypes.Warning);
                checkDate = DateTime.Now.Date;
                ScheduleCheck(DateTime.Now.Date);
            }

            // A check is due when the stored date is today or earlier. The next date is written
            // before contacting the server. For example, with CheckInterval 1, the next check is a
            // month from today, but a failed request overwrites it with tomorrow.
            if (checkDate <= DateTime.Now.Date)
            {
                ScheduleCheck(DateTime.Now.Date.AddMonths(_checkInterval));

                var checker = new Checker();
                ServerProducts results = null;
                try
                {
                    _logger.Log("Getting installed product IDs and CLSIDs", LogErrorTypes.Blank);
                    var serverProduct = new List<AutoUpdateChecker.ServerProductSend>();
                    // Copies each Id and CLSID pair from the MainData type into the checker's own
                    // type of the same name.
                    foreach (MainData.Classes.ServerProductSend idClsidPair in _lists.ProductList.GetInstalledProductsIds())
                    {
                        _logger.Log(
                                    "Added product ID: " + idClsidPair.Id + " and CLSID: " + idClsidPair.CLSID +
                                    " for sending to service.", LogErrorTypes.Blank);
                        serverProduct.Add(new AutoUpdateChecker.ServerProductSend
                                          {
                                              Id = idClsidPair.Id,
                                              CLSID = idClsidPair.CLSID
                                          });
                    }
                    _logger.Log("Sending installed products ids to the server...", LogErrorTypes.Blank);
                    results = checker.GetServerProducts(serverProduct.ToArray());
                }
                catch (Exception exception)
                {
                    _logger.Log(new Exception("Could not receive information from server.. Breaking check.", exception),
                                LogErrorTypes.Error);
                    ScheduleCheck(DateTime.Now.Date.AddDays(1));
                }

                // results stays null when the request threw, so product data is then left as
                // loaded.
                if (results != null)
                    ProductManagement.UpdateProductInfo(ref _lists.ProductList, results, ProductXmlPath, _logger, ReminderInterval, ref _reinstalledProducts);
            }
            // Notifications are allowed only when the NotifyAfter date falls strictly before
            // today.
            ManageNotifications(_lists.ProductList.NotifyAfter.Date < DateTime.Now.Date);
        }

        /// <summary>
        /// Pending upgrades override the NotifyAfter suppression. NotifyAfter is then reset to
        /// MinValue and saved, so later runs are not suppressed either.
        /// </summary>
        private static void ManageNotifications(bool showNotifications)
        {
            _lists.UpgradeList = ListCollecting.GetUpgradeList(_lists.ProductList);
            if (!showNotifications && _lists.UpgradeList.Count > 0)
            {
                showNotifications = true;
                _lists.ProductList.NotifyAfter = DateTime.MinValue.Date;
                _lists.ProductList.SaveToXml(ProductXmlPath);
            }

            if (showNotifications)
            {
                // The update list is built only when notifications are allowed. The task is booked
                // before any tray form runs, so the next start is set even while Application.Run
                // blocks until the tray form's message loop ends.
                _lists.UpdateList = ListCollecting.GetUpdateList(_lists.ProductList);
                ScheduleTask();
                // Priority order: updates first, with the tray receiving both lists. Otherwise
                // upgrades alone, with the flag true. Otherwise reminders, with the flag false.
                if (_lists.UpdateList.Count > 0)
                {
                    _logger.Log(_lists.UpdateList.Count.ToString(CultureInfo.InvariantCulture) +
                                " products has available update..", LogErrorTypes.Blank);
                    _logger.Log(_lists.UpgradeList.Count.ToString(CultureInfo.InvariantCulture) + " products has upgrades..",
                                LogErrorTypes.Blank);
                    Application.Run(new FormTray(ref _lists.ProductList, ref _lists.UpgradeList, ref _lists.UpdateList, ref _logger));
                }
                else if (_lists.UpgradeList.Count > 0)
                {
                    _logger.Log(_lists.UpgradeList.Count.ToString(CultureInfo.InvariantCulture) + " products has upgrades..",
                                LogErrorTypes.Blank);
                    Application.Run(new FormTray(ref _lists.ProductList, ref _lists.UpgradeList, true, ref _logger));
                }
                else
                {
                    // Reminder dates are changed and saved only on this path, when there are
                    // neither updates nor upgrades.
                    _lists.ReminderList = ListCollecting.GetReminderList(ref _lists.ProductList, ProductXmlPath, ReminderInterval);
                    if (_lists.ReminderList.Count > 0)
                    {
                        _logger.Log(
                                    _lists.ReminderList.Count.ToString(CultureInfo.InvariantCulture) +
                                    " products has reminders..", LogErrorTypes.Blank);
                        Application.Run(new FormTray(ref _lists.ProductList, ref _lists.ReminderList, false, ref _logger));
                    }
                    else
                        _logger.Log("No notifications needs to be shown", LogErrorTypes.Blank);
                }
            }
            else
            {
                _logger.Log("Notifications are currently disabled.", LogErrorTypes.Blank);
                // The next start is still booked, so the updater runs again even while
                // notifications are suppressed.
                ScheduleTask();
            }
        }

        /// <summary>
        /// Reads three settings from the registry. Whenever a value does not parse as an integer, a
        /// default is used and written back as a DWORD: 1 minute of start delay, a 1-month check
        /// interval and a 90-day reminder interval. Write failures are only logged.
        /// </summary>
        private static void ParseIntervals()
        {
            var startDelayString =
                RegistryHelper.ReadRegistry(Registry.CurrentUser, Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"),
                                            RegistryKeys.StartDelay.ToString());
            // On failure TryParse leaves 0 in the field, and the else branch replaces it with the
            // default.
            if (int.TryParse(startDelayString, out _startDelay))
                _logger.Log("Parsed StartDelay from the registry - " + _startDelay.ToString(CultureInfo.InvariantCulture),
                            LogErrorTypes.Blank);
            else
            {
                _startDelay = 1;
                _logger.Log("Failed to parse StartDelay from the registry, assuming default value - " + 1,
                            LogErrorTypes.Warning);
                try
                {
                    _logger.Log("Writing defaul StartDelay value to registry.", LogErrorTypes.Blank);
                    if (
                        !RegistryHelper.WriteRegistry(Registry.CurrentUser,
                                                      Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"),
                                                      RegistryKeys.StartDelay.ToString(),
                                                      _startDelay.ToString(CultureInfo.InvariantCulture),
                                                      RegistryValueKind.DWord))
                    {
                        _logger.Log("Could not write default StartDelay value to registry.", LogErrorTypes.Warning);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(new Exception("Could not write default StartDelay value to registry.", ex),
                                LogErrorTypes.Error);
                }
            }
            var checkIntervalString =
                RegistryHelper.ReadRegistry(Registry.CurrentUser,
                                            Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"),
                                            RegistryKeys.CheckInterval.ToString());
            if (int.TryParse(checkIntervalString, out _checkInterval))
                _logger.Log("Parsed CheckInterval from the registry - " + _checkInterval.ToString(CultureInfo.InvariantCulture),
                            LogErrorTypes.Blank);
            else
            {
                _checkInterval = 1;
                _logger.Log("Failed to parse CheckInterval from the registry, assuming default value - " + 1,
                            LogErrorTypes.Warning);
                try
                {
                    _logger.Log("Writing defaul CheckInterval value to registry.", LogErrorTypes.Blank);
                    if (
                        !RegistryHelper.WriteRegistry(Registry.CurrentUser,
                                                      Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"),
                                                      RegistryKeys.CheckInterval.ToString(),
                                                      _checkInterval.ToString(CultureInfo.InvariantCulture),
                                                      RegistryValueKind.DWord))
                    {
                        _logger.Log("Could not write default CheckInterval value to registry.", LogErrorTypes.Warning);
                    }
                }
                catch (Exception)
                {
                    _logger.Log("Could not write default CheckInterval value to registry.", LogErrorTypes.Error);
                }
            }
            var reminderIntervalString =
                RegistryHelper.ReadRegistry(Registry.CurrentUser, Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"),
                                            RegistryKeys.ReminderInterval.ToString());
            int reminderInterval;
            if (int.TryParse(reminderIntervalString, out reminderInterval))
            {
                ReminderInterval = reminderInterval;
                _logger.Log("Parsed ReminderInterval from the registry - " + ReminderInterval.ToString(CultureInfo.InvariantCulture), LogErrorTypes.Blank);
            }
            else
            {
                ReminderInterval = 90;
                _logger.Log("Failed to parse ReminderInterval from the registry, assuming default value - " + 90,
                            LogErrorTypes.Warning);
                try
                {
                    _logger.Log("Writing defaul ReminderInterval value to registry.", LogErrorTypes.Blank);
                    if (
                        !RegistryHelper.WriteRegistry(Registry.CurrentUser,
                                                      Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"),
                                                      RegistryKeys.ReminderInterval.ToString(),
                                                      ReminderInterval.ToString(CultureInfo.InvariantCulture),
                                                      RegistryValueKind.DWord))
                    {
                        _logger.Log("Could not write default ReminderInterval value to registry.", LogErrorTypes.Warning);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Log(new Exception("Could not write default ReminderInterval value to registry.", ex),
                                LogErrorTypes.Error);
                }
            }
        }

        /// <summary>
        /// The updater counts as enabled unless the value parses to an integer other than 1. For
        /// example, "0" or "2" disables it, while a missing value, non-numeric text or a read error
        /// enables it.
        /// </summary>
        private static bool IsEnabled()
        {
            try
            {
                var enabledString =
                    RegistryHelper.ReadRegistry(Registry.CurrentUser,
                                                Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"),
                                                RegistryKeys.IsEnabled.ToString());
                int enabled;
                return !int.TryParse(enabledString, out enabled) || (enabled == 1);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Stores 1 or 0 as a DWORD. The write's result is not checked, so a failed write goes
        /// unnoticed.
        /// </summary>
        private static void EnableDisableUpdater(bool enable)
        {
            RegistryHelper.WriteRegistry(Registry.CurrentUser,
                                         Path.Combine("SOFTWARE\\braveBex", "braveBex-Updater"),
                                         RegistryKeys.IsEnabled.ToString(),
                                         enable ? 1.ToString(CultureInfo.InvariantCulture) : 0.ToString(CultureInfo.InvariantCulture),
                                         RegistryValueKind.DWord);
        }
    }
}
