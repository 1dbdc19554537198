namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// What reading an older recipe needs to bring it up to date: the two paths the caller hands
    /// over (empty when there is nothing to migrate from).
    /// </summary>
    public sealed class McRecipeMigrationData
    {
        public McRecipeMigrationData(string argFirstPath, string argSecondPath)
        {
            FirstPath = argFirstPath ?? string.Empty;
            SecondPath = argSecondPath ?? string.Empty;
        }

        public string FirstPath { get; }

        public string SecondPath { get; }
    }
}
