namespace ERService.Gui.Internal {
    /// <summary>
    /// The bool is whether the options are now modified.
    /// </summary>
    public delegate void OptionsModifiedDelegate(object sender, bool modified);
}
