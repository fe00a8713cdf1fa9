namespace ERService.Gui {
    /// <summary>
    /// None = 0 is the default.
    /// </summary>
    public enum MenuMode {
        None = 0,
        Normal = 1,
        LaunchOutlook = 2,
        HelpAboutExit = 3,
        HelpExit = 4
    }
}
