using FendeLio.Schedules;
using FendeLio.Settings;
using FendeLio.Utilities;
using Outlook = Microsoft.Office.Interop.Outlook;
