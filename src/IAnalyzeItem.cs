namespace ToolboxAnalyzer {
    /// <summary>
    /// One step of the analysis; false stops the steps before the run of Visual Studio, and asks
    /// for another run after it.
    /// </summary>
    public interface IAnalyzeItem {
        bool Analyze();
    }
}
