namespace ERService.Gui {
    /// <summary>
    /// Takes the entered filter value and returns a string.
    /// </summary>
    public delegate string FilterNewValueValidator(string result);
}
