namespace Common
{
    /// <summary>
    /// The OCR engine that a processing client asks the server for files of.
    /// </summary>
    public enum EngineType
    {
        Azure
    }
}
