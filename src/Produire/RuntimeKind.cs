namespace Produire {
    /// <summary>
    /// Kinds of runtime output.
    /// </summary>
    public enum RuntimeKind: int {
        Executable = 0,
        Console = 1,
        Library = 2,
        /// <summary>
        /// Each compiled kind is its direct kind plus 3, e.g. Console 1 becomes 4.
        /// </summary>
        CompliedExecutable = 3,
        CompliedConsole = 4,
        CompliedLibrary = 5
    } // RuntimeKind
} // namespace
