namespace ToolboxAnalyzer {
    /// <summary>
    /// The order matters: editions are compared with &lt; and &gt;=, and values below 5 are the
    /// editions before 2017.
    /// </summary>
    public enum VsVersion {
        v2008,
        v2010,
        v2012,
        v2013,
        v2015,
        v2017,
        v2019,
        v2022
    }

    public enum VSRunResult {
        OK,
        Error,
        Reject
    }
}
