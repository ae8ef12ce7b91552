namespace Common
{
    /// <summary>
    /// How a file's image is rotated and scaled before it is read.
    /// </summary>
    public enum RotateAndScaleMode
    {
    }
}
